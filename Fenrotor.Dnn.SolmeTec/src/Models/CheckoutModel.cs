/*
 * Like CartModel, fills TabUrl through Globals.NavigateURL for the given tab ID and returns the
 * same instance for chaining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    /// <summary>Link to the page holding the Checkout module.</summary>
    public class CheckoutModel
    {
        public string TabUrl { get; set; }

        public CheckoutModel MapCheckoutModel(int tabID)
        {
            TabUrl = Globals.NavigateURL(tabID);
            return this;
        }
    }
}

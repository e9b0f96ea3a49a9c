/*
 * Holds the DotNetNuke navigation URL for a given tab ID. MapShoppingModel sets it and returns the
 * same instance, so it can be built in one expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    /// <summary>Link to the page holding the Shopping module.</summary>
    public class ShoppingModel
    {
        public string TabUrl { get; set; }

        public ShoppingModel MapShoppingModel(int tabID)
        {
            TabUrl = Globals.NavigateURL(tabID);
            return this;
        }
    }
}

/*
 * Fills TabUrl from DNN's Globals.NavigateURL for the given tab ID and returns the same instance,
 * so the call chains after new CartModel().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    /// <summary>Link to the page holding the Cart module.</summary>
    public class CartModel
    {
        public string TabUrl { get; set; }

        public CartModel MapCartModel(int tabID)
        {
            TabUrl = Globals.NavigateURL(tabID);
            return this;
        }
    }
}

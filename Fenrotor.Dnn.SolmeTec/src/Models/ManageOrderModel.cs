/*
 * MapManageOrderModel fills only TabUrl from Globals.NavigateURL and returns the same instance;
 * DetailsUrl stays null until a caller sets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    /// <summary>Link to the page holding the ManageOrder module.</summary>
    public class ManageOrderModel
    {
        public string TabUrl { get; set; }
        public string DetailsUrl { get; set; }

        public ManageOrderModel MapManageOrderModel(int tabID)
        {
            TabUrl = Globals.NavigateURL(tabID);
            return this;
        }
    }
}

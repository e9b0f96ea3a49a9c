/*
 * With a return GUID, the tab URL carries SalesReturnGUID=<guid in hyphenated form> as an extra
 * URL parameter; without one it is the plain tab URL, as in CartModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    /// <summary>Link to the page holding the ManageReturn module.</summary>
    public class ManageReturnModel
    {
        public string TabUrl { get; set; }

        public ManageReturnModel MapManageReturnModel(int tabID, Guid? salesReturnGUID)
        {
            TabUrl = salesReturnGUID.HasValue ? Globals.NavigateURL(tabID, "", "SalesReturnGUID=" + salesReturnGUID.Value.ToString()) : Globals.NavigateURL(tabID);
            return this;
        }
    }
}

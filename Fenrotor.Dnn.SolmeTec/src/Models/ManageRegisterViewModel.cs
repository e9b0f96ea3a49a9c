/*
 * Holds the registration view's portal ID, user, currencies, order set and rewards flag; it has no
 * constructor, so every reference starts null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class ManageRegisterViewModel
    {
        public int PortalID { get; set; }
        public UserModel User { get; set; }
        public CurrencyModel Currency { get; set; }
        public CurrencyModel PrimaryCurrency { get; set; }
        public SalesOrderSetModel SalesOrderSet { get; set; }
        public bool ShowRewardsPoint { get; set; }
    }
}

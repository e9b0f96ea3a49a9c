/*
 * Groups cart and checkout links with a list of funds; the constructor creates only Funds, empty,
 * so Cart and Checkout start null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class ManageFundViewModel
    {
        public ManageFundViewModel()
        {
            Funds = new List<FundModel>();
        }

        public CartModel Cart { get; set; }
        public CheckoutModel Checkout { get; set; }
        public List<FundModel> Funds { get; set; }
    }
}

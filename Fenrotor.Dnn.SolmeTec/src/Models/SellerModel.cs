/*
 * Copies a seller's ID, plus its name resolved through ContentLocale, into a flat view model.
 * MapSeller fills this instance and returns it for chaining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class SellerModel
    {
        public int SellerID { get; set; }
        public string Name { get; set; }

        public SellerModel MapSeller(Seller seller)
        {
            SellerID = seller.SellerID;
            Name = ContentLocale.GetValue(seller.Name);
            return this;
        }
    }
}

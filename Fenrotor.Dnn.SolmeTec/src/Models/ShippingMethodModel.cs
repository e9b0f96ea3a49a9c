/*
 * Reduces a shipping method to an ID and name pair for the view. MapShippingMethod copies the name
 * as stored, without the ContentLocale lookup SellerModel applies, and returns this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class ShippingMethodModel
    {
        public int ShippingMethodID { get; set; }
        public string Name { get; set; }

        public ShippingMethodModel MapShippingMethod(ShippingMethod shippingMethod)
        {
            ShippingMethodID = shippingMethod.ShippingMethodID;
            Name = shippingMethod.Name;
            return this;
        }
    }
}

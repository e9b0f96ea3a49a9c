/*
 * Describes one payment method and has no mapping logic: every string starts null and both flags
 * start false. UserID here is a string, unlike the int user IDs of the request classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class PaymentMethodModel
    {
        public PaymentMethodType PaymentMethod { get; set; }
        public string PaymentMethodName { get; set; }
        public string PaymentGateway { get; set; }
        public bool AuthenticateIdentity { get; set; }
        public string UserID { get; set; }
        public string PublicKey { get; set; }
        public string LocationKey { get; set; }
        public bool TestMode { get; set; }
        public string Token { get; set; }
        public string PaymentType { get; set; }
    }
}

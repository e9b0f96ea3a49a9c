/*
 * Copies a currency's culture code, exchange rate and primary flag one to one, with no conversion,
 * and returns the same instance, so the call can follow new CurrencyModel() directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class CurrencyModel
    {
        public string CultureCode { get; set; }
        public decimal ExchangeRate { get; set; }
        public bool Primary { get; set; }

        public CurrencyModel MapCurrency(Currency currency)
        {
            CultureCode = currency.CultureCode;
            ExchangeRate = currency.ExchangeRate;
            Primary = currency.Primary;
            return this;
        }
    }
}

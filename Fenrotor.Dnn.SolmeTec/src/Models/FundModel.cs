/*
 * Copies a fund's ID, amount and status unchanged, keeping Status a plain int, and returns this
 * for chaining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class FundModel
    {
        public int FundID { get; set; }
        public decimal Amount { get; set; }
        public int Status { get; set; }

        public FundModel MapFund(Fund fund)
        {
            FundID = fund.FundID;
            Amount = fund.Amount;
            Status = fund.Status;
            return this;
        }
    }
}

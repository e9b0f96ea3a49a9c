/*
 * Maps a distributor to its ID and a name passed through ContentLocale.GetValue, and returns the
 * same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class DistributorModel
    {
        public int DistributorID { get; set; }
        public string Name { get; set; }

        public DistributorModel MapDistributor(Distributor distributor)
        {
            DistributorID = distributor.DistributorID;
            Name = ContentLocale.GetValue(distributor.Name);
            return this;
        }

        /// <summary>
        /// Delegates to the one-argument overload, so configuration and portalID have no effect on
        /// the result.
        /// </summary>
        public DistributorModel MapDistributor(Distributor distributor, Configuration configuration, int portalID)
        {
            return MapDistributor(distributor);
        }
    }
}

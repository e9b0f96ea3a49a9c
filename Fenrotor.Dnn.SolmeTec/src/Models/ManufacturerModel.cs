/*
 * Maps a manufacturer to its ID and a name passed through ContentLocale.GetValue, and returns the
 * same instance for chaining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class ManufacturerModel
    {
        public int ManufacturerID { get; set; }
        public string Name { get; set; }

        public ManufacturerModel MapManufacturer(Manufacturer manufacturer)
        {
            ManufacturerID = manufacturer.ManufacturerID;
            Name = ContentLocale.GetValue(manufacturer.Name);
            return this;
        }

        /// <summary>
        /// Forwards to the one-argument overload; configuration and portalID don't change the
        /// result.
        /// </summary>
        public ManufacturerModel MapManufacturer(Manufacturer manufacturer, Configuration configuration, int portalID)
        {
            return MapManufacturer(manufacturer);
        }
    }
}

/*
 * Copies only the CanEditControl flag from a ModuleSecurity and returns the same instance; the
 * flag is false until mapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class ModuleSecurityModel
    {
        public bool CanEditControl { get; set; }

        public ModuleSecurityModel MapModuleSecurity(ModuleSecurity moduleSecurity)
        {
            CanEditControl = moduleSecurity.CanEditControl;
            return this;
        }
    }
}

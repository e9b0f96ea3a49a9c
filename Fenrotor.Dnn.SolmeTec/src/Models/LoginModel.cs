/*
 * Holds only a page URL, which callers set directly because this class has no mapping method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class LoginModel
    {
        public string TabUrl { get; set; }
    }
}

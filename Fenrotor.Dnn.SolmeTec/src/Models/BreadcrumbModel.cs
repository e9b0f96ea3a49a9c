/*
 * One breadcrumb link as text and URL; Map sets both and returns the same instance, so a list can
 * be filled with new BreadcrumbModel().Map(text, url).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class BreadcrumbModel
    {
        public string Text { get; set; }
        public string Url { get; set; }

        public BreadcrumbModel Map(string text, string url)
        {
            Text = text;
            Url = url;
            return this;
        }
    }
}

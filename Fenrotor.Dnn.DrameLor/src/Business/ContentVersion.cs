using System;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace Fenrotor.Business.Fenrotor.DrameLor
{
    /// <summary>
    /// A kept earlier HTML of a block module: a row of the content table that has a Version.
    /// </summary>
    [TableName("DrameLor_Content")]
    [PrimaryKey("ContentID", AutoIncrement = true)]
    public class ContentVersion
    {
        public int ContentID { get; set; }
        public int ModuleID { get; set; }
        public int Version { get; set; }
        public DateTime UpdateDate { get; set; }
    }
}

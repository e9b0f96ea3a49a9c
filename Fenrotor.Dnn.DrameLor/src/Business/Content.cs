using System;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace Fenrotor.Business.Fenrotor.DrameLor
{
    /// <summary>
    /// The HTML of a block module. The published row of a module has no Version; each earlier
    /// HTML is kept as an unpublished row of the same module with a Version number.
    /// </summary>
    [TableName("DrameLor_Content")]
    [PrimaryKey("ContentID", AutoIncrement = true)]
    public class Content
    {
        public int ContentID { get; set; }
        public int ModuleID { get; set; }
        public string Html { get; set; }
        public bool Published { get; set; }
        public int? Version { get; set; }
        public DateTime CreateDate { get; set; }
        public int CreatedByUserID { get; set; }
        public DateTime UpdateDate { get; set; }
        public int UpdatedByUserID { get; set; }
    }
}

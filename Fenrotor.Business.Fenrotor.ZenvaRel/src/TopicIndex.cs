/*
 * Holds one topic's tree data: its ID, its parent, its flags and its display order, with the
 * localized Name and UrlName stored as XML text. Each XML pair acts as one value. The string
 * property maps to the database column, while the XElement property is ignored by the data layer,
 * parsed from the string on first read and then kept. Assigning the XElement rewrites the string.
 */
using System;
using DotNetNuke.ComponentModel.DataAnnotations;
using System.Xml.Linq;

namespace Fenrotor.Business.Fenrotor.ZenvaRel
{
    [Serializable]
    public class TopicIndex
    {
        public int TopicID { get; set; }

        /// <summary>
        /// Null marks a root topic, which is where the permission walk in Global stops.
        /// </summary>
        public int? ParentTopicID { get; set; }

        [IgnoreColumn]
        public XElement Name
        {
            get
            {
                // Null or empty text yields null, and malformed XML makes XElement.Parse throw.
                if (_Name == null)
                    _Name = string.IsNullOrEmpty(_NameString) ? null : XElement.Parse(_NameString);

                return _Name;
            }
            set
            {
                _Name = value;
                // Assigning null clears the stored column text as well.
                _NameString = value == null ? null : value.ToString();
            }
        }
        [ColumnName("Name")]
        public string _NameString { get; set; }
        private XElement _Name;

        [IgnoreColumn]
        public XElement UrlName
        {
            get
            {
                // Follows the same lazy parse as Name: null or empty text gives null.
                if (_UrlName == null)
                    _UrlName = string.IsNullOrEmpty(_UrlNameString) ? null : XElement.Parse(_UrlNameString);

                return _UrlName;
            }
            set
            {
                _UrlName = value;
                _UrlNameString = value == null ? null : value.ToString();
            }
        }
        [ColumnName("UrlName")]
        public string _UrlNameString { get; set; }
        private XElement _UrlName;

        public bool Published { get; set; }

        public bool Enabled { get; set; }

        public bool Expanded { get; set; }

        public bool Deleted { get; set; }

        public int DisplayOrder { get; set; }
    }
}

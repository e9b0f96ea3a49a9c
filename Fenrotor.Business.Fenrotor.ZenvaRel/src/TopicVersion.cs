/*
 * Maps one row of ZenvaRel_TopicVersion, a saved snapshot of a topic's fields. Each XML-valued
 * field pairs a public XElement property, which the mapper ignores, with a string property bound
 * to the real column. The getter parses the string lazily, and the setter writes both sides.
 * LoadFrom copies the current values from a Topic into the snapshot.
 */
using System;
using DotNetNuke.ComponentModel.DataAnnotations;
using System.Web.Caching;
using System.Xml.Linq;
using Fenrotor.Data;

namespace Fenrotor.Business.Fenrotor.ZenvaRel
{
    [TableName("ZenvaRel_TopicVersion")]
    [PrimaryKey("TopicVersionID", AutoIncrement = true)]
    [Cacheable("ZenvaRel_TopicVersion", CacheItemPriority.Normal, 20)]
    public class TopicVersion
    {
        #region Auto-Generated Properties

            // Public Properties 
            public int TopicVersionID { get; set; }
            public int TopicID { get; set; }
            public int Operation { get; set; }
            public int? CreateUserID { get; set; }
            /// <summary>
            /// Cached parse of _NameString. It stays null until first read or set.
            /// </summary>
            private XElement _Name;
			[IgnoreColumn]
			public XElement Name
			{
				get
				{
					if (_Name == null)
					{
						// A null or empty column yields null. Malformed XML throws from
						// XElement.Parse on the first read, not at load time.
						_Name = string.IsNullOrEmpty(_NameString) ? null : XElement.Parse(_NameString);
					}
					return _Name;
				}
				set
				{
					_Name = value;
					// Setting the property also rewrites the column string, so the two stay in
					// step. Assigning _NameString directly after a read leaves the stale XElement
					// in place, because the getter parses only while the field is null.
					_NameString = value == null ? null : value.ToString();
				}
			}
			/// <summary>
			/// This property carries the stored "Name" column. The public Name property is excluded
			/// by IgnoreColumn.
			/// </summary>
			[ColumnName("Name")]
			public string _NameString { get; set; }
			private XElement _TopicContent;
			[IgnoreColumn]
			public XElement TopicContent
			{
				get
				{
					if (_TopicContent == null)
					{
						_TopicContent = string.IsNullOrEmpty(_TopicContentString) ? null : XElement.Parse(_TopicContentString);
					}
					return _TopicContent;
				}
				set
				{
					_TopicContent = value;
					// XElement.ToString writes indented XML, so the stored text may differ in
					// whitespace from what was parsed.
					_TopicContentString = value == null ? null : value.ToString();
				}
			}
			[ColumnName("TopicContent")]
			public string _TopicContentString { get; set; }
			private XElement _PageTitle;
			[IgnoreColumn]
			public XElement PageTitle
			{
				get
				{
					if (_PageTitle == null)
					{
						_PageTitle = string.IsNullOrEmpty(_PageTitleString) ? null : XElement.Parse(_PageTitleString);
					}
					return _PageTitle;
				}
				set
				{
					_PageTitle = value;
					_PageTitleString = value == null ? null : value.ToString();
				}
			}
			[ColumnName("PageTitle")]
			public string _PageTitleString { get; set; }
			private XElement _MetaKeywords;
			[IgnoreColumn]
			public XElement MetaKeywords
			{
				get
				{
					if (_MetaKeywords == null)
					{
						_MetaKeywords = string.IsNullOrEmpty(_MetaKeywordsString) ? null : XElement.Parse(_MetaKeywordsString);
					}
					return _MetaKeywords;
				}
				set
				{
					_MetaKeywords = value;
					_MetaKeywordsString = value == null ? null : value.ToString();
				}
			}
			[ColumnName("MetaKeywords")]
			public string _MetaKeywordsString { get; set; }
			private XElement _MetaDescription;
			[IgnoreColumn]
			public XElement MetaDescription
			{
				get
				{
					if (_MetaDescription == null)
					{
						_MetaDescription = string.IsNullOrEmpty(_MetaDescriptionString) ? null : XElement.Parse(_MetaDescriptionString);
					}
					return _MetaDescription;
				}
				set
				{
					_MetaDescription = value;
					_MetaDescriptionString = value == null ? null : value.ToString();
				}
			}
			[ColumnName("MetaDescription")]
			public string _MetaDescriptionString { get; set; }
			private XElement _UrlName;
			[IgnoreColumn]
			public XElement UrlName
			{
				get
				{
					if (_UrlName == null)
					{
						_UrlName = string.IsNullOrEmpty(_UrlNameString) ? null : XElement.Parse(_UrlNameString);
					}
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
            public DateTime UpdateDate { get; set; }
            public DateTime CreateDate { get; set; }
            public string ChangeNotes { get; set; }
        #endregion

        /// <summary>
        /// Copies through the XElement setters, so every backing string column is filled as well.
        /// TopicVersionID, Operation, CreateUserID, the dates and ChangeNotes are left for the
        /// caller to set.
        /// </summary>
        public void LoadFrom(Topic topic)
        {
            this.MetaDescription = topic.MetaDescription;
            this.MetaKeywords = topic.MetaKeywords;
            this.Name = topic.Name;
            this.PageTitle = topic.PageTitle;
            this.TopicContent = topic.TopicContent;
            this.TopicID = topic.TopicID;
            this.UrlName = topic.UrlName;
        }
    }

#pragma warning restore 1591
}

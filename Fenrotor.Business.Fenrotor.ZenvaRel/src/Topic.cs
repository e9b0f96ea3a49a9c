/*
 * Defines a topic record stored in the ZenvaRel_Topic table, with six text fields kept in columns
 * as serialized XML and exposed as XElement values that are parsed on first read. Each XElement
 * property and its string column property stay in step when the element is assigned, and the data
 * layer fills only the string side. The class also resolves text tokens: GetProperty recognizes
 * names starting with "link", "name" or "namelink" followed by a numeric argument. SplitTokenParam
 * parses that argument, the matching topic is loaded through TopicController, and the result is a
 * URL, an HTML-encoded name or an anchor tag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Caching;
using System.Xml.Linq;
using DotNetNuke.Common;
using DotNetNuke.ComponentModel.DataAnnotations;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Tokens;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Business.Fenrotor.ZenvaRel
{

    /// <summary>
    /// The data attributes map the class to its table, make TopicID an identity key, and let the
    /// data layer cache rows under the key ZenvaRel_Topic.
    /// </summary>
    [TableName("ZenvaRel_Topic")]
    [PrimaryKey("TopicID", AutoIncrement = true)]
    [Cacheable("ZenvaRel_Topic", CacheItemPriority.Normal, 20)]
    public class Topic
        : IPropertyAccess
    {
        /// <summary>
        /// Holds the parsed form of _NameString; null means it is not parsed yet or the column is
        /// empty.
        /// </summary>
        private XElement _Name;
        
        private XElement _TopicContent;
        
        private XElement _PageTitle;
        
        private XElement _MetaKeywords;
        
        private XElement _MetaDescription;

        private XElement _UrlName;

        /// <summary>
        /// Gets or sets TopicID.
        /// </summary>
        public int TopicID { get; set; }

        /// <summary>
        /// Gets or sets the ModuleID.
        /// </summary>
        public int ModuleID { get; set; }

        /// <summary>
        /// Gets or sets the UserID.
        /// </summary>
        public int? UserID { get; set; }

        /// <summary>
        /// Gets or sets the Topic Parent.
        /// </summary>
        public int? ParentTopicID { get; set; }

        /// <summary>
        /// Gets or sets the DisplayOrder.
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Gets or sets Name.
        /// </summary>
        [IgnoreColumn]
        public XElement Name
        {
            get
            {
                // The parse runs only while the cached element is null, so an empty or null column
                // is re-checked on every read. XElement.Parse throws if the stored text is not
                // well-formed XML.
                if (this._Name == null)
                {
                    this._Name = string.IsNullOrEmpty(this._NameString) ? null : XElement.Parse(this._NameString);
                }

                return this._Name;
            }

            set
            {
                this._Name = value;
                // The element is serialized with ToString, and that text is what gets written to
                // the Name column. Assigning _NameString directly after a read does not clear
                // _Name, so the getter keeps returning the earlier element; assign through this
                // property to change both.
                this._NameString = value == null ? null : value.ToString();
            }
        }
        
        /// <summary>
        /// This is the column-backed value the data layer reads and writes; Name is derived from it
        /// lazily.
        /// </summary>
        [ColumnName("Name")]
        public string _NameString { get; set; }

        /// <summary>
        /// Gets or sets Content.
        /// </summary>
        [IgnoreColumn]
        public XElement TopicContent
        {
            get
            {
                if (this._TopicContent == null)
                {
                    // Uses the same lazy parse as Name; the text in the TopicContent column must
                    // be a single XML element.
                    this._TopicContent = string.IsNullOrEmpty(this._TopicContentString) ? null : XElement.Parse(this._TopicContentString);
                }

                return this._TopicContent;
            }

            set
            {
                this._TopicContent = value;
                this._TopicContentString = value == null ? null : value.ToString();
            }
        }
        [ColumnName("TopicContent")]
        public string _TopicContentString { get; set; }

        /// <summary>
        /// Gets or sets PageTitle.
        /// </summary>
        [IgnoreColumn]
        public XElement PageTitle
        {
            get
            {
                if (this._PageTitle == null)
                {
                    // Uses the same lazy parse and sync rules as Name, applied to the PageTitle
                    // column.
                    this._PageTitle = string.IsNullOrEmpty(this._PageTitleString) ? null : XElement.Parse(this._PageTitleString);
                }

                return this._PageTitle;
            }

            set
            {
                this._PageTitle = value;
                this._PageTitleString = value == null ? null : value.ToString();
            }
        }
        [ColumnName("PageTitle")]
        public string _PageTitleString { get; set; }

        /// <summary>
        /// Gets or sets MetaKeywords.
        /// </summary>
        [IgnoreColumn]
        public XElement MetaKeywords
        {
            get
            {
                if (this._MetaKeywords == null)
                {
                    this._MetaKeywords = string.IsNullOrEmpty(this._MetaKeywordsString) ? null : XElement.Parse(this._MetaKeywordsString);
                }

                return this._MetaKeywords;
            }

            set
            {
                this._MetaKeywords = value;
                this._MetaKeywordsString = value == null ? null : value.ToString();
            }
        }
        [ColumnName("MetaKeywords")]
        public string _MetaKeywordsString { get; set; }


        /// <summary>
        /// Gets or sets MetaDescription.
        /// </summary>
        [IgnoreColumn]
        public XElement MetaDescription
        {
            get
            {
                if (this._MetaDescription == null)
                {
                    this._MetaDescription = string.IsNullOrEmpty(this._MetaDescriptionString) ? null : XElement.Parse(this._MetaDescriptionString);
                }

                return this._MetaDescription;
            }

            set
            {
                this._MetaDescription = value;
                this._MetaDescriptionString = value == null ? null : value.ToString();
            }
        }
        [ColumnName("MetaDescription")]
        public string _MetaDescriptionString { get; set; }
        
        /// <summary>
        /// Gets or sets UrlName.
        /// </summary>
        [IgnoreColumn]
        public XElement UrlName
        {
            get
            {
                if (this._UrlName == null)
                {
                    // The UrlName element is read by GetProperty, where a localized value that
                    // comes out empty makes the topic link fall back to the localized Name.
                    this._UrlName = string.IsNullOrEmpty(this._UrlNameString) ? null : XElement.Parse(this._UrlNameString);
                }

                return this._UrlName;
            }

            set
            {
                this._UrlName = value;
                this._UrlNameString = value == null ? null : value.ToString();
            }
        }
        [ColumnName("UrlName")]
        public string _UrlNameString { get; set; }

        /// <summary>
        /// Gets or sets the UpdateDate.
        /// </summary>
        public DateTime UpdateDate { get; set; }

        /// <summary>
        /// Gets or sets the CreateDate.
        /// </summary>
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Gets or sets the Published.
        /// </summary>
        public bool Published { get; set; }

        /// <summary>
        /// Gets or sets the Expanded.
        /// </summary>
        public bool Expanded { get; set; }

        /// <summary>
        /// Gets or sets the Enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the AllowComment.
        /// </summary>
        public bool AllowComment { get; set; }

        /// <summary>
        /// Gets or sets the LockComment.
        /// </summary>
        public bool LockComment { get; set; }

        /// <summary>
        /// Gets or sets the Deleted.
        /// </summary>
        public bool Deleted { get; set; }

        #region IPropertyAccess Members

        /// <summary>
        /// Gets the cacheability of the token values.
        /// </summary>
        [IgnoreColumn]
        CacheLevel IPropertyAccess.Cacheability
        {
            // Marks every token value from this object as fully cacheable by the token replacement
            // engine.
            get { return CacheLevel.fullyCacheable; }
        }

        /// <summary>
        /// Gets the specified property.
        /// </summary>
        /// <param name="strPropertyName">Name of the property to get the value of.</param>
        /// <param name="strFormat">The format the property should be represented in.</param>
        /// <param name="formatProvider">The format provider to use to format the property value.</param>
        /// <param name="accessingUser">Information about the accessing user.</param>
        /// <param name="accessLevel">The optional access level for the data, used to protect user information.</param>
        /// <param name="propertyNotFound">Property Not Found.</param>
        /// <returns>A string representing the specified property.</returns>
        string IPropertyAccess.GetProperty(string strPropertyName, string strFormat, CultureInfo formatProvider, UserInfo accessingUser, Scope accessLevel, ref bool propertyNotFound)
        {
            // This is tested first and matches any property name that begins with "link", in any
            // case. For example, "Link-12" splits to a single value 12.0, which loads topic 12.
            if (strPropertyName.ToLower().StartsWith("link".ToLower()))
            {
                var lstOut = this.SplitTokenParam(strPropertyName);
                // Exactly one argument is allowed, and it must have parsed as a number.
                // "link-12,3" yields two values and "link-abc" yields none, so both fall through
                // to the not-found result.
                if (lstOut.Count == 1 && lstOut[0].GetType() == typeof(double))
                {
                    // Convert.ToInt32 rounds the double to the nearest integer, with ties going to
                    // even, so 12.5 becomes topic 12.
                    var oTopic = new TopicController().GetTopic(Convert.ToInt32(lstOut[0]));
                    // Only topics in the same module as this one are resolved; a missing topic or
                    // one from another module counts as not found.
                    if (oTopic != null && oTopic.ModuleID == this.ModuleID)
                    {
                        propertyNotFound = false;
                        // The topic query value is built from the id together with the localized
                        // UrlName, or the localized Name when UrlName is empty, and is then
                        // URL-encoded.
                        var QS = new List<string>() 
                                {
                                    "topic=" + HttpUtility.UrlEncode(
                                    Dnn.Util.OptimizeQueryValue(oTopic.TopicID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(oTopic.UrlName)) ? ContentLocale.GetValue(oTopic.Name) : ContentLocale.GetValue(oTopic.UrlName)))
                                };
                        // An existing wikiTag query value on the current request is carried into
                        // the generated link. This line reads HttpContext.Current, so the method
                        // needs an active HTTP request.
                        if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["wikiTag"]))
                        {
                            QS.Add("wikiTag=" + HttpUtility.UrlEncode(HttpContext.Current.Request.QueryString["wikiTag"]));
                        }

                        // NavigateURL with an empty control key builds a URL for the current page,
                        // carrying the topic and optional wikiTag parameters.
                        return PropertyAccess.FormatString(Globals.NavigateURL("", QS.ToArray()), strFormat);
                    }
                }
            }
            else if (strPropertyName.ToLower().StartsWith("name".ToLower()) && !strPropertyName.ToLower().StartsWith("namelink".ToLower()))
            {
                // This branch handles names like "name-7"; the else-if excludes "namelink" so that
                // those names reach the third branch.
                var lstOut = this.SplitTokenParam(strPropertyName);
                if (lstOut.Count == 1 && lstOut[0].GetType() == typeof(double))
                {
                    var oTopic = new TopicController().GetTopic(Convert.ToInt32(lstOut[0]));
                    if (oTopic != null && oTopic.ModuleID == this.ModuleID)
                    {
                        propertyNotFound = false;
                        // The name is HTML-encoded, as in the namelink branch.
                        return PropertyAccess.FormatString(HttpUtility.HtmlEncode(ContentLocale.GetValue(oTopic.Name)), strFormat);
                    }
                }
            }
            else if (strPropertyName.ToLower().StartsWith("namelink".ToLower()))
            {
                // The argument rules match the link branch: one numeric value, and a topic in the
                // same module.
                var lstOut = this.SplitTokenParam(strPropertyName);
                if (lstOut.Count == 1 && lstOut[0].GetType() == typeof(double))
                {
                    var oTopic = new TopicController().GetTopic(Convert.ToInt32(lstOut[0]));
                    if (oTopic != null && oTopic.ModuleID == this.ModuleID)
                    {
                        propertyNotFound = false;
                        var QS = new List<string>()
                        {
                            "topic=" + HttpUtility.UrlEncode(Dnn.Util.OptimizeQueryValue(oTopic.TopicID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(oTopic.UrlName)) ? ContentLocale.GetValue(oTopic.Name) : ContentLocale.GetValue(oTopic.UrlName)))
                        };
                        if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["wikiTag"]))
                        {
                            QS.Add("wikiTag=" + HttpUtility.UrlEncode(HttpContext.Current.Request.QueryString["wikiTag"]));
                        }

                        // The URL is built the same way as in the link branch, so both tokens
                        // point to the same address for a given topic.
                        string Link = Globals.NavigateURL("", QS.ToArray());
                        // The href uses single quotes and is inserted as returned, while the link
                        // text is the HTML-encoded localized name.
                        return PropertyAccess.FormatString(string.Format("<a href='{0}'>{1}</a>", Link, HttpUtility.HtmlEncode(ContentLocale.GetValue(oTopic.Name))), strFormat);
                    }
                }
            }
            // This is reached by any unrecognized name, any bad argument list, and any topic that
            // is missing or belongs to another module.
            propertyNotFound = true;
            return string.Empty;
        }

        /// <summary>
        /// Turns the text after the first '-' into a list of typed values: quoted strings,
        /// booleans, or doubles. For example, `name-"a b", 7, true` gives ["a b", 7.0, true].
        /// </summary>
        private List<object> SplitTokenParam(string strInput)
        {
            // If there is no '-', IndexOf returns -1 and the whole input is parsed. So "link12" is
            // parsed as "link12", which is not a number and adds nothing.
            string Data = strInput.Substring(strInput.IndexOf('-') + 1);
            List<object> Out = new List<object>();
            // The pattern matches either a double-quoted run, which may contain spaces and commas,
            // or a run of characters that are neither whitespace nor commas. Commas and spaces
            // therefore both act as separators.
            var matches = Regex.Matches(Data, @"(""([^""]*)"")|([^\s,]+)", RegexOptions.IgnoreCase);
            foreach (var match in matches)
            {
                // Groups[0] is the whole match, so a quoted value still carries its quote
                // characters at this point.
                string iValue = ((Match)match).Groups[0].Value.Trim();
                if (iValue.StartsWith("\""))
                {
                    // The surrounding quotes are removed, and each single quote inside is doubled,
                    // so "it's" becomes it''s.
                    iValue = iValue.Substring(1);
                    iValue = iValue.Substring(0, iValue.Length - 1);
                    iValue = iValue.Replace("'", "''");
                    Out.Add(iValue);
                }
                else if (iValue.StartsWith("\u0027"))
                {
                    // The regex groups only double quotes, so a single-quoted value arrives whole
                    // only when it contains no spaces or commas. For example, 'abc' becomes abc.
                    iValue = iValue.Substring(1);
                    iValue = iValue.Substring(0, iValue.Length - 1);
                    iValue = iValue.Replace("'", "''");
                    Out.Add(iValue);
                }
                else if ((iValue.ToLower() == bool.TrueString.ToLower()) || (iValue.ToLower() == bool.FalseString.ToLower()))
                {
                    // "TRUE", "true" and "False" are all accepted, because the comparison is made
                    // in lower case.
                    Out.Add(Convert.ToBoolean(iValue));
                }
                else
                {
                    double nOut;
                    // TryParse uses the current culture, and any token that is not numeric is
                    // dropped without adding an entry, which can shrink the count checked by
                    // GetProperty.
                    if (double.TryParse(iValue, out nOut))
                    {
                        Out.Add(nOut);
                    }
                }
            }

            // The list keeps the order of the arguments and may be empty.
            return Out;
        }

        #endregion
    }
}

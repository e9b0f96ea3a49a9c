/*
 * Prepares the product detail page's head just before rendering and keeps some per-user and
 * per-postback state for the display. PreRender builds the browser title from the breadcrumb
 * trail. When the product field is set by then, it also merges keywords and a description into the
 * head's meta tags (variant values win over product values), writes the product name into a title
 * label in the module container, and adds a canonical link. A control method keeps a per-portal
 * comparison list in session, capped at a configured size. Gallery lists and their selected
 * indexes survive postbacks in view state, with the lists stored as serialized strings.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;

using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;

using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Dnn;
using Fenrotor.Runtime.Serialization;
using Fenrotor.Text;
using Fenrotor.Web.UI.WebControls;

using BVSFilePaths = Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths;
using BVSLocalizedStrings = Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings;
using BVSSessionKeys = Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys;
using Gallery = Fenrotor.Business.Fenrotor.SolmeTec.Gallery;
using Product = Fenrotor.Business.Fenrotor.SolmeTec.Product;
using QueryStringKeys = Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard8
{
	public partial class Display : StorefrontPortalModuleBase
    {
        #region Events

        void Page_PreRender( object sender, EventArgs e )
        {
            // The title starts as the portal name, and each breadcrumb wraps the running title
            // through the format; with a format such as "{0} > {1}" and crumbs Shop then Widgets,
            // the result is "Portal > Shop > Widgets".
            this.Page.Header.Title = this.PortalSettings.PortalName;
            string titleFormat = Localization.GetString( BVSLocalizedStrings.Format_PageTitle, BVSFilePaths.LocalSharedResourceFile );
            foreach( TabInfo tab in this.PortalSettings.ActiveTab.BreadCrumbs )
            {
                // A tab with an empty Title falls back to its localized tab name.
                this.Page.Header.Title = string.Format( titleFormat, this.Page.Header.Title, string.IsNullOrEmpty( tab.Title ) ? tab.LocalizedTabName : tab.Title );
            }

            if ( this.product != null )
            {
                // Variant keywords are used only when a variant exists and its value is non-empty.
                // Otherwise the product's are used, and if those are empty too the meta tag is
                // left alone.
                string keywords = ( this.variant != null && !string.IsNullOrEmpty( this.variant.MetaKeywords.GetValue() ) ? this.variant.MetaKeywords.GetValue() : this.product.MetaKeywords.GetValue() );
                if ( !string.IsNullOrEmpty( keywords ) )
                {
                    string keywordsFormat = Localization.GetString( BVSLocalizedStrings.Format_PageMetaKeywords, BVSFilePaths.LocalSharedResourceFile );
                    // An existing keywords tag is reused so these keywords are added to it rather
                    // than duplicated; one is created only when the page has none.
                    var metaKeywords = (HtmlMeta)this.Page.FindControl( ControlIDs.HEADER_META_KEYWORDS );
                    if ( metaKeywords == null )
                    {
                        metaKeywords = new HtmlMeta { ID = ControlIDs.HEADER_META_KEYWORDS, Name = ControlIDs.HEADER_META_KEYWORDS, Content = "" };
                        this.Page.Header.Controls.Add( metaKeywords );
                    }

                    // A comma is added only to non-empty content that doesn't already end with
                    // one, so "a,b" becomes "a,b," before the format joins the new keywords.
                    if ( !string.IsNullOrEmpty( metaKeywords.Content ) && metaKeywords.Content[ metaKeywords.Content.Length - 1 ] != CommonCharacters.COMMA )
                    {
                        metaKeywords.Content += CommonCharacters.COMMA;
                    }

                    metaKeywords.Content = string.Format( keywordsFormat, metaKeywords.Content, keywords );
                    metaKeywords.Visible = true;
                }


                // Same variant-over-product choice as the keywords; an empty result falls back to
                // the product summary with HTML stripped.
                string description = ( this.variant != null && !string.IsNullOrEmpty( this.variant.MetaDescription.GetValue() ) ? this.variant.MetaDescription.GetValue() : this.product.MetaDescription.GetValue() );
                if ( string.IsNullOrEmpty( description ) )
                {
                    description = ContentLocale.GetValue( this.product.Summary ).StripHtml();
                }

                if ( !string.IsNullOrEmpty( description ) )
                {
                    string descriptionFormat = Localization.GetString( BVSLocalizedStrings.Format_PageMetaDescription, BVSFilePaths.LocalSharedResourceFile );
                    var metaDescription = (HtmlMeta)this.Page.FindControl( ControlIDs.HEADER_META_DESCRIPTION );
                    if ( metaDescription == null )
                    {
                        metaDescription = new HtmlMeta { ID = ControlIDs.HEADER_META_DESCRIPTION, Name = ControlIDs.HEADER_META_DESCRIPTION, Content = "" };
                        this.Page.Header.Controls.Add( metaDescription );
                    }

                    // Existing description text is closed with a period unless it already ends in
                    // one, so the two sentences don't run together.
                    if ( !string.IsNullOrEmpty( metaDescription.Content ) && metaDescription.Content[ metaDescription.Content.Length - 1 ] != CommonCharacters.PERIOD )
                    {
                        metaDescription.Content += CommonCharacters.PERIOD;
                    }

                    metaDescription.Content = string.Format( descriptionFormat, metaDescription.Content, description );
                    metaDescription.Visible = true;
                }

                // Searches the grandparent module's container for a label with the variant title
                // ID, then the H1 one. The cast throws if that grandparent isn't a
                // StorefrontPortalModuleBase.
                var ctlVariant = Util.FindControlRecursiveByMatchingType<Label>( ((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, ControlIDs.VARIANT_TITLE ) ?? Util.FindControlRecursiveByMatchingType<Label>( ((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, ControlIDs.VARIANT_TITLE_H1 );
                if ( ctlVariant != null && ctlVariant is Label )
                {
                    ((Label)ctlVariant).Text = this.product.Name.GetValue();
                }

                // add canonical link
                List<string> queryValues = new List<string>();
                // The product ID is combined with its URL name, or its display name when the URL
                // name is empty, then URL-encoded as the value.
                queryValues.Add( QueryStringKeys.ProductID + CommonCharacters.EQUAL + HttpUtility.UrlEncode( Util.OptimizeQueryValue( product.ProductID.ToString(), string.IsNullOrEmpty( product.UrlName.GetValue() ) ? product.Name.GetValue() : product.UrlName.GetValue() ) ) );
                // The variant is added only when the request named one and a variant was loaded,
                // so product-only requests keep a product-only canonical URL.
                if ( !string.IsNullOrEmpty( Request.QueryString[ QueryStringKeys.ProductVariantID ] ) && variant != null )
                {
                    queryValues.Add( QueryStringKeys.ProductVariantID + CommonCharacters.EQUAL + HttpUtility.UrlEncode( Util.OptimizeQueryValue( variant.ProductVariantID.ToString(), string.IsNullOrEmpty( variant.UrlName.GetValue() ) ? variant.Name.GetValue() : variant.UrlName.GetValue() ) ) );
                }
                HtmlLink canonical = new HtmlLink();
                canonical.Attributes.Add( "rel", "canonical" );
                // Points at the product detail tab with the collected key=value pairs, giving one
                // canonical address whatever URL reached the page.
                canonical.Href = DotNetNuke.Common.Globals.NavigateURL( productDetailTabID, null, queryValues.ToArray() );
                Page.Header.Controls.Add( canonical );
            }
        }
        #endregion

		/// <summary>
		/// Marked as a DotNetNuke control method so it can be called without a full page postback.
		/// </summary>
		[DotNetNuke.UI.Utilities.ControlMethod]
        public void SetProductComparison(int productVariantID, bool include)
        {
            // The session key carries the portal ID so each portal keeps its own list; a missing
            // list starts empty.
            var comparisonList = (List<int>)SessionStore.GetValue( BVSSessionKeys.ProductComparisonList + this.PortalId );
            if ( comparisonList == null )
            {
                comparisonList = new List<int>();
            }

            if ( include )
            {
                // A variant already in the list is not added twice.
                if ( !comparisonList.Contains( productVariantID ) )
                {
                    comparisonList.Add( productVariantID );
                    // After adding, the oldest entries are dropped from the front; with a max of
                    // 4, [1,2,3,4] plus 5 becomes [2,3,4,5].
                    while ( comparisonList.Count > Configuration.ProductComparisonMaxProducts )
                    {
                        comparisonList.RemoveAt( 0 );
                    }
                }
            }
            else
            {
                // Removing an ID that isn't present leaves the list unchanged.
                comparisonList.Remove( productVariantID );
            }
            // The list is always written back, so a newly created empty list is stored too.
            SessionStore.SetValue( BVSSessionKeys.ProductComparisonList + this.PortalId, comparisonList );
        }

        #region Display Properties
        /// <summary>
        /// Returns null when never set. Each get deserializes a new list, so edits to the returned
        /// list are lost unless the list is assigned back.
        /// </summary>
        public List<Gallery> DisplayGalleries
        {
            get
            {
                if (this.ViewState[ControlIDs.VIEWSTATE_DISPLAY_GALLERIES] == null)
                {
                    return null;
                }
                else
                {
                   return DataContractSerializerUtil.Deserialize<System.Collections.Generic.List<Gallery>>((string)this.ViewState[ControlIDs.VIEWSTATE_DISPLAY_GALLERIES]);
                }
            }
            set { this.ViewState[ControlIDs.VIEWSTATE_DISPLAY_GALLERIES] = DataContractSerializerUtil.Serialize( value ); }
        }

        /// <summary>
        /// Defaults to 0 when no index has been stored.
        /// </summary>
        public int DisplayGalleriesIndex
        {
            get
            {
                if (this.ViewState[ControlIDs.VIEWSTATE_DISPLAY_GALLERIES_INDEX] != null)
                {
                    return (int)this.ViewState[ControlIDs.VIEWSTATE_DISPLAY_GALLERIES_INDEX];
                }

                return 0;
            }
            set { this.ViewState[ControlIDs.VIEWSTATE_DISPLAY_GALLERIES_INDEX] =  value; }
        }

        /// <summary>
        /// Same storage pattern as DisplayGalleries but under its own view-state key, so the two
        /// lists are independent.
        /// </summary>
        public List<Gallery> DetailedGalleries
        {
            get
            {
                if (this.ViewState[ControlIDs.VIEWSTATE_DETAILED_GALLERIES] == null)
                {
                    return null;
                }
                else
                {
                    return DataContractSerializerUtil.Deserialize<System.Collections.Generic.List<Gallery>>((string)this.ViewState[ControlIDs.VIEWSTATE_DETAILED_GALLERIES]);
                }
            }
            set { this.ViewState[ControlIDs.VIEWSTATE_DETAILED_GALLERIES] = DataContractSerializerUtil.Serialize( value ); }
        }

        /// <summary>
        /// Defaults to 0 when unset; kept separately from DisplayGalleriesIndex.
        /// </summary>
        public int DetailedGalleriesIndex
        {
            get
            {
                if (this.ViewState[ControlIDs.VIEWSTATE_DETAILED_GALLERIES_INDEX] != null)
                {
                    return (int)this.ViewState[ControlIDs.VIEWSTATE_DETAILED_GALLERIES_INDEX];
                }

                return 0;
            }
            set { this.ViewState[ControlIDs.VIEWSTATE_DETAILED_GALLERIES_INDEX] = value; }
        }
		#endregion
	}
}

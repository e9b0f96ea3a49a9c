/*
 * Prepares a product detail page during PreRender by building the page title from the breadcrumb
 * trail, appending product or variant text to the portal's keyword and description meta tags, and
 * putting the product name in the container's title label. It also adds a canonical link. During
 * data binding of the variant selection list, it fills one drop-down, radio list or colour-swatch
 * row per variant group. Each unselected option carries a URL that reloads the page on the variant
 * matching that choice. The code reads the fields product, variant, variants,
 * availableProductVariantOptionViews and selectedProductVariantOptionViews, which must be set
 * before PreRender and before binding. A control method keeps a per-portal product comparison list
 * in the session store.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using DotNetNuke.UI.Utilities;
using Fenrotor.Web.UI.WebControls;
using Configuration = Fenrotor.Business.Fenrotor.SolmeTec.Configuration;
using Localization = DotNetNuke.Services.Localization.Localization;
using Global = Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Dnn;
using Fenrotor.Text;
using LocalizedStrings = Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard10
{
	public partial class Display : StorefrontPortalModuleBase
	{
		#region Event Handlers
		/// <summary>
		/// The title starts as the portal name, and each breadcrumb tab wraps the previous title
		/// through the localized format. With a format of "{0} &gt; {1}", portal "Shop" and tabs
		/// Home and Products, the title becomes "Shop &gt; Home &gt; Products".
		/// </summary>
		private void Page_PreRender(object sender, EventArgs e)
        {
            Page.Header.Title = PortalSettings.PortalName;
            var format = Localization.GetString(LocalizedStrings.Format_PageTitle, FilePaths.LocalSharedResourceFile);
            foreach (TabInfo tab in PortalSettings.ActiveTab.BreadCrumbs)
            {
                // A tab's Title is used when it is set, and its localized tab name is used
                // otherwise.
                Page.Header.Title = string.Format(format, Page.Header.Title, (string.IsNullOrEmpty(tab.Title) ? tab.LocalizedTabName : tab.Title));
            }

            // When no product is loaded, the meta tags, container label and canonical link are all
            // left untouched.
            if (this.product != null)
            {
                // Meta Keywords
                var metaKeywords = this.variant != null && !string.IsNullOrEmpty(ContentLocale.GetValue(variant.MetaKeywords)) ? ContentLocale.GetValue(variant.MetaKeywords) : ContentLocale.GetValue(product.MetaKeywords);
                // The variant's localized keywords take priority when a variant is loaded and they
                // are non-empty. Otherwise the product's keywords are used.
                if (!string.IsNullOrEmpty(metaKeywords))
                {
                    var metaKeywordsTemplate = Localization.GetString(LocalizedStrings.Format_PageMetaKeywords, FilePaths.LocalSharedResourceFile);
                    // An existing portal keywords tag is reused so that product keywords are
                    // appended to the site-wide ones. A new empty tag is added only when none
                    // exists.
                    var metaKeywordsControl = (HtmlMeta)Page.FindControl("PortalMetaKeywords");
                    if (metaKeywordsControl == null)
                    {
                        metaKeywordsControl = new HtmlMeta { ID = "PortalMetaKeywords", Name = "Keywords", Content = "" };
                        Page.Header.Controls.Add(metaKeywordsControl);
                    }
                    // add comma if last character is not comma
                    if (!string.IsNullOrEmpty(metaKeywordsControl.Content) && metaKeywordsControl.Content[metaKeywordsControl.Content.Length - 1] != ',')
                        metaKeywordsControl.Content += ",";
                    // The template receives the existing content as the first argument and the
                    // product keywords as the second. The comma added above keeps the two lists
                    // separated, so "shop" becomes "shop," before formatting.
                    metaKeywordsControl.Content = string.Format(metaKeywordsTemplate, metaKeywordsControl.Content, metaKeywords);
                    metaKeywordsControl.Visible = true;
                }

                // Meta Description
                var metaDescription = this.variant != null && !string.IsNullOrEmpty(ContentLocale.GetValue(variant.MetaDescription)) ? ContentLocale.GetValue(variant.MetaDescription) : ContentLocale.GetValue(product.MetaDescription);
                // The description falls back from variant to product. When both are empty, it uses
                // the product summary with HTML stripped.
                if (string.IsNullOrEmpty(metaDescription))
                {
                    metaDescription = ContentLocale.GetValue(product.Summary).StripHtml();
                }
                if (!string.IsNullOrEmpty(metaDescription))
                {
                    var metaDescriptionTemplate = Localization.GetString(LocalizedStrings.Format_PageMetaDescription, FilePaths.LocalSharedResourceFile);
                    var metaDescriptionControl = (HtmlMeta)Page.FindControl("PortalMetaDescription");
                    if (metaDescriptionControl == null)
                    {
                        metaDescriptionControl = new HtmlMeta { ID = "PortalMetaDescription", Name = "Description", Content = "" };
                        Page.Header.Controls.Add(metaDescriptionControl);
                    }
                    // add period if last character is not period
                    if (!string.IsNullOrEmpty(metaDescriptionControl.Content) && metaDescriptionControl.Content[metaDescriptionControl.Content.Length - 1] != '.')
                        metaDescriptionControl.Content += ".";
                    // The period added above ends the portal's own description before the product
                    // text is joined to it through the template.
                    metaDescriptionControl.Content = string.Format(metaDescriptionTemplate, metaDescriptionControl.Content, metaDescription);
                    metaDescriptionControl.Visible = true;
                }

                // This looks two levels up the control tree, and the cast requires that control to
                // be a StorefrontPortalModuleBase. A label named "PortalName" is preferred, and
                // "StorefrontTitle" is the fallback.
                var portalName = Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "PortalName") ?? Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "StorefrontTitle");
                if (portalName != null && portalName is Label)
                {
                    ((Label)portalName).Text = ContentLocale.GetValue(product.Name);
                }

                // The product parameter is built from the product ID and the localized UrlName, or
                // the localized Name when UrlName is empty.
                var productUrlParameters = new List<string>
                                               {
                                                   QueryStringKeys.ProductID + "=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName)))
                                               };
                // A variant parameter is added only when the request named a variant and a variant
                // was loaded, so plain product URLs stay canonical without one.
                if (!string.IsNullOrEmpty(Request.QueryString[QueryStringKeys.ProductVariantID]) && this.variant != null)
                {
                    productUrlParameters.Add(QueryStringKeys.ProductVariantID + "=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(variant.ProductVariantID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(variant.UrlName)) ? ContentLocale.GetValue(variant.Name) : ContentLocale.GetValue(variant.UrlName))));
                }
                // A new canonical link element is added to the header on each PreRender of this
                // control.
                var canonical = new HtmlLink();
                canonical.Attributes.Add("rel", "canonical");
                // The link targets productDetailTabID, which is not necessarily the current tab.
                canonical.Href = Globals.NavigateURL(productDetailTabID, null, productUrlParameters.ToArray());
                Page.Header.Controls.Add(canonical);
            }

        }

		/// <summary>
		/// The group ID and field type come from the list's DataKeys for the bound row. They choose
		/// which of the three prepared controls is shown and filled.
		/// </summary>
		protected void ProductVariantSelectionListView_ItemDataBound(object sender, ListViewItemEventArgs e)
		{
			if (e.Item.ItemType == ListViewItemType.DataItem)
			{
				var dataKey = this.ProductVariantSelectionListView.DataKeys[((ListViewDataItem)e.Item).DataItemIndex];
				var productVariantGroupID = (int)dataKey[Global.DataKeys.ProductVariantGroupID];
				var productVariantGroupFieldType = (ProductVariantGroupFieldType)Enum.ToObject(typeof(ProductVariantGroupFieldType), (int)dataKey[Global.DataKeys.ProductVariantGroupFieldType]);

				Control control = null;
				if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDownList)
					control = e.Item.FindControl("ProductVariantSelectionListViewProductVariantGroupIDDropDownList");
				else if (productVariantGroupFieldType == ProductVariantGroupFieldType.RadioButtonList)
					control = e.Item.FindControl("ProductVariantSelectionListViewProductVariantGroupIDRadioButtonList");
				else if (productVariantGroupFieldType == ProductVariantGroupFieldType.Color)
					control = e.Item.FindControl("ProductVariantSelectionListViewProductVariantGroupIDTableRow");

				// The field type must be DropDownList, RadioButtonList or Color, because any other
				// type leaves control null here.
				control.Visible = true;

				// Options for this group are kept when they fit the other current selections.
				// Duplicates are removed by ProductVariantGroupOption equality, and the rest are
				// ordered by display order, then localized name.
				var productVariantGroupOptions = this.availableProductVariantOptionViews
					.Where(o => o.ContainsSelectedProductVariantOptions(this.selectedProductVariantOptionViews, productVariantGroupID, false))
					.Select(o => new ProductVariantGroupOption
					{
						ProductVariantGroupOptionID = o.ProductVariantGroupOptionID,
						ProductVariantGroupID = o.ProductVariantGroupID,
						Name = o.ProductVariantGroupOptionName,
						DisplayOrder = o.ProductVariantGroupOptionDisplayOrder
					})
					.Distinct()
					.OrderBy(o => o.DisplayOrder)
					.ThenBy(o => ContentLocale.GetValue(o.Name));

				foreach (var productVariantGroupOption in productVariantGroupOptions)
				{
					// This copies the current selection and swaps in the candidate option for this
					// group. For example, {Size:M, Color:Red} with candidate Blue gives {Size:M,
					// Color:Blue}. ToDictionary requires each group to appear only once in the
					// selection.
					var productVariantOptionDictionary = this.selectedProductVariantOptionViews
						.Select(o => new KeyValuePair<int, int>(o.ProductVariantGroupID, o.ProductVariantGroupOptionID))
						.ToDictionary(o => o.Key, o => o.Value);
					productVariantOptionDictionary[productVariantGroupID] = productVariantGroupOption.ProductVariantGroupOptionID;

					ProductVariant productVariant = null;
					// A variant matches only if its full group-to-option map equals the candidate
					// map, with the same count and no differing pair in either direction.
					foreach (var productVariant2 in this.variants)
					{
						var optionsForThisProductVariant = this.availableProductVariantOptionViews
							.Where(o => o.ProductVariantID == productVariant2.ProductVariantID)
							.Select(o => new KeyValuePair<int, int>(o.ProductVariantGroupID, o.ProductVariantGroupOptionID))
							.ToDictionary(o => o.Key, o => o.Value);
						if (productVariantOptionDictionary.Count == optionsForThisProductVariant.Count && !productVariantOptionDictionary.Except(optionsForThisProductVariant).Any() && !optionsForThisProductVariant.Except(productVariantOptionDictionary).Any())
						{
							productVariant = productVariant2;
							break;
						}
					}
					// When no exact match exists, the first variant offering this option is used.
					// If that ID is not among variants, the first variant is used. First cannot
					// run empty, because the option came from the same views.
					if (productVariant == null)
					{
						var targetProductVariantID = this.availableProductVariantOptionViews
							.Where(o => o.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID)
							.Select(o => o.ProductVariantID)
							.First();
						productVariant = this.variants.Where(o => o.ProductVariantID == targetProductVariantID).FirstOrDefault();

						if (productVariant == null)
							productVariant = this.variants.FirstOrDefault();
					}

					var productUrlParameters = new List<string>();
					// All current query parameters are kept except portalid and tabid, compared
					// case-insensitively, and the variant ID, compared exactly, which is replaced
					// below.
					foreach (var key in Request.QueryString.AllKeys)
					{
						if (key != null && key.ToLower() != "portalid" && key.ToLower() != "tabid" && key != QueryStringKeys.ProductVariantID)
						{
							productUrlParameters.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Request.QueryString[key]));
						}
					}
					productUrlParameters.Add(QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())));

					// An empty control key makes NavigateURL target the current tab.
					var productUrl = Globals.NavigateURL("", productUrlParameters.ToArray());

					// The selected option keeps its option ID as its value. Every other option
					// stores its navigation URL as the value, which the client script below uses.
					if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDownList || productVariantGroupFieldType == ProductVariantGroupFieldType.RadioButtonList)
					{
						var item = new ListItem(ContentLocale.GetValue(productVariantGroupOption.Name), productVariantGroupOption.ProductVariantGroupOptionID.ToString());
						if (this.selectedProductVariantOptionViews.Exists(delegate(ProductVariantOptionView o) { return (o != null && o.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID); }))
						{
							item.Selected = true;
						}
						else
						{
							item.Value = productUrl;
						}
						((ListControl)control).Items.Add(item);
					}
					else if (productVariantGroupFieldType == ProductVariantGroupFieldType.Color)
					{
						var tableCell = new TableCell();
						// The option's localized name is read as an HTML colour.
						// ColorTranslator.FromHtml throws if the name cannot be parsed.
						tableCell.BackColor = ColorTranslator.FromHtml(ContentLocale.GetValue(productVariantGroupOption.Name));
						tableCell.ToolTip = ContentLocale.GetValue(productVariantGroupOption.Name);
						tableCell.Height = Unit.Pixel(16);
						tableCell.Width = Unit.Pixel(16);
						tableCell.BorderColor = ColorTranslator.FromHtml("#CCCCCC");
						tableCell.BorderWidth = Unit.Pixel(3);

						// The selected swatch gets a border in its own colour. Unselected swatches
						// keep the grey border and navigate when clicked.
						if (selectedProductVariantOptionViews.Exists(delegate(ProductVariantOptionView o) { return (o != null && o.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID); }))
						{
							tableCell.BorderColor = ColorTranslator.FromHtml(ContentLocale.GetValue(productVariantGroupOption.Name));
						}
						else
						{
							tableCell.Attributes["onClick"] = "document.location.href='" + productUrl + "';";
							tableCell.Attributes["onMouseover"] = "this.style.cursor='pointer';";
						}

						((TableRow)control).Cells.Add(tableCell);
					}
				}

				// Changing the drop-down navigates to the chosen item's value, which is a URL for
				// every item except the currently selected one.
				if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDownList)
				{
					((ListControl)control).Attributes["onChange"] = "document.location.href=this.options[this.selectedIndex].value;";
				}
				else if (productVariantGroupFieldType == ProductVariantGroupFieldType.RadioButtonList)
				{
					// Only unselected radio items get a click handler, because the selected item's
					// value is an option ID rather than a URL.
					foreach (ListItem item in ((ListControl)control).Items)
					{
						if (!item.Selected)
						{
							item.Attributes["onClick"] = "document.location.href='" + item.Value + "';";
						}
					}
				}
			}
		}

		#endregion

		#region Control Methods

		/// <summary>
		/// This adds or removes a variant ID in the comparison list stored in the session. The
		/// session key includes the portal ID, so each portal keeps its own list.
		/// </summary>
		[ControlMethod]
		public void SetProductComparison(int productVariantID, bool include)
		{
			var productComparisonIDs = (List<int>)this.SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + this.PortalId);
			if (productComparisonIDs == null)
			{
				productComparisonIDs = new List<int>();
			}

			// An ID already in the list is not added again, so including it a second time leaves
			// its position unchanged.
			if (include && !productComparisonIDs.Contains(productVariantID))
			{
				productComparisonIDs.Add(productVariantID);
				// The oldest entries are dropped first to keep the list within the limit. With a
				// maximum of 4, adding 5 to [1,2,3,4] gives [2,3,4,5].
				while (productComparisonIDs.Count > Configuration.ProductComparisonMaxProducts)
				{
					productComparisonIDs.RemoveAt(0);
				}
			}
			else if (!include)
			{
				productComparisonIDs.Remove(productVariantID);
			}

			// The list is written back in every case, which also stores the new empty list on
			// first use.
			this.SessionStore.SetValue(Global.SessionKeys.ProductComparisonList + this.PortalId, productComparisonIDs);
		}
		#endregion
	}
}

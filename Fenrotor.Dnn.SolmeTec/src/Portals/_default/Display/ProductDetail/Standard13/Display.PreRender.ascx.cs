/*
 * Builds the head metadata and the variant pickers for a storefront product detail page. At
 * PreRender it sets the page title from the portal name and breadcrumb tabs. When a product is
 * loaded, it also adds or extends the keywords and description meta tags (variant values win over
 * product values), writes the product name into a container label and emits a canonical link.
 * While the variant selection list binds, each group's options become list or swatch items that
 * point at the variant best matching the current selection with that option swapped in. A
 * client-callable method keeps a per-portal, size-capped comparison list in session state.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard13
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;

	using Fenrotor.Business.Fenrotor.SolmeTec;
	using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
	using Fenrotor.Data.Dnn;
	using Fenrotor.Globalization;
	using Fenrotor.Math;
	using Fenrotor.Web.UI.DynamicControls;
	using Fenrotor.Dnn.SolmeTec;
	using DotNetNuke.Services.Localization;

	public partial class Display : StorefrontPortalModuleBase
	{
		#region Page Event Handlers

		/// <summary>
		/// The title is built by nesting formats: it starts as the portal name and each breadcrumb
		/// tab is formatted in with the previous title. If the format were "{0} &gt; {1}", portal
		/// "Shop" with crumbs Home and Bikes would give "Shop &gt; Home &gt; Bikes".
		/// </summary>
		private void Page_PreRender(object sender, System.EventArgs e)
		{
			// Dynamically append portal name to page title
			Page.Header.Title = this.PortalSettings.PortalName;

			// Calculate page title and page metadata based on product (variant) and page hierarchy.
			string pageTitleFormat = DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Format_PageTitle, FilePaths.LocalSharedResourceFile);
			// A tab's own Title is used when set; otherwise its localized tab name is used.
			foreach (DotNetNuke.Entities.Tabs.TabInfo tab in this.PortalSettings.ActiveTab.BreadCrumbs)
				Page.Header.Title = string.Format(pageTitleFormat, Page.Header.Title, string.IsNullOrEmpty(tab.Title) ? tab.LocalizedTabName : tab.Title);


			// Without a product only the title is set; no meta tags, label text or canonical link
			// are written.
			if (this.product != null)
			{
				// The variant meta tags take precedence over the product meta tags, if they exist
				string pageMetaKeywords = (this.variant != null && !string.IsNullOrEmpty(ContentLocale.GetValue(this.variant.MetaKeywords))) ? ContentLocale.GetValue(this.variant.MetaKeywords) : ContentLocale.GetValue(this.product.MetaKeywords);
				// Keywords meta tag
				if (!string.IsNullOrEmpty(pageMetaKeywords))
				{
					// The format receives the tag's existing content first and the new keywords
					// second.
					string pageMetaKeywordsFormat = DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Format_PageMetaKeywords, FilePaths.LocalSharedResourceFile);

					// An existing meta control with this ID is reused, so these keywords extend
					// content already placed on the page instead of producing a second keywords
					// tag.
					HtmlMeta pageMetaKeywordsMeta = (HtmlMeta)Page.FindControl("htmlPageMetaKeywords");
					if (pageMetaKeywordsMeta == null)
					{
						pageMetaKeywordsMeta = new HtmlMeta() { ID = "htmlPageMetaKeywords", Name = "keywords", Content = "" };
						Page.Header.Controls.Add(pageMetaKeywordsMeta);
					}
					// Non-empty existing content gets a trailing comma unless it already ends in
					// one, so "bikes" becomes "bikes," before the new keywords are formatted in.
					if (!string.IsNullOrEmpty(pageMetaKeywordsMeta.Content) && pageMetaKeywordsMeta.Content[pageMetaKeywordsMeta.Content.Length - 1] != ',')
						pageMetaKeywordsMeta.Content += ",";
					pageMetaKeywordsMeta.Content = string.Format(pageMetaKeywordsFormat, pageMetaKeywordsMeta.Content, pageMetaKeywords);
					// Forces the tag visible, since a reused control may have been hidden.
					pageMetaKeywordsMeta.Visible = true;
				}

				// The variant meta tags take precedence over the product meta tags, if they exist
				string pageMetaDescription = (this.variant != null && !string.IsNullOrEmpty(ContentLocale.GetValue(this.variant.MetaDescription))) ? ContentLocale.GetValue(this.variant.MetaDescription) : ContentLocale.GetValue(this.product.MetaDescription);
				// Figure out a description (since none was explicitly set) based on the weird HTML summary field
				if (string.IsNullOrEmpty(pageMetaDescription))
					pageMetaDescription = Fenrotor.Text.StringConvert.StripHtml(ContentLocale.GetValue(this.product.Summary));
				// Description meta tag
				if (!string.IsNullOrEmpty(pageMetaDescription))
				{
					string pageMetaDescriptionFormat = DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Format_PageMetaDescription, FilePaths.LocalSharedResourceFile);

					HtmlMeta pageMetaDescriptionMeta = (HtmlMeta)Page.FindControl("htmlPageMetaDescription");
					if (pageMetaDescriptionMeta == null)
					{
						pageMetaDescriptionMeta = new HtmlMeta() { ID = "htmlPageMetaDescription", Name = "description", Content = "" };
						Page.Header.Controls.Add(pageMetaDescriptionMeta);
					}
					// Same joining rule as the keywords, but with a period: existing text not
					// ending in "." gets one appended before the new description is added.
					if (!string.IsNullOrEmpty(pageMetaDescriptionMeta.Content) && pageMetaDescriptionMeta.Content[pageMetaDescriptionMeta.Content.Length - 1] != '.')
						pageMetaDescriptionMeta.Content += ".";
					pageMetaDescriptionMeta.Content = string.Format(pageMetaDescriptionFormat, pageMetaDescriptionMeta.Content, pageMetaDescription);
					pageMetaDescriptionMeta.Visible = true;
				}

				// Breadcrumbs: we search for TWO Label controls in the parent's container.
				Control breadcrumbspan = Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "iLabel") ?? Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "lLabel");
				// The lookup above casts this.Parent.Parent to StorefrontPortalModuleBase, so this
				// control must sit two levels below such a module. It tries the "iLabel" match
				// before "lLabel", and the first label found shows the product name.
				if (breadcrumbspan != null && breadcrumbspan is Label)
					((Label)breadcrumbspan).Text = ContentLocale.GetValue(this.product.Name);

				// Write canonical tag
				List<string> parameters = new List<string>();
				// The product ID is combined with the product's UrlName, or its Name when UrlName
				// is empty, through OptimizeQueryValue, then URL-encoded.
				parameters.Add(QueryStringKeys.ProductID + "=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(this.product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.product.UrlName)) ? ContentLocale.GetValue(this.product.Name) : ContentLocale.GetValue(this.product.UrlName))));
				// The variant parameter is added only when the request explicitly names a variant
				// and that variant was resolved, so a plain product URL stays canonical without
				// it.
				if (!string.IsNullOrEmpty(this.Request.QueryString[QueryStringKeys.ProductVariantID]) && this.variant != null)
					parameters.Add(QueryStringKeys.ProductVariantID + "=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(this.variant.ProductVariantID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.variant.UrlName)) ? ContentLocale.GetValue(this.variant.Name) : ContentLocale.GetValue(this.variant.UrlName))));

				HtmlLink link = new HtmlLink();
				link.Attributes.Add("rel", "canonical");
				// The canonical link always targets productDetailTabID, whatever tab served the
				// request.
				link.Href = DotNetNuke.Common.Globals.NavigateURL(productDetailTabID, null, parameters.ToArray());
				Page.Header.Controls.Add(link);
			}
		}

		#endregion Page Event Handlers

		#region Data Bound Control Event Handlers

		/// <summary>
		/// Runs once per variant group row and fills that group's picker with one item per option,
		/// each linking to a concrete variant.
		/// </summary>
		protected void ProductVariantSelectionListView_ItemDataBound(object sender, ListViewItemEventArgs e)
		{
			// Header, separator and empty rows carry no data keys and are skipped.
			if (e.Item.ItemType == ListViewItemType.DataItem)
			{
				// The data keys must include ProductVariantGroupID and FieldType; they are read by
				// the item's DataItemIndex.
				DataKey dataKey = this.ProductVariantSelectionListView.DataKeys[((ListViewDataItem)e.Item).DataItemIndex];
				int productVariantGroupID = (int)dataKey["ProductVariantGroupID"];
				// FieldType is stored as an int and converted to the enum to choose the drop-down,
				// radio list or swatch control.
				ProductVariantGroupFieldType productVariantGroupFieldType = (ProductVariantGroupFieldType)Enum.ToObject(typeof(ProductVariantGroupFieldType), (int)dataKey["FieldType"]);
				Control pvgopl = null;

				// Get the control for the current variant group
				if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDown)
					pvgopl = e.Item.FindControl("ddlProductVariantGroupOptions");
				else if (productVariantGroupFieldType == ProductVariantGroupFieldType.RadioButtonList)
					pvgopl = e.Item.FindControl("rblProductVariantGroupOptions");
				else if (productVariantGroupFieldType == ProductVariantGroupFieldType.Swatch)
					pvgopl = e.Item.FindControl("blProductVariantGroupOptions");

				// Set the control to be visible
				pvgopl.Visible = true;

				// Populate the control data from the current variant options
				foreach (
					ProductVariantGroupOption productVariantGroupOption in
					from productVariantGroupOption in (from productVariantOptionGroup in this.availableProductVariantOptionViews where productVariantOptionGroup.ProductVariantGroupID == productVariantGroupID select productVariantOptionGroup.ProductVariantGroupOption).Distinct() orderby productVariantGroupOption.DisplayOrder, productVariantGroupOption.Name.GetValue() select productVariantGroupOption)
				{
					// Calculate the variants matching the currently selected options
					Dictionary<int, int> selectedProductVariantOption = this.selectedProductVariantOptionViews.ToDictionary(vgo => vgo.ProductVariantGroupID, vgo => vgo.ProductVariantGroupOptionID);
					// Starts from a fresh copy of the current selection and replaces this group's
					// entry with the candidate option, giving the combination a click would
					// request. Selected {Color: Red, Size: M} with candidate Size L becomes
					// {Color: Red, Size: L}.
					selectedProductVariantOption[productVariantGroupID] = productVariantGroupOption.ProductVariantGroupOptionID;

					ProductVariant foundProductVariant = null;
					foreach (ProductVariant productVariant in this.variants)
					{
						Dictionary<int, int> currentProductVariantOption = (from pvo in this.availableProductVariantOptionViews where pvo.ProductVariantID == productVariant.ProductVariantID select pvo).ToDictionary(vgo => vgo.ProductVariantGroupID, vgo => vgo.ProductVariantGroupOptionID);
						// A variant matches only if its group-to-option map equals the requested
						// one exactly: the same count and no pair missing from either side.
						if (selectedProductVariantOption.Count == currentProductVariantOption.Count && !selectedProductVariantOption.Except(currentProductVariantOption).Any() && !currentProductVariantOption.Except(selectedProductVariantOption).Any())
						{
							foundProductVariant = productVariant;
							break;
						}
					}
					// When no variant has the exact combination, the first option view carrying
					// this option decides the target. If that variant is not in variants, the
					// first variant is used.
					if (foundProductVariant == null)
					{
						int targetProductVariantID = this.availableProductVariantOptionViews.Where(pvo => pvo.ProductVariantOption.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID).Select(pvo => pvo.ProductVariantID).First();
						foundProductVariant = this.variants.Where(v => v.ProductVariantID == targetProductVariantID).FirstOrDefault();
						if (foundProductVariant == null)
							foundProductVariant = this.variants.FirstOrDefault();
					}

					List<string> queryStringParameters = new List<string>();
					// Keeps the current query string except the page and name keys (compared
					// case-insensitively) and the variant ID key (compared exactly); null keys are
					// skipped.
					foreach (string key in this.Request.QueryString.AllKeys)
						if (key != null && key.ToLower() != QueryStringKeys.Page.ToLower() && key.ToLower() != QueryStringKeys.Name.ToLower() && key != QueryStringKeys.ProductVariantID)
							queryStringParameters.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(this.Request.QueryString[key]));
					// Appends the target variant's ID, combined with its localized URL name, so
					// the link selects that variant.
					queryStringParameters.Add(QueryStringKeys.ProductVariantID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(foundProductVariant.ProductVariantID.ToString(), foundProductVariant.GetLocalizedUrlNameOrDefault())));
					// An empty control key makes NavigateURL target the current tab with the
					// rebuilt parameters.
					string linkUrl = DotNetNuke.Common.Globals.NavigateURL("", queryStringParameters.ToArray());

					// Set the control item based on its type
					if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDown || productVariantGroupFieldType == ProductVariantGroupFieldType.RadioButtonList)
					{
						// The currently selected option keeps its option ID as value and is marked
						// selected; every other option carries the navigation URL as its value.
						ListItem li = new ListItem(ContentLocale.GetValue(productVariantGroupOption.Name), productVariantGroupOption.ProductVariantGroupOptionID.ToString());
						if (this.selectedProductVariantOptionViews.Exists(vgo => vgo.ProductVariantOption.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID))
							li.Selected = true;
						else
							li.Value = linkUrl;
						((ListControl)pvgopl).Items.Add(li);
					}
					else if (productVariantGroupFieldType == ProductVariantGroupFieldType.Swatch)
					{
						// Swatch items always carry the URL as value; the selected option is
						// flagged with the "selected" CSS class.
						ListItem li = new ListItem(ContentLocale.GetValue(productVariantGroupOption.Name), linkUrl);
						if (this.selectedProductVariantOptionViews.Exists(vgo => vgo.ProductVariantOption.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID))
							li.Attributes["class"] = "selected";
						li.Attributes["title"] = "Change the product " + ContentLocale.GetValue(productVariantGroupOption.Name);
						li.Attributes["alt"] = ContentLocale.GetValue(productVariantGroupOption.Name);
						li.Attributes["href"] = "<img src=\"" + linkUrl + "\" />";
						((System.Web.UI.WebControls.BulletedList)pvgopl).Items.Add(li);
					}
				}

				// Add attributes to the control
				if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDown)
				{
					((ListControl)pvgopl).Attributes["class"] = "form-control";
				}
				else if (productVariantGroupFieldType == ProductVariantGroupFieldType.RadioButtonList)
				{
					// Set disabled unselected values
					foreach (ListItem li in ((ListControl)pvgopl).Items)
						if (!li.Selected)
							li.Attributes["disabled"] = "disabled";
				}
			}
		}
		#endregion Data Bound Control Event Handlers

		#region Public Methods
		/// <summary>
		/// DNN's ControlMethod attribute exposes this method to client-side method calls.
		/// </summary>
		[DotNetNuke.UI.Utilities.ControlMethod()]
		public void SetProductComparison(int productVariantID, bool include)
		{
			// The list is keyed per portal by appending PortalId to the session key; a missing
			// entry starts an empty list.
			List<int> productComparisonList = (List<int>)SessionStore.GetValue(SessionKeys.ProductComparisonList + this.PortalId);
			if (productComparisonList == null)
				productComparisonList = new List<int>();

			// Adding an ID already in the list does nothing, so it never holds duplicates.
			if (include && !productComparisonList.Contains(productVariantID))
			{
				productComparisonList.Add(productVariantID);

				// The oldest entries are dropped first. With a maximum of 4, adding 5 to [1,2,3,4]
				// leaves [2,3,4,5].
				while (productComparisonList.Count > Configuration.ProductComparisonMaxProducts)
					productComparisonList.RemoveAt(0);
			}
			else if (!include)
				productComparisonList.Remove(productVariantID);

			// The list is written back on every call, which also stores a newly created list on
			// first use.
			SessionStore.SetValue(SessionKeys.ProductComparisonList + this.PortalId, productComparisonList);
		}
		#endregion Public Methods
	}
}

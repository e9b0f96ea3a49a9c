/*
 * Builds the product detail page just before it renders, and builds the variant selectors. At
 * pre-render it sets the title from the breadcrumb trail, adds the product's or variant's keywords
 * and description to shared meta tags, writes the product name into a navigation label and
 * registers a canonical link. While the variant list binds, each variant group gets a drop-down,
 * radio list or bulleted list, and each option links to the variant that matches the current
 * selection with that one option changed. A control method keeps a capped, per-portal list of
 * variant IDs for comparison in session state. The handlers read the product, variant, variants
 * and option view fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Dnn;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard15
{
	using DotNetNuke.Common.Utilities;
	using DotNetNuke.UI.Utilities;

	public partial class Display : StorefrontPortalModuleBase
	{
		private void Page_PreRender(object sender, EventArgs e)
		{
			// The title starts as the portal name, and each breadcrumb then passes the text built
			// so far as argument {0} and its own title as {1}, using LocalizedTabName when Title
			// is empty.
			Page.Header.Title = this.PortalSettings.PortalName;

			string pageTitleFormat = DotNetNuke.Services.Localization.Localization.GetString(
				LocalizedStrings.Format_PageTitle, FilePaths.LocalSharedResourceFile);

			foreach (DotNetNuke.Entities.Tabs.TabInfo tab in this.PortalSettings.ActiveTab.BreadCrumbs)
			{
				Page.Header.Title = string.Format(
					pageTitleFormat, 
					Page.Header.Title,
					string.IsNullOrEmpty(tab.Title) ? tab.LocalizedTabName : tab.Title);
			}

			if (this.product != null)
			{
				// The variant's keywords win only when a variant is set and its keywords are not
				// empty, otherwise the product's are used, and empty keywords add nothing.
				string pkw = ((this.variant != null) && !string.IsNullOrEmpty(this.variant.MetaKeywords.GetValue()))
					? this.variant.MetaKeywords.GetValue()
					: this.product.MetaKeywords.GetValue();
				if (!string.IsNullOrEmpty(pkw))
				{
					string keywordsFormat = DotNetNuke.Services.Localization.Localization.GetString(
						LocalizedStrings.Format_PageMetaKeywords, FilePaths.LocalSharedResourceFile);

					// An existing keywords tag is reused so that keywords from elsewhere build up,
					// and a new empty one is added only if none is found.
					HtmlMeta meta = (HtmlMeta)Page.FindControl("KeywordsControl");
					if (meta == null)
					{
						meta = new HtmlMeta { ID = "KeywordsControl", Name = "keywords", Content = "" };
						Page.Header.Controls.Add(meta);
					}
					// A separator is added unless the content already ends in a comma, so "a, b"
					// becomes "a, b, " before the format adds this product's keywords.
					if ((!string.IsNullOrEmpty(meta.Content)) && (meta.Content[meta.Content.Length - 1] != ','))
					{
						meta.Content += ", ";
					}
					meta.Content = string.Format(keywordsFormat, meta.Content, pkw);
					meta.Visible = true;
				}

				string pmd = ((this.variant != null) && !string.IsNullOrEmpty(this.variant.MetaDescription.GetValue()))
					? this.variant.MetaDescription.GetValue()
					: this.product.MetaDescription.GetValue();

				// When neither the variant nor the product has a description, the product summary
				// with its HTML stripped is used instead.
				if (string.IsNullOrEmpty(pmd))
				{
					pmd = Fenrotor.Text.StringConvert.StripHtml(this.product.Summary.GetValue());
				}
				if (!string.IsNullOrEmpty(pmd))
				{
					string descriptionFormat = DotNetNuke.Services.Localization.Localization.GetString(
						LocalizedStrings.Format_PageMetaDescription, FilePaths.LocalSharedResourceFile);

					HtmlMeta meta = (HtmlMeta)Page.FindControl("DescriptionControl");
					if (meta == null)
					{
						meta = new HtmlMeta { ID = "DescriptionControl", Name = "description", Content = "" };
						Page.Header.Controls.Add(meta);
					}
					// Same joining rule as for keywords, but keyed on a trailing full stop.
					if ((!string.IsNullOrEmpty(meta.Content)) && (meta.Content[meta.Content.Length - 1] != '.'))
					{
						meta.Content += ". ";
					}
					meta.Content = string.Format(descriptionFormat, meta.Content, pmd);
					meta.Visible = true;
				}

				// This is a common navigation control
				Label laLocationIndicator = (Label)Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "LocationIndicator")
					?? (Label)Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "PageTitle");
				// The label is looked up in the container of the grandparent module, and
				// LocationIndicator is preferred over PageTitle.
				if ((laLocationIndicator != null) && (laLocationIndicator is Label))
				{
					laLocationIndicator.Text = this.product.Name.GetValue();
				}

				List<String> querystringParameters = new List<string>();
				// The product value is built from its ID plus its UrlName, or its Name when
				// UrlName is empty, then URL-encoded.
				querystringParameters.Add(QueryStringKeys.ProductID + "=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(),
					String.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())));
				// The variant goes into the canonical URL only when the request named one, so a
				// plain product request stays product-only.
				if (!String.IsNullOrEmpty(Request.QueryString[QueryStringKeys.ProductVariantID]) && (this.variant != null))
				{
					querystringParameters.Add(QueryStringKeys.ProductVariantID + "=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(variant.ProductVariantID.ToString(),
						String.IsNullOrEmpty(variant.UrlName.GetValue()) ? variant.Name.GetValue() : variant.UrlName.GetValue())));
				}

				// Register a canonical link with the page header
				HtmlLink htmlLink = new HtmlLink();
				htmlLink.Attributes.Add("rel", "canonical");
				// The canonical link points at productDetailTabID and not the current tab.
				htmlLink.Href = DotNetNuke.Common.Globals.NavigateURL(productDetailTabID, null, querystringParameters.ToArray());

				Page.Header.Controls.Add(htmlLink);
			}
		}

		protected void ProductVariantSelectionListView_ItemDataBound(object sender, ListViewItemEventArgs e)
		{
			if (e.Item.ItemType == ListViewItemType.DataItem)
			{
				// DataKeys is indexed by DataItemIndex, which gives the group ID and field type
				// for this row.
				DataKey dataKeys = this.ProductVariantSelectionListView.DataKeys[((ListViewDataItem)e.Item).DataItemIndex];
				int productVariantGroupID = (int)dataKeys["ProductVariantGroupID"];
				ProductVariantGroupFieldType productVariantGroupFieldTypeID = (ProductVariantGroupFieldType)Enum.ToObject(typeof(ProductVariantGroupFieldType), (int)dataKeys[ProductVariantGroup.ColumnNames.FieldType]);

				// The item template holds three list controls, and the group's field type picks
				// the one that is shown and filled.
				Control pvgoListControl = null;
				if (productVariantGroupFieldTypeID == ProductVariantGroupFieldType.DropDown)
				{
					pvgoListControl = e.Item.FindControl("ProductVariantGroupOptionIDSelector") as DropDownList;
				}
				else if (productVariantGroupFieldTypeID == ProductVariantGroupFieldType.RadioButton)
				{
					pvgoListControl = e.Item.FindControl("ProductVariantGroupOptionIDRadioButtonList") as RadioButtonList;
				}
				else if (productVariantGroupFieldTypeID == ProductVariantGroupFieldType.Custom)
				{
					pvgoListControl = e.Item.FindControl("ProductVariantGroupOptionIDCustomList") as BulletedList;
				}

				pvgoListControl.Visible = true;

				// Get the available productVariantGroupOptions from the available views
				var availableProductVariantGroupOptions = from pvov in this.availableProductVariantOptionViews
														  where pvov.ProductVariantGroupID == productVariantGroupID
														  select pvov.ProductVariantGroupOption;

				// Sort by sort order, then by name
				var sortedProductVariantGroupOptions = availableProductVariantGroupOptions
					.Distinct()
					.OrderBy(p => p.DisplayOrder)
					.ThenBy(p => p.Name.GetValue());

				foreach (ProductVariantGroupOption pvgo in sortedProductVariantGroupOptions)
				{
					// The current selection as a group-to-option map. It is rebuilt for each
					// option because the next line changes it. ToDictionary throws if two selected
					// views share a group.
					Dictionary<int, int> selectedProductVariantGroupOptionMappings = this.selectedProductVariantOptionViews
						.Select(pvo => new { ProductVariantGroupID = pvo.ProductVariantGroupID, ProductVariantGroupOptionID = pvo.ProductVariantGroupOptionID })
						.ToDictionary(p => p.ProductVariantGroupID, p => p.ProductVariantGroupOptionID);

					selectedProductVariantGroupOptionMappings[productVariantGroupID] = pvgo.ProductVariantGroupOptionID;
					ProductVariant targetProductVariant = null;
					foreach (ProductVariant productVariant in this.variants)
					{
						Dictionary<int, int> candidateProductVariantGroupOptionMappings = this.availableProductVariantOptionViews
							.Where(pvo => pvo.ProductVariantID == productVariant.ProductVariantID)
							.Select(pvo => new { ProductVariantGroupID = pvo.ProductVariantGroupID, ProductVariantGroupOptionID = pvo.ProductVariantGroupOptionID })
							.ToDictionary(p => p.ProductVariantGroupID, p => p.ProductVariantGroupOptionID);

						// A variant matches only if its group-to-option pairs equal the wanted
						// ones exactly. Example: selected {1:10, 2:20}, with group 2 set to option
						// 21, gives {1:10, 2:21}. A variant with {1:10, 2:21} matches, and one
						// with {1:11, 2:21} does not.
						if ((selectedProductVariantGroupOptionMappings.Count == candidateProductVariantGroupOptionMappings.Count)
							&& (!selectedProductVariantGroupOptionMappings.Except(candidateProductVariantGroupOptionMappings).Any())
							&& (!candidateProductVariantGroupOptionMappings.Except(selectedProductVariantGroupOptionMappings).Any()))
						{
							targetProductVariant = productVariant;
							break;
						}
					}
					// With no exact match, the first variant that offers this option is used.
					// First() finds a row because pvgo came from these same views. If that variant
					// is not in variants, the first variant is taken.
					if (targetProductVariant == null)
					{
						int targetProductVariantID;
						targetProductVariantID = this.availableProductVariantOptionViews
							.Where(pvov => pvov.ProductVariantGroupOptionID == pvgo.ProductVariantGroupOptionID)
							.Select(pvov => pvov.ProductVariantID).First();
						targetProductVariant = this.variants
							.Where(pv => pv.ProductVariantID == targetProductVariantID)
							.FirstOrDefault();
						if(targetProductVariant == null)
						{
							targetProductVariant = this.variants.FirstOrDefault();
						}
					}

					List<string> parameters = new List<string>();
					foreach (string key in Request.QueryString.AllKeys)
					{
						// The query string is kept except the product ID and URL name keys, which
						// are compared ignoring case, and the variant ID key, which is compared
						// exactly. Null keys are skipped.
						if ((key != null) && (key.ToLower() != QueryStringKeys.ProductID.ToLower()) && (key.ToLower() != QueryStringKeys.UrlName.ToLower()) && (key != QueryStringKeys.ProductVariantID))
						{
							parameters.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Request.QueryString[key]));
						}
					}
					parameters.Add(QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(targetProductVariant.ProductVariantID.ToString(), targetProductVariant.GetLocalizedUrlNameOrDefault())));

					// An empty control key means the URL targets the current tab's default view
					// with the rebuilt parameters.
					string productPageUrl = DotNetNuke.Common.Globals.NavigateURL("", parameters.ToArray());

					if (productVariantGroupFieldTypeID == ProductVariantGroupFieldType.DropDown
						|| productVariantGroupFieldTypeID == ProductVariantGroupFieldType.RadioButton)
					{
						ListItem item = new ListItem(pvgo.Name.GetValue(), pvgo.ProductVariantGroupOptionID.ToString());
						// The selected option keeps its ID as value and is marked selected. Every
						// other option carries its target URL as value, which the scripts below
						// navigate to.
						if (this.selectedProductVariantOptionViews.Exists(pvov => pvov.ProductVariantGroupOptionID == pvgo.ProductVariantGroupOptionID))
						{
							item.Selected = true;
						}
						else
						{
							item.Value = productPageUrl;
						}
						((ListControl)pvgoListControl).Items.Add(item);
					}
					else if (productVariantGroupFieldTypeID == ProductVariantGroupFieldType.Custom)
					{
						ListItem item = new ListItem(pvgo.Name.GetValue(), productPageUrl);
						if (this.selectedProductVariantOptionViews.Exists(pvov => pvov.ProductVariantGroupOptionID == pvgo.ProductVariantGroupOptionID))
						{
							item.Attributes["class"] = "selected";
						}
						item.Attributes["name"] = "prodauxoption" + pvgo.Name.GetValue();
						item.Attributes["title"] = pvgo.Name.GetValue();
						// Clicking the entry already marked selected does nothing, and any other
						// entry navigates. The URL is escaped to sit inside the quoted script
						// string.
						item.Attributes["onclick"] = "if($(this).hasClass('selected')) return false;window.location = '" + HttpUtility.JavaScriptStringEncode(productPageUrl) + "';return true;";
						((BulletedList)pvgoListControl).Items.Add(item);
					}
				}

				// On a drop-down, changing the choice loads the URL held in the chosen item's
				// value.
				if (productVariantGroupFieldTypeID == ProductVariantGroupFieldType.DropDown)
				{
					((ListControl)pvgoListControl).Attributes["onchange"] = "javascript:window.location=this[this.selectedIndex].value;";
				}
				else if (productVariantGroupFieldTypeID == ProductVariantGroupFieldType.RadioButton)
				{
					foreach (ListItem listItem in ((ListControl)pvgoListControl).Items)
					{
						// The selected radio item keeps its ID value and gets no handler, so only
						// the other items navigate.
						if (!listItem.Selected)
						{
							listItem.Attributes["onclick"] = "javascript:window.location=this.value;";
						}
					}
				}
			}
		}

		[ControlMethod]
		public void SetProductComparison(int productVariantID, bool include)
		{
			// The comparison list is stored per portal, and it starts empty when the session has
			// none.
			List<Int32> productComparisonList = (List<Int32>)SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + PortalId);
			if (productComparisonList == null)
			{
				productComparisonList = new List<int>();
			}
			if (include && !productComparisonList.Contains(productVariantID))
			{
				productComparisonList.Add(productVariantID);
				// Oldest entries are dropped from the front. For example, with a maximum of 4 and
				// [1,2,3,4], adding 5 gives [2,3,4,5].
				while (productComparisonList.Count > Configuration.ProductComparisonMaxProducts)
				{
					productComparisonList.RemoveAt(0);
				}
			}
			else if (!include)
			{
				// Removing an ID that is absent changes nothing, and including an ID already
				// present leaves the order as it is.
				productComparisonList.Remove(productVariantID);
			}
			// The list is written back each time, which also stores a list that was just created.
			SessionStore.SetValue(Global.SessionKeys.ProductComparisonList + PortalId, productComparisonList);
		}
	}
}

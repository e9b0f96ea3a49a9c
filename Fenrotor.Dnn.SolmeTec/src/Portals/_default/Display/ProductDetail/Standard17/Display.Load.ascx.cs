/*
 * Renders the product detail page and runs its cart and wish-list actions. When several variants
 * exist, it chooses between a per-group option list and a drop-down whose entries each navigate to
 * one variant's URL; a single variant goes into a hidden field instead, and gallery zoom scripts
 * are registered when configured. On first load it sets the tab labels and gallery, then acts on
 * the PageAction query value: 1 or 2 add the variant and its selected parts to the cart, and 3
 * adds it to a wish list after requiring login. On postback only the gallery is rebuilt, using the
 * current component selection. IsLocalReturnUrl guards every redirect to a ReturnUrl taken from
 * the query string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Xml.Linq;
using System.Drawing;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using QueryStringKeys = Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys;
using Fenrotor.Dnn.SolmeTec.Models;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard17
{
  public partial class Display : StorefrontPortalModuleBase
  {
    /// <summary>
    /// Runs on every request, postbacks included, and reads the product, variant and variants
    /// fields of the partial class, so these must be set before it runs.
    /// </summary>
    private void Page_Load(object sender, EventArgs e)
    {
      if (DotNetNuke.Framework.AJAX.IsInstalled())
      {
        DotNetNuke.Framework.AJAX.RegisterScriptManager();
      }

      // Variant selection and zoom setup all need a resolved variant; when it is null, only the
      // first-load labels and redirects below can run.
      if (this.variant != null)
      {
        // With more than one variant the visitor needs a selector; the else branch handles the
        // single-variant case.
        if (this.variants.Count > 1)
        {
          this.availableProductVariantOptionViews = new ProductVariantOptionController().GetProductVariantOptionViewsByProduct(this.product.ProductID).ToList();

          // The number of distinct variant groups among the product's options; a variant that
          // covers every group has one matching option per group.
          var productVariantGroupCount = availableProductVariantOptionViews.Select(x => x.ProductVariantGroup).Distinct().Count();

          foreach (ProductVariant productVariant in this.variants)
          {
            // A variant that matches fewer or more options than there are groups narrows the
            // available list to its own options, and each narrowing applies to the list left by
            // the previous one. For example, with Color and Size groups (count 2), a variant
            // holding only Red matches 1, so the list shrinks to Red.
            if (this.availableProductVariantOptionViews.Where(x => productVariant.ProductVariantOptions.Any(o => o.ProductVariantOptionID == x.ProductVariantOptionID)).Count() != productVariantGroupCount)
            {
              this.availableProductVariantOptionViews = this.availableProductVariantOptionViews.Where(x => productVariant.ProductVariantOptions.Any(o => o.ProductVariantOptionID == x.ProductVariantOptionID)).ToList();
            }
          }

          // The options of the current variant that survived the narrowing; these mark what is
          // preselected.
          this.selectedProductVariantOptionViews = this.availableProductVariantOptionViews.Where(x => this.variant.ProductVariantOptions.Any(o => o.ProductVariantOptionID == x.ProductVariantOptionID)).ToList();

          var selectedProductVariantOptionIDs = availableProductVariantOptionViews.Select(x => x.ProductVariantOptionID).Distinct().ToList();

          #region Validate if available options are in a variant then don't use select list

          var hasVariantWithAvailableOptions = true;

          foreach (var productVariant in this.variants)
          {
            // If any variant shares no option with the remaining available list, per-group
            // selection cannot reach it, so the drop-down fallback is used instead.
            if (!this.availableProductVariantOptionViews.Exists(x => productVariant.ProductVariantOptions.Any(o => o.ProductVariantOptionID == x.ProductVariantOptionID)))
            {
              hasVariantWithAvailableOptions = false;
              break;
            }
          }
          #endregion

          if (hasVariantWithAvailableOptions)
          {
            // One row per variant group, ordered by DisplayOrder and then Name. Group names and help
            // text are localized.
            var productVariantSelection = new DataTable();

            productVariantSelection.Columns.Add("Name");
            productVariantSelection.Columns.Add("HelpText");
            productVariantSelection.Columns.Add("ProductVariantGroupID", typeof(int));
            productVariantSelection.Columns.Add("FieldType", typeof(int));

            var productVariantGroups = this.availableProductVariantOptionViews.Select(x => x.ProductVariantGroup).Distinct();

            // Groups are shown by DisplayOrder, with ties broken by localized name.
            foreach (var productVariantGroup in productVariantGroups.OrderBy(x => x.DisplayOrder).ThenBy(x => Fenrotor.Data.Dnn.ContentLocale.GetValue(x.Name)))
            {
              DataRow productVariantSelectionRow = productVariantSelection.NewRow();

              productVariantSelectionRow["Name"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariantGroup.Name);
              productVariantSelectionRow["HelpText"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariantGroup.HelpText);
              productVariantSelectionRow["ProductVariantGroupID"] = productVariantGroup.ProductVariantGroupID;
              productVariantSelectionRow["FieldType"] = productVariantGroup.FieldType;
              productVariantSelection.Rows.Add(productVariantSelectionRow);
            }

            this.ProductVariantSelectionListView.DataSource = productVariantSelection;
            this.ProductVariantSelectionListView.DataBind();

            this.ProductVariantSelectionListView.Visible = true;
            this.SelectOptionPanel.Visible = false;
          }
          else
          {
            // The list is cleared first so that repeated loads do not append a second copy of
            // every variant.
            this.SelectOptionDropDownList.Items.Clear();
            foreach (var productVariant in this.variants)
            {
              ListItem SelectOptionListItem = new ListItem();

              SelectOptionListItem.Text = Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariant.Name);
              // Variants with no localized name fall back to a bracketed name-and-SKU label.
              if (string.IsNullOrEmpty(SelectOptionListItem.Text))
              {
                SelectOptionListItem.Text = "(" + Fenrotor.Data.Dnn.ContentLocale.GetValue(variant.Name, true) + " " + variant.SKU + ")";
              }

              List<String> NavigateQueryStrings = new List<string>();

              // Every current query key except id, tabid and the variant ID key is carried into
              // the new URL, with key and value URL-encoded, so other page parameters survive a
              // variant switch. For example, with a color key and the variant ID key present, only
              // color is copied and the variant ID is then appended fresh.
              foreach (var item in this.Request.QueryString.AllKeys)
              {
                if (item != null && (item.ToLower() != "id" && item.ToLower() != "tabid" && item != QueryStringKeys.ProductVariantID))
                {
                  NavigateQueryStrings.Add(HttpUtility.UrlEncode(item) + "=" + HttpUtility.UrlEncode(Request.QueryString[item]));
                }
              }

              // The variant ID value is built by Util.OptimizeQueryValue from the ID and the
              // variant's localized URL name, then URL-encoded.
              NavigateQueryStrings.Add(QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())));

              // Each item's value is a full page URL rather than an ID, because the drop-down
              // navigates instead of posting back.
              SelectOptionListItem.Value = DotNetNuke.Common.Globals.NavigateURL("", NavigateQueryStrings.ToArray());

              if (this.variant.ProductVariantID == productVariant.ProductVariantID)
              {
                SelectOptionListItem.Selected = true;
              }

              this.SelectOptionDropDownList.Items.Add(SelectOptionListItem);
            }

            // Choosing an option loads the selected variant's URL as a new page request, so no
            // server-side change handler is needed.
            this.SelectOptionDropDownList.Attributes["onchange"] = "window.location=this.options[this.selectedIndex].value";
            this.ProductVariantSelectionListView.Visible = false;
            this.SelectOptionPanel.Visible = true;
          }
        }
        else
        {
          // With exactly one variant there is nothing to choose; its ID goes into the hidden field
          // and both selectors are hidden.
          this.ProductVariantIDHiddenField.Value = variant.ProductVariantID.ToString();
          this.SelectOptionPanel.Visible = false;
          this.ProductVariantSelectionListView.Visible = false;
        }

        #region Register jQuery zoom only when gallery zoom is active

        if (Configuration.GalleryProductsZoomActive)
        {
          string startUpScript = @"var zoomConfig = { zoomEffect: '" + Configuration.GalleryProductsZoomEffect + "', zoomWidth: " + Configuration.GalleryProductsZoomWidth + ", zoomHeight: " + Configuration.GalleryProductsZoomWidth + ", zoomPosition: '" + Configuration.GalleryProductsZoomPosition + "', fadeDuration: 150, touch: true };$(function () {$('#divCenter .gallery-center-image a').zoom(zoomConfig);});";

          // The key and control type identify the block, so ASP.NET emits it only once per page.
          Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ZoomXSettings", startUpScript, true);

          DotNetNuke.Web.Client.ClientResourceManagement.ClientResourceManager.RegisterScript(this.Page, this.ResolveUrl("~/Portals/_default/Display/assets/vendors/jquery.zoom.2.3.min.js"));
          DotNetNuke.Web.Client.ClientResourceManagement.ClientResourceManager.RegisterStyleSheet(this.Page, this.ResolveUrl("~/Portals/_default/Display/assets/vendors/jquery.zoom.public.2.3.css"));
        }

        #endregion
      }

      if (!this.IsPostBack)
      {
        // Only plain views are remembered as the last viewed detail page; requests that carry a
        // PageAction are excluded.
        if (String.IsNullOrEmpty(this.Request.QueryString[QueryStringKeys.PageAction]))
        {
          SessionStore.SetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.LastViewedProductDetailPage, this.Request.RawUrl);
        }

        // Tab captions come from the control's local resource file, so they follow the current UI
        // language.
        this.OverviewDetailsViewTabLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(
            "Overview.Text",
            this.LocalResourceFile);

        this.SpecificationsDetailsViewTabLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(
            "Specifications.Text",
            this.LocalResourceFile);

        this.TermsDetailsViewTabLabel.Text =
            DotNetNuke.Services.Localization.Localization.GetString(
                "Terms.Text",
                this.LocalResourceFile);

        this.FAQDetailsViewTabLabel.Text =
            DotNetNuke.Services.Localization.Localization.GetString(
                "FAQ.Text",
                this.LocalResourceFile);

        this.BuyingGuideDetailsViewTabLabel.Text =
            DotNetNuke.Services.Localization.Localization.GetString(
                "BuyingGuide.Text",
                this.LocalResourceFile);

        this.ReviewsDetailsViewTabLabel.Text =
            DotNetNuke.Services.Localization.Localization.GetString(
                "Reviews.Text",
                this.LocalResourceFile);

        if (this.product != null && this.variant != null)
        {
          SetupGalleryImages(this.product, this.variant);

          // PageAction 1 (add, then go to the cart) and 2 (add, then go to checkout) share the
          // add-to-cart path and differ only in the final redirect.
          if (this.Request.QueryString[QueryStringKeys.PageAction] == 1.ToString() || this.Request.QueryString[QueryStringKeys.PageAction] == 2.ToString())
          {
            // ResetCart=1 empties the cart before adding, so the cart ends up holding only this
            // item and its parts.
            if (this.Request.QueryString[QueryStringKeys.ResetCart] == "1")
            {
              CartController.Instance.ResetCart(this.PortalId, this.UserInfo, this.Request.UserHostAddress);
            }

            if (!string.IsNullOrEmpty(this.Request.QueryString[QueryStringKeys.ProductVariantQuantity]))
            {
              this.QuantityDnnNumericTextBox.Text = this.Request.QueryString[QueryStringKeys.ProductVariantQuantity];
            }

            // The booking dates come straight from the query string; DateTime.Parse throws a
            // FormatException when a value is present but unparseable.
            this.BookingStartDateDnnDateTimePicker.SelectedDate = !string.IsNullOrEmpty(this.Request.QueryString[QueryStringKeys.BookingStartDate]) ? DateTime.Parse(this.Request.QueryString[QueryStringKeys.BookingStartDate]) : (DateTime?)null;
            this.BookingStopDateDnnDateTimePicker.SelectedDate = !string.IsNullOrEmpty(this.Request.QueryString[QueryStringKeys.BookingStopDate]) ? DateTime.Parse(this.Request.QueryString[QueryStringKeys.BookingStopDate]) : (DateTime?)null;

            if (!string.IsNullOrEmpty(this.Request.QueryString[QueryStringKeys.DynamicFormResult]))
            {
              // The DynamicFormResult value is itself a query-string-encoded set of field values,
              // which is parsed and restored into both form containers.
              var queryStrings = HttpUtility.ParseQueryString(this.Request.QueryString[QueryStringKeys.DynamicFormResult]);
              Fenrotor.Web.UI.DynamicControls.DynamicForm.RestoreControlValuesFromResult(this.DynamicFormPlaceHolder, queryStrings);
              Fenrotor.Web.UI.DynamicControls.DynamicForm.RestoreControlValuesFromResult(this.DynamicFormListView, queryStrings);
            }

            if (this.ProductPartIDs.Count > 0)
            {
              // ProductPartIDs, ProductPartSelections and ProductPartQuantities are used as
              // parallel lists indexed by j; each stored state is copied onto the freshly built
              // component models before they are bound.
              var productComponentModels = GetSelectedProductComponentAndParts(this.ProductComponentListView, this.variant);

              // Validate if both parts are still in sync (It's even required to persist part quantities)
              for (var j = 0; j < this.ProductPartIDs.Count; j++)
              {
                foreach (var productComponentModel in productComponentModels)
                {
                  foreach (var productPartModel in productComponentModel.ProductPartModels)
                  {
                    if (productPartModel.ProductPartID == this.ProductPartIDs[j])
                    {
                      if (this.ProductPartSelections.Count > j)
                      {
                        if (this.ProductPartSelections[j] != null)
                        {
                          productPartModel.Selected = (bool)this.ProductPartSelections[j];
                        }
                      }

                      if (this.ProductPartSelections.Count > j)
                      {
                        if (this.ProductPartQuantities[j] != null)
                        {
                          productPartModel.ProductPart.Quantity = (int)this.ProductPartQuantities[j];
                        }
                      }

                      // This exits only the part loop for the current component, so later
                      // components are still searched for the same ID.
                      break;
                    }
                  }
                }
              }

              this.ProductComponentListView.DataSource = productComponentModels;
              this.ProductComponentListView.DataBind();
            }

            // The validators must pass before anything is added; otherwise the page renders with
            // its validation messages and no redirect happens.
            this.Page.Validate("ValidationSummaryActiveValidationGroup");

            if (this.Page.IsValid)
            {
              var dynamicFormResult = new XElement("dynamicFormResult");
              // Uploaded files from the dynamic form go under a per-portal Checkout folder inside
              // the module's Uploads directory.
              var basePath = Request.MapPath(Global.FilePaths.ModuleFolder) + "Uploads\\_portal" + this.PortalId + "\\Checkout\\";
              Fenrotor.Web.UI.DynamicControls.DynamicForm.CollectDynamicFormResult(this.DynamicFormListView, dynamicFormResult, true, basePath);
              Fenrotor.Web.UI.DynamicControls.DynamicForm.CollectDynamicFormResult(this.DynamicFormPlaceHolder, dynamicFormResult, true, basePath);

              // Reading .Value on a null nullable throws InvalidOperationException, so the
              // quantity box must hold a number at this point.
              var productVariantQuantity = (int)this.QuantityDnnNumericTextBox.Value.Value;
              // Booking dates are entered in the portal's time zone and stored in UTC.
              DateTime? startDate = this.BookingStartDateDnnDateTimePicker.SelectedDate != null ? TimeZoneInfo.ConvertTimeToUtc(this.BookingStartDateDnnDateTimePicker.SelectedDate.Value, this.PortalSettings.TimeZone) : (DateTime?)null;
              DateTime? stopDate = this.BookingStopDateDnnDateTimePicker.SelectedDate != null ? TimeZoneInfo.ConvertTimeToUtc(this.BookingStopDateDnnDateTimePicker.SelectedDate.Value, this.PortalSettings.TimeZone) : (DateTime?)null;

              var salesOrderDetails = CartController.Instance.AddProductToCart(this.PortalId, this.variant, null, productVariantQuantity, startDate, stopDate, dynamicFormResult, this.UserInfo, Request.UserHostAddress, null);
              // The cart line with no parent is the main product line; part lines added below are
              // attached to it.
              var salesOrderDetail = salesOrderDetails.Where(x => x.SalesOrderDetailParentID == null).FirstOrDefault();

              // Parts are read back from the bound list view, so they include the selections
              // restored above; only parts marked as selected are added.
              var productPartIDs = GetSelectedProductComponentAndParts(this.ProductComponentListView, this.variant).SelectMany(x => x.ProductPartModels).Where(x => x.Selected).Select(x => x.ProductPart);

              foreach (var item in productPartIDs)
              {
                // Part quantity scales with the product quantity: a part quantity of 2 with 3
                // products ordered adds 6.
                CartController.Instance.AddProductToCart(this.PortalId, item.ProductVariant, item, (item.Quantity * productVariantQuantity), null, null, null, this.UserInfo, Request.UserHostAddress, salesOrderDetail);
              }

              if (!string.IsNullOrEmpty(this.Request.QueryString[QueryStringKeys.ReturnUrl]) && this.IsLocalReturnUrl(this.Request.QueryString[QueryStringKeys.ReturnUrl]))
              {
                // Redirect with false does not end the response; execution reaches the end of the
                // method because no other branch runs after this.
                this.Response.Redirect(this.Request.QueryString[QueryStringKeys.ReturnUrl], false);
              }
              else if (this.Request.QueryString[QueryStringKeys.PageAction] == 1.ToString())
              {
                this.RedirectToShoppingCart();
                return;
              }
              else if (this.Request.QueryString[QueryStringKeys.PageAction] == 2.ToString())
              {
                this.RedirectToCheckout();
                return;
              }
            }
          }
          else if (this.Request.QueryString[QueryStringKeys.PageAction] == 3.ToString())
          {
            // Wish lists need a signed-in user. Anonymous visitors are sent to log in, and the
            // current raw URL is passed along so they can return to this action afterwards.
            if (!Request.IsAuthenticated)
            {
              if (String.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
              {
                this.Response.Redirect(DotNetNuke.Common.Globals.LoginURL(HttpUtility.UrlEncode(this.Request.RawUrl), false), false);
              }
              else
              {
                // A configured login target is read as a tab ID; int.Parse throws if the setting
                // is not numeric.
                this.Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), this.PortalId), null, QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(this.Request.RawUrl)), false);
              }
            }
            else
            {
              if (!String.IsNullOrEmpty(this.Request.QueryString[QueryStringKeys.ProductVariantQuantity]))
              {
                this.QuantityDnnNumericTextBox.Text = this.Request.QueryString[QueryStringKeys.ProductVariantQuantity];
              }

              // Holds the value returned by AddProductToWishList, which is later passed as the
              // WishListID in the redirect to the management tab.
              int priority = 0;

              if (String.IsNullOrEmpty(this.Request.QueryString[QueryStringKeys.WishListID]))
              {
                priority = this.AddProductToWishList(null, (int)this.QuantityDnnNumericTextBox.Value.Value);
              }
              else
              {
                // An explicit WishListID in the query string selects the target list; without one,
                // null is passed.
                priority = this.AddProductToWishList(int.Parse(this.Request.QueryString[QueryStringKeys.WishListID]), (int)this.QuantityDnnNumericTextBox.Value.Value);
              }

              if (!String.IsNullOrEmpty(this.Request.QueryString[QueryStringKeys.ReturnUrl]) && this.IsLocalReturnUrl(this.Request.QueryString[QueryStringKeys.ReturnUrl]))
              {
                this.Response.Redirect(this.Request.QueryString[QueryStringKeys.ReturnUrl], false);
                return;
              }
              else if (this.manageWishListTabID > 0)
              {
                this.Response.Redirect(

                    DotNetNuke.Common.Globals.NavigateURL(
                        this.manageWishListTabID,
                        null,
                        (QueryStringKeys.WishListID + "=" + priority)),
                    false);
                return;
              }
            }
          }
        }
      }
      else if (this.product != null && this.variant != null)
      {
        // On postback the gallery is rebuilt with the component selection currently in the list
        // view, so images can reflect the chosen parts.
        this.SetupGalleryImages(this.product, this.variant, this.GetSelectedProductComponentAndParts(this.ProductComponentListView, this.variant));
      }
    }

    /// <summary>
    /// Returns true only for URLs that stay on this site: a plain relative path, or an absolute
    /// http/https URL on the request's own host.
    /// </summary>
    private bool IsLocalReturnUrl(string url)
    {
      Uri uri;
      if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri))
      {
        // Strings that Uri cannot parse at all are rejected.
        return false;
      }

      if (!uri.IsAbsoluteUri)
      {
        // Relative forms that browsers may resolve to another host are refused. For example,
        // "/cart" passes, while "//host/x" and "\host" are rejected.
        return !url.StartsWith("//") && !url.StartsWith("\\") && !url.StartsWith("/\\");
      }

      // Absolute URLs must use http or https and match the current request host, ignoring case;
      // port and path are not compared.
      return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
          && string.Equals(uri.Host, this.Request.Url.Host, StringComparison.OrdinalIgnoreCase);
    }
  }
}

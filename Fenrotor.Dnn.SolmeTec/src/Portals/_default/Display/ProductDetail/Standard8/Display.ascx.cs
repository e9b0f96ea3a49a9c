/*
 * Code-behind for a product detail display control. On first load it labels the tab strip, sizes
 * the gallery images, builds a variant picker whose options are full page URLs, and binds product
 * and gallery data. It then acts on a page-action query value: it can add the variant to the cart
 * or a wish list and redirect. On postback it only re-renders the current product and variant. It
 * reads the control's product, variant, variants and manageWishListTabID members. A redirect to a
 * return address from the query string is followed only when IsLocalUrl accepts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Web.UI.DynamicControls;
using DotNetNuke.Common;
using DotNetNuke.Framework;
using DotNetNuke.
Services.Localization;
using DotNetNuke.UI.Utilities;
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard8
{
	public partial class Display : StorefrontPortalModuleBase
	{
		#region Event Handlers
		private void Page_Load(object sender, EventArgs e)
		{
			// The script manager is registered only when AJAX is available, and before any
			// controls are bound.
			if (AJAX.IsInstalled())
			{
				AJAX.RegisterScriptManager();
			}

			if (!IsPostBack)
			{
				// The URL is remembered only for a plain view, because revisiting a URL that
				// carries a page action would run its cart or wish list action again.
				if (string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.PageAction]))
				{
					SessionStore.SetValue(Global.SessionKeys.LastViewedProductDetailPage, Request.RawUrl);
				}

				// Each tab's caption comes from the local resource file under a key named after
				// the tab's value.
				DetailsViewDnnTabStrip.FindTabByValue("TitleText").Text = Localization.GetString("TitleText.Text", this.LocalResourceFile);
				DetailsViewDnnTabStrip.FindTabByValue("QuantityText").Text = Localization.GetString("QuantityText.Text", this.LocalResourceFile);
				DetailsViewDnnTabStrip.FindTabByValue("ReturnsText").Text = Localization.GetString("ReturnsText.Text", this.LocalResourceFile);
				DetailsViewDnnTabStrip.FindTabByValue("RecurringBillingFrequencyText").Text = Localization.GetString("RecurringBillingFrequencyText.Text", this.LocalResourceFile);
				DetailsViewDnnTabStrip.FindTabByValue("RecurringBillingPeriodText").Text = Localization.GetString("RecurringBillingPeriodText.Text", this.LocalResourceFile);
				DetailsViewDnnTabStrip.FindTabByValue("AdditionalImagesText").Text = Localization.GetString("AdditionalImagesText.Text", this.LocalResourceFile);

				// Configured sizes become pixel units, so a configured width of 300 renders as
				// "300px".
				DisplayGalleryImage.Width = Unit.Pixel(Configuration.GalleryProductsDisplayWidth);
				DetailedGalleryImage.Width = Unit.Pixel(Configuration.GalleryProductsDetailedWidth);

				BackDetailedGalleryImageButton.Style["height"] = Unit.Pixel(Configuration.GalleryProductsDetailedHeight).ToString();
				ForwardDetailedGalleryImageButton.Style["height"] = Unit.Pixel(Configuration.GalleryProductsDetailedHeight).ToString();

				// Client ids are stored as data attributes so client script can find the buttons,
				// whose rendered ids depend on the naming container.
				DetailedGalleryPanel.Attributes["data-back-button-id"] = BackDetailedGalleryImageButton.ClientID;
				DetailedGalleryPanel.Attributes["data-forward-button-id"] = ForwardDetailedGalleryImageButton.ClientID;

				if (product != null)
				{
					var galleryController = new GalleryController();
					// Display and detailed galleries are fetched for the product and, further
					// down, for the variant, and all four lists go to BindProductDetail.
					var productDisplayGalleries = galleryController.GetGalleriesByProduct(product.ProductID, GalleryFormatType.Display).ToList();
					var productDetailedGalleries = galleryController.GetGalleriesByProduct(product.ProductID, GalleryFormatType.Detailed).ToList();
					if (variant != null)
					{
						var productVariantDisplayGalleries = galleryController.GetGalleriesByProductVariant(variant.ProductVariantID, GalleryFormatType.Display).ToList();
						var productVariantDetailedGalleries = galleryController.GetGalleriesByProductVariant(variant.ProductVariantID, GalleryFormatType.Detailed).ToList();

						// A drop-down is built only when there is more than one variant; a single
						// variant gets a label and a hidden field instead.
						if (variants.Count > 1)
						{
							ProductVariantDropDownList.Items.Clear();

							foreach (ProductVariant productVariant in variants)
							{
								ListItem li = new ListItem();
								li.Text = productVariant.Name.GetValue();
								if (string.IsNullOrEmpty(li.Text))
								{
									li.Text = "[allow blank]";
								}

								var queryString = new List<string>();
								// A query-string value with no key, such as "?abc", shows up as a
								// null key, and it is skipped here.
								foreach (var queryStringKey in Request.QueryString.AllKeys.Where(x => x != null))
								{
									// The module id, the earlier form answers, the page action, the
									// cart reset flag and the old variant id are dropped, so each
									// option URL carries exactly one variant id and no stale answers.
									if (queryStringKey.ToLower() != Global.QueryStringKeys.ModuleID.ToLower() && queryStringKey.ToLower() != Global.QueryStringKeys.DynamicFormResult.ToLower() && queryStringKey != Global.QueryStringKeys.ProductVariantID
										&& queryStringKey.ToLower() != Global.QueryStringKeys.PageAction.ToLower() && queryStringKey.ToLower() != Global.QueryStringKeys.ResetCart.ToLower())
									{
										queryString.Add(HttpUtility.UrlEncode(queryStringKey) + "=" + HttpUtility.UrlEncode(Request.QueryString[queryStringKey]));
									}
								}
								// The chosen variant's id is appended last, combined with its
								// localized URL name by Util.OptimizeQueryValue.
								queryString.Add(Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())));

								// Each option's value is a complete page URL for that variant,
								// which the onchange script receives.
								li.Value = DotNetNuke.Common.Globals.NavigateURL(string.Empty, queryString.ToArray());

								// The variant currently shown is preselected so the list matches
								// the page.
								if (variant.ProductVariantID == productVariant.ProductVariantID)
								{
									li.Selected = true;
								}

								ProductVariantDropDownList.Items.Add(li);
							}

							ProductVariantDropDownList.Attributes["onchange"] = "return ChangeProductVariantDetail(this)";

							ProductVariantNameLabel.Visible = false;
							ProductVariantDropDownList.Visible = true;
							SelectOptionLabelControl.Visible = true;
						}
						else
						{
							ProductVariantNameLabel.Visible = true;
							ProductVariantNameLabel.Text = variant.Name.GetValue();
							// With no drop-down, the hidden field carries the variant id on the
							// page.
							ProductVariantIDHiddenField.Value = variant.ProductVariantID.ToString();
							ProductVariantDropDownList.Visible = false;
							SelectOptionLabelControl.Visible = false;
						}

						BindProductDetail(product, variant, productDisplayGalleries, productDetailedGalleries, productVariantDisplayGalleries, productVariantDetailedGalleries);

						// Values "1" and "2" add to the cart and "3" adds to a wish list. Any
						// other value, or none, just shows the page.
						switch (Request.QueryString[Global.QueryStringKeys.PageAction])
						{
							case "1":
							case "2":
							{
								// The comparison is exact, so only "True" resets the cart; "true"
								// does not.
								if (Request.QueryString[Global.QueryStringKeys.ResetCart] == "True")
								{
									CartController.Instance.ResetCart(PortalId, UserInfo, Request.UserHostAddress);
								}

								if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity]))
								{
									QuantityDnnNumericTextBox.Text = Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity];
								}

								if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.DynamicFormResult]))
								{
									// The DynamicFormResult value is itself a query-string encoded
									// set of answers. It is parsed and restored into both form
									// containers before validation.
									var queryStringDynamicFormResult = HttpUtility.ParseQueryString(Request.QueryString[Global.QueryStringKeys.DynamicFormResult]);
									DynamicForm.RestoreControlValuesFromResult(this.DynamicFormPlaceHolder, queryStringDynamicFormResult);
									DynamicForm.RestoreControlValuesFromResult(this.DynamicFormListView, queryStringDynamicFormResult);
								}

								// The add happens only when the "FormGroup" validators pass.
								// Otherwise execution falls through and the page renders normally.
								Page.Validate("FormGroup");

								if (Page.IsValid)
								{
									var newValue = new XElement("DynamicFormResult");
									// For portal 0 this yields the mapped module folder followed
									// by "Uploads\0\".
									var uploadPath = Request.MapPath(Global.FilePaths.ModuleFolder) + @"Uploads\" + PortalId + @"\";
									DynamicForm.CollectDynamicFormResult(DynamicFormListView, newValue, true, uploadPath);
									DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, newValue, true, uploadPath);
									CartController.Instance.AddProductToCart(PortalId, variant, null, (int)QuantityDnnNumericTextBox.Value, null, null, newValue, UserInfo, Request.UserHostAddress, null);

									// A local return URL takes precedence over the redirects
									// chosen by the page action.
									if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ReturnUrl]) && IsLocalUrl(Request.QueryString[Global.QueryStringKeys.ReturnUrl]))
									{
										// Passing false as the second argument keeps the response
										// from being ended abruptly, and the return skips the rest
										// of Page_Load.
										Response.Redirect(Request.QueryString[Global.QueryStringKeys.ReturnUrl], false);
										return;
									}

									if (Request.QueryString[Global.QueryStringKeys.PageAction] == "1")
									{
										RedirectAddToCart();
										return;
									}

									if (Request.QueryString[Global.QueryStringKeys.PageAction] == "2")
									{
										RedirectAddToCartContinueShopping();
										return;
									}
								}
								break;
							}
							case "3":
							{
								// Adding to a wish list requires a signed-in user. The current URL
								// is passed along, encoded, so the user can come back to this
								// action.
								if (!Request.IsAuthenticated)
								{
									if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
									{
										Response.Redirect(DotNetNuke.Common.Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
										return;
									}

									// A configured login value is parsed as a tab id, so a
									// non-numeric setting makes int.Parse throw.
									Response.Redirect(
										DotNetNuke.Common.Globals.NavigateURL(
											Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), (string)null, Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl))
										, false);
									return;
								}

								if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity]))
								{
									QuantityDnnNumericTextBox.Text = Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity];
								}

								int wishListID;
								// Without a WishListID in the query string, null is passed to
								// AddToWishList.
								if (string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.WishListID]))
								{
									wishListID = AddToWishList(null, (int)QuantityDnnNumericTextBox.Value);
								}
								else
								{
									wishListID = AddToWishList(int.Parse(Request.QueryString[Global.QueryStringKeys.WishListID]), (int)QuantityDnnNumericTextBox.Value);
								}

								if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ReturnUrl]) && IsLocalUrl(Request.QueryString[Global.QueryStringKeys.ReturnUrl]))
								{
									Response.Redirect(Request.QueryString[Global.QueryStringKeys.ReturnUrl], false);
									return;
								}

								// The manage page is used only when its tab id is positive;
								// otherwise the current page renders.
								if (manageWishListTabID > 0)
								{
									Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(manageWishListTabID, (string)null, Global.QueryStringKeys.WishListID + @"=" + wishListID), false);
									return;
								}

								break;
							}
						}
					}
				}
			}
			else
			{
				// On postback nothing is re-bound or acted on; the current product and variant are
				// only rendered again.
				if (product != null && variant != null)
				{
					Render(product, variant);
				}
			}
		}
		#endregion

		/// <summary>
		/// Resolves the URL against the current request and accepts it only if the result is http
		/// or https on the same host. The host comparison ignores case and port.
		/// </summary>
		private bool IsLocalUrl(string url)
		{
			Uri target;
			// Relative input such as "/cart" resolves onto the current host and passes. A
			// protocol-relative "//other-host/x" resolves to a different host and fails the check
			// that follows.
			if (!Uri.TryCreate(Request.Url, url, out target))
			{
				return false;
			}

			return (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
				&& string.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
		}
	}
}

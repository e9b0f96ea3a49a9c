/*
 * Handles the product detail page's events for writing reviews, paging the review and
 * related-product lists, laying out a dynamic form and validating a booking. A review is written
 * by first clicking the add link, which opens and resets the form or sends the visitor to a login
 * page, and then the save handler, which checks the per-visitor limit, stores the review, reloads
 * the list and may send an alert email. The pager PreRender handlers localize the pager buttons
 * and reload their lists on postbacks. The booking validator turns the chosen dates into UTC and
 * checks the variant's availability and inventory. Shared fields hold galleries and controllers
 * used by the filter predicates.
 */
#region References

using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Mail;
using DotNetNuke.Entities.Modules;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn.SolmeTec.Models.WebForms;
using Telerik.Web.UI;

#endregion

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard19
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Event Handling

        /// <summary>
        /// Saves a submitted review, then shows a red error or a green success message in the
        /// message placeholder.
        /// </summary>
        protected void SaveAddProductReviewLinkButton_Click(object sender, EventArgs e)
        {
            // Stops here if any page validator failed, so nothing is counted or stored.
            if (!Page.IsValid)
                return;

            var productReviews = new ProductReviewController();

            // Signed-in users are limited by the count of their own reviews of this product;
            // anonymous visitors are limited by the count from their host address. With a limit of
            // 1 and one existing review, 1 >= 1 and the save is refused.
            if (UserId > 0)
            {
                if (productReviews.GetProductReviewsCountByProductAndUser(product.ProductID, UserId) >= Configuration.ProductReviewsUserMaxReview)
                {
                    AddProductReviewMessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null,
                                                                                         Localization.GetString(LocalizedStrings.Message_ProductReviewAlreadyExist,
                                                                                         FilePaths.LocalSharedResourceFile),
                                                                                         ModuleMessage.ModuleMessageType.RedError));
                    return;
                }
            }
            else
            {
                if (productReviews.GetProductReviewsCountByProductAndUserHostAddress(product.ProductID, Request.UserHostAddress) >= Configuration.ProductReviewsUserMaxReview)
                {
                    AddProductReviewMessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null,
                                                                         Localization.GetString(LocalizedStrings.Message_ProductReviewAlreadyExist,
                                                                         FilePaths.LocalSharedResourceFile),
                                                                         ModuleMessage.ModuleMessageType.RedError));
                    return;
                }

                // Only anonymous visitors must pass the captcha.
                if (!AddProductReviewCaptchaControl.IsValid)
                    return;
            }

            var pr = new ProductReview();
            // With moderation off the review is approved at once; with it on, it waits as
            // unapproved.
            pr.Approved = !Configuration.ProductReviewsModerationActive;
            // The entered text goes through ContentLocale.SetValue together with the review's
            // current value, as the title does below.
            pr.Comment = ContentLocale.SetValue(pr.Comment, AddProductReviewCommentTextBox.Text);
            pr.CreateDate = DateTime.UtcNow;
            pr.OverallRating = System.Convert.ToInt32(AddProductReviewOverallRatingDnnRating.Value);
            pr.ProductID = product.ProductID;
            pr.Title = ContentLocale.SetValue(pr.Title, AddProductReviewTitleTextBox.Text);
            pr.UpdateDate = DateTime.UtcNow;
            pr.UserHostAddress = Request.UserHostAddress;

            // A signed-in review keeps only the user ID; the email and name fields are cleared.
            if (UserId > 0)
            {
                pr.UserID = UserId;
                pr.Email = null;
                pr.FirstName = null;
                pr.LastName = null;
            }
            else
            {
                pr.UserID = null;
                pr.Email = AddProductReviewEmailTextBox.Text;
                // The name is split at the first space only. "Ann Marie Lee" gives first name
                // "Ann" and last name "Marie Lee"; a single word leaves the last name unset.
                var name = AddProductReviewNameTextBox.Text.Split(" ".ToCharArray(), 2);
                pr.FirstName = name[0];
                if (name.Length > 1)
                    pr.LastName = name[1].Trim();
            }

            productReviews.Insert(pr);

            // Hides the form, shows the add link again and reloads the review list.
            AddProductReviewPanel.Visible = false;
            AddProductReviewLinkButton.Visible = true;
            LoadProductReviews();

            // The alert email is built and sent inside a try block. A failure is passed to the
            // module exception handler and does not stop the success message at the end.
            if (Configuration.CommunicationProductReviewsAlertEmailActive)
            {
                try
                {
                    var storeName = ContentLocale.GetValue(Configuration.GeneralStoreName);

                    var subject = storeName +
                                  @" - Product Review Received " + ContentLocale.GetValue(product.Name) +
                                  @" (" + product.ProductID + ")";

                    // The review title and message come from the visitor, so they are HTML-encoded
                    // before going into the HTML body.
                    var body = @"<h2>A new review has been posted by a shopper.</h2>" +
                               @"<p>Store Name: " + storeName + @"<br />" +
                               @"Added: " + TimeZoneInfo.ConvertTimeFromUtc(pr.CreateDate, PortalSettings.TimeZone) + @"<br />" +
                               @"Approved: " + pr.Approved + @"</p>" +
                               @"<h2>Product Review Details</h2>" +
                               @"<p>Product Name: " + ContentLocale.GetValue(product.Name) + @"<br />" +
                               @"Product ID: " + product.ProductID + @"<br />" +
                               @"Overall Rating: " + pr.OverallRating + @"<br />" +
                               @"Review Title: " + HttpUtility.HtmlEncode(ContentLocale.GetValue(pr.Title)) + @"<br />" +
                               @"Review Message: " + HttpUtility.HtmlEncode(ContentLocale.GetValue(pr.Comment)) + @"</p>";

                    // Builds an absolute link, resolved against the current request URL, to the
                    // ProductReview page of the localized administration tab for this product and
                    // review.
                    var parameters = new[] { QueryStringKeys.PageTarget + "=ProductReview.aspx", QueryStringKeys.ProductID + "=" + product.ProductID, QueryStringKeys.ProductReviewID + "=" + pr.ProductReviewID };
                    body += new Uri(Request.Url, Globals.NavigateURL(
                                                     Global.GetLocalizedDefaultModuleTabID(PortalId,
                                                     ModuleDefinitionNames.Administration, true), null, parameters)).ToString();

                    var sendMailTo = Configuration.GeneralEmailRecipient;
                    // When the product has a seller, the seller's email is added to the recipients
                    // with a semicolon separator.
                    if (product.SellerID != null)
                        sendMailTo += @";" + product.Seller.Email;

                    Mail.SendMail(Configuration.GeneralEmailSender, sendMailTo, @"", subject, body, @"", @"", @"", @"", @"", @"");
                }
                catch (Exception ex)
                {
                    Exceptions.ProcessModuleLoadException(this, ex, false);
                }
            }

            AddProductReviewMessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null,
                                                                         Localization.GetString(
                                                                         LocalizedStrings.Message_ProductReviewAdded, FilePaths.LocalSharedResourceFile),
                                                                         ModuleMessage.ModuleMessageType.GreenSuccess));
        }

        /// <summary>
        /// Clears the review form for a fresh entry; the rating starts at 5 and the anonymous
        /// fields stay hidden until the caller shows them.
        /// </summary>
        private void ResetAddProductReviewControls()
        {
            AddProductReviewAnonymousUserPanel.Visible = false;
            AddProductReviewNameTextBox.Text = "";
            AddProductReviewEmailTextBox.Text = "";
            AddProductReviewOverallRatingDnnRating.Value = 5;
            AddProductReviewTitleTextBox.Text = "";
            AddProductReviewCommentTextBox.Text = "";
        }

        /// <summary>
        /// Opens the review form for signed-in users, or for anyone when anonymous reviews are
        /// allowed; everyone else is sent to a login page.
        /// </summary>
        protected void AddProductReviewLinkButton_Click(object sender, EventArgs e)
        {
            if (Request.IsAuthenticated || Configuration.ProductReviewsAnonymousAccountActive)
            {
                AddProductReviewPanel.Visible = true;
                AddProductReviewLinkButton.Visible = false;
                ResetAddProductReviewControls();

                // Anonymous visitors also get the name and email panel that the save handler
                // reads.
                if (!Request.IsAuthenticated)
                    AddProductReviewAnonymousUserPanel.Visible = true;
            }
            else
            {
                // With no login setting, the platform login URL is used; otherwise the setting is
                // parsed as a tab ID and localized for this portal. Both pass the current raw URL,
                // URL-encoded, so the visitor can return here, and both redirects run without
                // ending the response.
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    Response.Redirect(Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
                }
                else
                {
                    Response.Redirect(Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId),
                                                          null,
                                                          new[] { QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl) }),
                                                          false);
                }
            }
        }

        /// <summary>
        /// Localizes the review pager's buttons. On postbacks it also reloads the reviews at
        /// PreRender, after the postback event handlers have run.
        /// </summary>
        protected void ProductReviewDataPager_PreRender(object sender, EventArgs e)
        {
            SetProductReviewDataPagerTemplate(((DataPager)sender).Controls);

            if (IsPostBack)
            {
                LoadProductReviews();
            }
        }

        /// <summary>
        /// Walks the control tree depth first. Buttons whose text is the marker "NextLinkButton" or
        /// "PreviousLinkButton" get localized text, and any control that is not exactly a
        /// LinkButton is searched for children.
        /// </summary>
        private void SetProductReviewDataPagerTemplate(ControlCollection controls)
        {
            if (controls == null)
                return;

            foreach (Control control in controls)
            {
                // The exact type check means a LinkButton subclass is recursed into, not renamed.
                if (control.GetType() == typeof(LinkButton))
                {
                    var linkButton = (LinkButton)control;
                    if (linkButton.Text == "NextLinkButton")
                    {
                        linkButton.Text = Localization.GetString("NextLinkButton.Text", this.LocalResourceFile);
                    }
                    else if (linkButton.Text == "PreviousLinkButton")
                    {
                        linkButton.Text = Localization.GetString("PreviousLinkButton.Text", this.LocalResourceFile);
                    }
                }
                else
                {
                    SetProductReviewDataPagerTemplate(control.Controls);
                }
            }
        }

        /// <summary>
        /// Works like the review pager handler, but for the related-products pager and list.
        /// </summary>
        protected void RelatedProductDataPager_PreRender(object sender, EventArgs e)
        {
            SetRelatedProductDataPagerTemplate(((DataPager)sender).Controls);

            if (IsPostBack)
            {
                LoadRelatedProducts();
            }
        }

        /// <summary>
        /// Same walk as the review pager, but with the related-products resource keys.
        /// </summary>
        private void SetRelatedProductDataPagerTemplate(ControlCollection controls)
        {
            if (controls == null)
                return;

            foreach (Control control in controls)
            {
                if (control.GetType() == typeof(LinkButton))
                {
                    var linkButton = (LinkButton)control;
                    if (linkButton.Text == "NextLinkButton")
                    {
                        linkButton.Text = Localization.GetString("NextRelatedProductsLinkButton.Text", this.LocalResourceFile);
                    }
                    else if (linkButton.Text == "PreviousLinkButton")
                    {
                        linkButton.Text = Localization.GetString("PreviousRelatedProductsLinkButton.Text", this.LocalResourceFile);
                    }
                }
                else
                {
                    SetRelatedProductDataPagerTemplate(control.Controls);
                }
            }
        }

        /// <summary>
        /// For each data item, moves the matching row of the generated form table into the item's
        /// three placeholders: labels and validators from cell 0 and inputs from cell 1.
        /// </summary>
        protected void DynamicFormListView_ItemCreated(object sender, ListViewItemEventArgs e)
        {
            if (e.Item.ItemType != ListViewItemType.DataItem)
                return;

            // Does nothing unless the dynamic form code is a control type and the generated
            // control has content.
            if (dynamicFormCode == null || dynamicFormCode.Type != CodeType.Control)
                return;

            if (dynamicFormControl == null || dynamicFormControl.Controls.Count == 0)
                return;

            var labelPlaceHolder = (PlaceHolder)e.Item.FindControl("LabelPlaceHolder");
            var validatorPlaceHolder = (PlaceHolder)e.Item.FindControl("ValidatorPlaceHolder");
            var controlPlaceHolder = (PlaceHolder)e.Item.FindControl("ControlPlaceHolder");

            var labels = new List<Control>();
            var validators = new List<Control>();
            var inputs = new List<Control>();

            // The item's DataItemIndex picks the table row, so the list items must line up one to
            // one with the table rows. Only exact Label types and BaseValidator subclasses are
            // taken from cell 0; other controls there are left in place.
            foreach (Control control in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[0].Controls)
            {
                if (control.GetType() == typeof(Label))
                    labels.Add(control);
                else
                {
                    if (control is BaseValidator)
                        validators.Add(control);
                }
            }

            foreach (Control control in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[1].Controls)
                inputs.Add(control);

            // Controls are collected into lists first and moved afterwards. Adding a control to a
            // placeholder takes it out of its old parent's collection, which would change the
            // collection while it is being enumerated.
            foreach (var c in labels) labelPlaceHolder.Controls.Add(c);
            foreach (var c in validators) validatorPlaceHolder.Controls.Add(c);
            foreach (var c in inputs) controlPlaceHolder.Controls.Add(c);
        }

        protected void BookingStartDateDnnDateTimePicker_SelectedDateChanged(object sender, Telerik.Web.UI.Calendar.SelectedDateChangedEventArgs e)
        {
        }

        protected void BookingStopDateDnnDateTimePicker_SelectedDateChanged(object sender, Telerik.Web.UI.Calendar.SelectedDateChangedEventArgs e)
        {
        }

        /// <summary>
        /// The booking is valid only when there is a quantity, both dates are picked, the variant
        /// is available for booking and inventory is not exceeded.
        /// </summary>
        protected void BookingStartDateCustomValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            // An empty quantity box fails validation. The cast to int drops any
            // fraction.
            if (QuantityDnnNumericTextBox.Value == null)
            {
                args.IsValid = false;
                return;
            }
            var quantity = (int)QuantityDnnNumericTextBox.Value.Value;

            // The picker dates are read as portal local time and converted to UTC with the portal
            // time zone.
            var bookingStartDateUtc = BookingStartDateDnnDateTimePicker.SelectedDate == null ? null : (DateTime?)TimeZoneInfo.ConvertTimeToUtc(BookingStartDateDnnDateTimePicker.SelectedDate.Value, PortalSettings.TimeZone);
            var bookingStopDateUtc = BookingStopDateDnnDateTimePicker.SelectedDate == null ? null : (DateTime?)TimeZoneInfo.ConvertTimeToUtc(BookingStopDateDnnDateTimePicker.SelectedDate.Value, PortalSettings.TimeZone);

            if (bookingStartDateUtc == null || bookingStopDateUtc == null)
            {
                args.IsValid = false;
                return;
            }

            // Availability is checked against the current UTC time as well as the requested range.
            if (!productVariantController.IsAvailableForBooking(variant, quantity, DateTime.UtcNow, bookingStartDateUtc.Value, bookingStopDateUtc.Value))
            {
                args.IsValid = false;
                return;
            }

            // A variant with no inventory value skips the capacity check. With 3 already booked at
            // peak in the range, a quantity of 2 and an inventory of 4, 3 + 2 = 5 > 4 and
            // validation fails.
            if (variant.Inventory != null)
            {
                var sodc = new SalesOrderDetailController();
                if ((sodc.GetMaxBookedQuantity(variant.ProductVariantID, bookingStartDateUtc.Value, bookingStopDateUtc.Value) + quantity) > variant.Inventory.Value)
                {
                    args.IsValid = false;
                    return;
                }
            }

            args.IsValid = true;
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// Both gallery lists start empty. FilterGrids reads the first display gallery.
        /// </summary>
        private List<Gallery> displayGalleries = new List<Gallery>();
        private List<Gallery> detailedGalleries = new List<Gallery>();
        private ProductPart selectedProductPart;

        /// <summary>
        /// One controller of each kind is created per control instance and reused by its methods.
        /// </summary>
        private readonly ProductController productController = new ProductController();
        private readonly ProductVariantController productVariantController = new ProductVariantController();
        private readonly ProductComponentController productComponentController = new ProductComponentController();
        private readonly ProductPartController productPartController = new ProductPartController();
        private readonly SalesPromotionController salesPromotionController = new SalesPromotionController();

        #endregion

        /// <summary>
        /// Predicate that keeps only the options that belong to the current variant.
        /// </summary>
        private bool FilterGrid(ProductVariantOptionView option)
        {
            return option.ProductVariantOption.ProductVariantID == variant.ProductVariantID;
        }

        /// <summary>
        /// Predicate that keeps galleries in the same family as the first display gallery, so
        /// displayGalleries must hold at least one entry when it runs.
        /// </summary>
        private bool FilterGrids(Gallery o)
        {
            return o.Family == displayGalleries[0].Family;
        }
    }
}

/*
 * Handles the postback events of a product detail display. A visitor opens the review form through
 * AddProductReviewLinkButton_Click, which also resets its inputs.
 * SaveAddProductReviewLinkButton_Click then enforces a per-user or per-host review limit, inserts
 * the review, hides the form, rebinds the review list and can email an alert. The two pager
 * PreRender handlers relabel Next/Previous buttons and rebind their lists on postbacks.
 * DynamicFormListView_ItemCreated moves controls from a generated form table into list view items.
 * The booking validator checks a date range against the class's product variant, its availability
 * and its inventory.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Telerik.Web.UI;
using DotNetNuke.Common;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Services.Localization;

using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn.SolmeTec.Models.WebForms;
using Fenrotor.Globalization;
using Fenrotor.Math.Units;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard18
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Events

        /// <summary>
        /// Saves the added product review.
        /// </summary>
        protected void SaveAddProductReviewLinkButton_Click(object sender, EventArgs e)
        {
            // Nothing is saved unless the page's validators all passed.
            if (Page.IsValid)
            {
                ProductReviewController productReviewController = new ProductReviewController();
                // Signed-in users are counted by UserId and anonymous users by
                // Request.UserHostAddress against the same maximum. With a maximum of 1 and one
                // existing review, the count 1 >= 1 rejects the new one.
                if ((UserId > 0 && productReviewController.GetProductReviewsCountByProductAndUser(product.ProductID, UserId) >= Configuration.ProductReviewsUserMaxReview) || (UserId <= 0 && productReviewController.GetProductReviewsCountByProductAndUserHostAddress(product.ProductID, Request.UserHostAddress) >= Configuration.ProductReviewsUserMaxReview))
                {
                    AddProductReviewMessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, Localization.GetString(LocalizedStrings.Message_ProductReviewAlreadyExist, FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                }
                else if (UserId <= 0 && !AddProductReviewCaptchaControl.IsValid)
                {
                    // An anonymous user who fails the captcha gets no message from this method and
                    // nothing is saved.
                    return;
                }
                else
                {
                    ProductReview content = new ProductReview();
                    // While moderation is active, the review is stored unapproved.
                    content.Approved = !Configuration.ProductReviewsModerationActive;
                    // Title and comment go through ContentLocale.SetValue, which is given the new
                    // review's current value and the entered text.
                    content.Comment = ContentLocale.SetValue(content.Comment, AddProductReviewCommentTextBox.Text);
                    content.CreateDate = DateTime.UtcNow;
                    // Convert.ToInt32 rounds a decimal to the nearest integer, with halves going
                    // to the even one: 4.5 becomes 4 and 3.5 becomes 4.
                    content.OverallRating = System.Convert.ToInt32(AddProductReviewOverallRatingDnnRating.Value);
                    content.ProductID = product.ProductID;
                    content.Title = ContentLocale.SetValue(content.Title, AddProductReviewTitleTextBox.Text);
                    content.UpdateDate = DateTime.UtcNow;
                    // The host address is stored for every review so that the anonymous limit
                    // check above can count it later.
                    content.UserHostAddress = Request.UserHostAddress;

                    if (UserId <= 0)
                    {
                        content.UserID = null;
                        content.Email = AddProductReviewEmailTextBox.Text;
                        // The name is split at the first space only, so "Ana Maria Lopez" gives
                        // first name "Ana" and last name "Maria Lopez". An empty name gives one
                        // empty first name and no last name.
                        string[] nameSplitResults = AddProductReviewNameTextBox.Text.Split(new char[] { ' ' }, 2);
                        content.FirstName = nameSplitResults[0];
                        if (nameSplitResults.Length > 1) // last names were provided
                        {
                            content.LastName = nameSplitResults[1].Trim();
                        }
                    }
                    else
                    {
                        // For signed-in users only the user ID is kept; email and name are left
                        // null.
                        content.UserID = UserId;
                        content.Email = null;
                        content.FirstName = null;
                        content.LastName = null;
                    }

                    // The insert comes before the alert email because the admin link built below
                    // reads content.ProductReviewID.
                    productReviewController.Insert(content);
                    // Hides the form and brings the add button back, the reverse of what
                    // AddProductReviewLinkButton_Click does.
                    AddProductReviewPanel.Visible = false;
                    AddProductReviewLinkButton.Visible = true;

                    // Rebinds the review list so that it is refreshed after the insert.
                    BindProductReviewListView();

                    if (Configuration.CommunicationProductReviewsAlertEmailActive)
                    {
                        // Mail failures are caught and passed to ProcessModuleLoadException, so
                        // the saved review stands and the success message below is still shown.
                        try
                        {
                            string storeName = ContentLocale.GetValue(Configuration.GeneralStoreName);
                            // The subject is the store name, a localized label, the product name
                            // and the product ID in parentheses.
                            string subject = storeName + Localization.GetString(LocalizedStrings.EmailSubject_ProductReviewNotificationAddition, FilePaths.LocalSharedResourceFile) + ContentLocale.GetValue(product.Name) + LocalizedStrings.OpeningParenthesis + product.ProductID.ToString() + LocalizedStrings.ClosingParenthesis;
                            
                            string body = Localization.GetString(LocalizedStrings.EmailBody_ProductReviewNotificationHeader, FilePaths.LocalSharedResourceFile) + storeName + Localization.GetString(LocalizedStrings.EmailBody_ProductReviewNotificationAddition, FilePaths.LocalSharedResourceFile);
                            // The creation time is converted from UTC to the portal's time zone
                            // and formatted with "g", the current culture's short date and short
                            // time.
                            body += TimeZoneInfo.ConvertTimeFromUtc(content.CreateDate, this.PortalSettings.TimeZone).ToString("g") + Localization.GetString(LocalizedStrings.EmailField_ProductReviewApproved, FilePaths.LocalSharedResourceFile) + content.Approved.ToString() + Localization.GetString(LocalizedStrings.EmailField_ProductName, FilePaths.LocalSharedResourceFile) + ContentLocale.GetValue(product.Name) + Localization.GetString(LocalizedStrings.EmailField_ProductID, FilePaths.LocalSharedResourceFile) + product.ProductID.ToString() + Localization.GetString(LocalizedStrings.EmailField_ProductReviewRating, FilePaths.LocalSharedResourceFile) + content.OverallRating.ToString() + Localization.GetString(LocalizedStrings.EmailField_ProductReviewTitle, FilePaths.LocalSharedResourceFile) + ContentLocale.GetValue(content.Title) + Localization.GetString(LocalizedStrings.EmailField_ProductReviewComment, FilePaths.LocalSharedResourceFile) + ContentLocale.GetValue(content.Comment) + Localization.GetString(LocalizedStrings.EmailField_ProductReviewLink, FilePaths.LocalSharedResourceFile);

                            // going into admin section
                            // ?PageTarget=ProductReview&ProductID=###&ProductReviewID=###
                            Uri adminUri = new Uri(Request.Url, Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.Administration, true), null, new string[] { Global.QueryStringKeys.PageTarget + FilePaths.EqualSymbol + Global.PageTargetNames.ProductReview, Global.QueryStringKeys.ProductID + FilePaths.EqualSymbol + product.ProductID.ToString(), Global.QueryStringKeys.ProductReviewID + FilePaths.EqualSymbol + content.ProductReviewID.ToString() }));
                            body += adminUri.ToString();
                            string emailRecipients = Configuration.GeneralEmailRecipient;
                            // When the product has a seller, the seller's address is appended to
                            // the recipient list with a semicolon.
                            if (product.SellerID != null)
                            {
                                emailRecipients += FilePaths.Semicolon + product.Seller.Email; // add the Seller email to the message
                            }
                            // The unused mail parameters are passed as empty strings.
                            DotNetNuke.Services.Mail.Mail.SendMail(Configuration.GeneralEmailSender, emailRecipients, "", subject, body, "", "", "", "", "", "");
                        }
                        catch (Exception ex)
                        {
                            DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
                        }
                    }

                    // The success message is added whether or not the alert email was sent.
                    AddProductReviewMessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, Localization.GetString(LocalizedStrings.Message_ProductReviewAdded, FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.GreenSuccess));
                }
            }
        }

        /// <summary>
        /// Clears the review form and hides the anonymous fields; the caller shows those fields
        /// again when the user is not signed in.
        /// </summary>
        private void InitializeAddProductReview()
        {
            AddProductReviewAnonymousUserPanel.Visible = false;
            AddProductReviewNameTextBox.Text = "";
            AddProductReviewEmailTextBox.Text = "";
            // Each newly opened form starts at a rating of 5.
            AddProductReviewOverallRatingDnnRating.Value = (decimal)5; // default value
            AddProductReviewTitleTextBox.Text = "";
            AddProductReviewCommentTextBox.Text = "";
        }

        /// <summary>
        /// Adds the product review.
        /// </summary>
        protected void AddProductReviewLinkButton_Click(object sender, EventArgs e)
        {
            // The form opens for signed-in users, or for anyone when anonymous reviews are
            // enabled; everyone else is redirected to a login page.
            if (Request.IsAuthenticated || Configuration.ProductReviewsAnonymousAccountActive)
            {
                AddProductReviewPanel.Visible = true;
                AddProductReviewLinkButton.Visible = false;
                InitializeAddProductReview();
                if (!Request.IsAuthenticated)
                {
                    // Name and email inputs are shown only to anonymous reviewers, matching the
                    // fields the save handler reads for them.
                    AddProductReviewAnonymousUserPanel.Visible = true;
                }
            }
            else // this else block assumes that new registrations are allowed on the website
            {
                // An empty GeneralNavigationLoginUrl selects the platform's login URL. Otherwise
                // the setting must hold an integer tab ID, because Int32.Parse throws on any other
                // text.
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    // The encoded raw URL is passed along so the user can come back to this page.
                    // The false argument lets the rest of the request continue instead of ending
                    // it.
                    Response.Redirect(Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
                }
                else
                {
                    Response.Redirect(Globals.NavigateURL(Util.GetLocalizedTabID(Int32.Parse(Configuration.GeneralNavigationLoginUrl), this.PortalId), null, new string[] { QueryStringKeys.ReturnUrl + FilePaths.EqualSymbol + HttpUtility.UrlEncode(Request.RawUrl) }), false);
                }
            }
        }

        /// <summary>
        /// PreRender runs after postback event handlers such as paging commands, so rebinding here
        /// shows the page the pager now points to.
        /// </summary>
        protected void ProductReviewDataPager_PreRender(object sender, EventArgs e)
        {
            ChangeDefaultPageValues(((DataPager)sender).Controls);
            if (IsPostBack)
            {
                BindProductReviewListView();
            }
        }

        /// <summary>
        /// Walks the control tree depth first and replaces the pager's default Next/Previous texts
        /// with localized strings from LocalResourceFile. A null collection ends that branch.
        /// </summary>
        private void ChangeDefaultPageValues(ControlCollection controls)
        {
            if (controls == null)
            {
                return;
            }
            foreach (Control control in controls)
            {
                // Only controls whose exact type is LinkButton are relabelled. Any other control,
                // including a subclass of LinkButton, is searched for children instead.
                if (control.GetType() == typeof(LinkButton))
                {
                    LinkButton pageButton = (LinkButton)control;
                    if (pageButton.Text == FilePaths.Next)
                    {
                        pageButton.Text = Localization.GetString(LocalizedStrings.WebForms_Pagination_NextPage, this.LocalResourceFile);
                    }
                    else if (pageButton.Text == FilePaths.Previous)
                    {
                        pageButton.Text = Localization.GetString(LocalizedStrings.WebForms_Pagination_PreviousPage, this.LocalResourceFile);
                    }
                }
                else
                {
                    ChangeDefaultPageValues(control.Controls);
                }
            }
        }

        /// <summary>
        /// Does the same relabel-and-rebind for the related products pager.
        /// </summary>
        protected void RelatedProductDataPager_PreRender(object sender, EventArgs e)
        {
            ChangeRelatedProductPageValues(((DataPager)sender).Controls);
            if (IsPostBack)
            {
                BindRelatedProductListView();
            }
        }

        /// <summary>
        /// Matches ChangeDefaultPageValues and is used for the related products pager.
        /// </summary>
        private void ChangeRelatedProductPageValues(System.Web.UI.ControlCollection controls)
        {
            if (controls == null)
            {
                return;
            }
            foreach (System.Web.UI.Control control in controls)
            {
                if (control.GetType() == typeof(LinkButton))
                {
                    LinkButton pageButton = (LinkButton)control;
                    if (pageButton.Text == FilePaths.Next)
                    {
                        pageButton.Text = Localization.GetString(LocalizedStrings.WebForms_Pagination_NextPage, this.LocalResourceFile);
                    }
                    else if (pageButton.Text == FilePaths.Previous)
                    {
                        pageButton.Text = Localization.GetString(LocalizedStrings.WebForms_Pagination_PreviousPage, this.LocalResourceFile);
                    }
                }
                else
                {
                    ChangeRelatedProductPageValues(control.Controls);
                }
            }
        }

        /// <summary>
        /// For each data item, takes the row with the same index from the HtmlTable that is the
        /// first control of dynamicFormControl. Item i therefore pairs with table row i, so the
        /// table rows and the list view's data have to be in the same order.
        /// </summary>
        protected void DynamicFormListView_ItemCreated(object sender, ListViewItemEventArgs e)
        {
            // ItemPlaceHolder
            // AttributeNamePlaceHolder
            // AttributeValidatorPlaceHolder
            // AttributeControlPlaceHolder

            if (e.Item.ItemType == ListViewItemType.DataItem && this.dynamicFormCode != null && this.dynamicFormCode.Type == CodeType.Control && this.dynamicFormControl != null && this.dynamicFormControl.Controls.Count > 0)
            {
                PlaceHolder AttributeNamePlaceHolder = (PlaceHolder)e.Item.FindControl("AttributeNamePlaceHolder");
                PlaceHolder AttributeValidatorPlaceHolder = (PlaceHolder)e.Item.FindControl("AttributeValidatorPlaceHolder");
                PlaceHolder AttributeControlPlaceHolder = (PlaceHolder)e.Item.FindControl("AttributeControlPlaceHolder");

                List<Control> labelControls = new List<Control>();
                List<Control> validatorControls = new List<Control>();
                List<Control> inputControls = new List<Control>();
                // The first child of dynamicFormControl is cast to HtmlTable, so it must be the
                // generated form table.
                HtmlTable table = (HtmlTable)this.dynamicFormControl.Controls[0];
                // In cell 0, only controls of exact type Label and controls derived from
                // BaseValidator are taken; anything else stays in the table.
                foreach (Control labelInputValidatorControl in table.Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[0].Controls)
                {
                    if (labelInputValidatorControl.GetType() == typeof(Label))
                    {
                        labelControls.Add(labelInputValidatorControl);
                    }
                    else if (labelInputValidatorControl is BaseValidator)
                    {
                        validatorControls.Add(labelInputValidatorControl);
                    }
                }
                // Every control in cell 1 is treated as an input.
                foreach (Control labelInputValidatorControl in table.Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[1].Controls)
                {
                    inputControls.Add(labelInputValidatorControl);
                }
                // Controls are collected first and moved afterwards because adding a control to
                // another collection removes it from its old parent, which would change the
                // collection being enumerated.
                foreach (Control labelControl in labelControls)
                {
                    AttributeNamePlaceHolder.Controls.Add(labelControl);
                }
                foreach (Control validatorControl in validatorControls)
                {
                    AttributeValidatorPlaceHolder.Controls.Add(validatorControl);
                }
                foreach (Control inputControl in inputControls)
                {
                    AttributeControlPlaceHolder.Controls.Add(inputControl);
                }
            }
        }

        #region Booking Events

        /// <summary>
        /// Called before Booking StartDate is changed.
        /// </summary>
        protected void BookingStartDateDnnDateTimePicker_SelectedDateChanged(object sender, Telerik.Web.UI.Calendar.SelectedDateChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called before Booking StopDate is changed.
        /// </summary>
        protected void BookingStopDateDnnDateTimePicker_SelectedDateChanged(object sender, Telerik.Web.UI.Calendar.SelectedDateChangedEventArgs e)
        {
        }

        /// <summary>
        /// The booking range is valid only when a quantity and both dates are given, the variant is
        /// available for that range, and its inventory (if any) is not exceeded.
        /// </summary>
        protected void BookingStartDateCustomValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            if (QuantityDnnNumericTextBox.Value == null)
            {
                args.IsValid = false;
                return;
            }
            // The numeric value is cast to int, which truncates: 2.9 becomes 2.
            int orderedQuantity = (int)QuantityDnnNumericTextBox.Value.Value;
            // Both picked dates are treated as portal-time-zone times and converted to UTC before
            // any comparison.
            DateTime? startDateUtc = BookingStartDateDnnDateTimePicker.SelectedDate == null ? (DateTime?)null : TimeZoneInfo.ConvertTimeToUtc(BookingStartDateDnnDateTimePicker.SelectedDate.Value, this.PortalSettings.TimeZone);
            DateTime? stopDateUtc = BookingStopDateDnnDateTimePicker.SelectedDate == null ? (DateTime?)null : TimeZoneInfo.ConvertTimeToUtc(BookingStopDateDnnDateTimePicker.SelectedDate.Value, this.PortalSettings.TimeZone);
            if (!startDateUtc.HasValue || !stopDateUtc.HasValue)
            {
                args.IsValid = false;
            }
            else if (!productVariantController.IsAvailableForBooking(this.variant, orderedQuantity, DateTime.UtcNow, startDateUtc.Value, stopDateUtc.Value))
            {
                args.IsValid = false;
            }
            else if (variant.Inventory != null && (new SalesOrderDetailController().GetMaxBookedQuantity(variant.ProductVariantID, startDateUtc.Value, stopDateUtc.Value, null) + orderedQuantity) > variant.Inventory.Value)
            {
                args.IsValid = false;
            }
            else
            {
                args.IsValid = true;
            }
        }
        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Both gallery lists start empty for each instance of the control.
        /// </summary>
        protected List<Gallery> displayGalleries = new List<Gallery>();
        protected List<Gallery> detailedGalleries = new List<Gallery>();
        protected ProductController productController = new ProductController();
        /// <summary>
        /// Used by the booking validator's availability check.
        /// </summary>
        protected ProductVariantController productVariantController = new ProductVariantController();
        protected ProductComponentController productComponentController = new ProductComponentController();
        protected ProductPartController productPartController = new ProductPartController();
        protected SalesPromotionController salesPromotionController = new SalesPromotionController();
        #endregion
    }
}

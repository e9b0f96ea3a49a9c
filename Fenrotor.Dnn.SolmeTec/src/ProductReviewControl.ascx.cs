/*
 * Lists the reviews of one product and edits a single review, inside a portal module whose mode
 * comes from the query string. Page_Load checks that the product belongs to the current portal and
 * seller. It then either opens the details form, filled by SetView or reset by Clear, or binds the
 * review grid and builds add, import and export links. The edit, add and import/export links carry
 * a ReturnUrl, and the edit link's ReturnUrl also holds the grid's page and sort.
 * SaveLinkButton_Click copies the form into a review through Set and inserts or updates it,
 * choosing by whether ProductReviewIDLabel is empty. It then redirects to the ReturnUrl, or back
 * to the form with a success cookie that the next Page_Load shows once and expires.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Fenrotor.Dnn.SolmeTec
{
    using Business.Fenrotor.SolmeTec;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Services.Exceptions;
    using DotNetNuke.UI.Skins;
    using Fenrotor.Data.Dnn;
    using Web.UI.WebUserControls;
    using DotNetNuke.UI.Skins.Controls;
    using DotNetNuke.Entities.Modules;

    public partial class ProductReviewControl : StorefrontPortalModuleBase
    {
        #region Private Members

        /// <summary>
        /// Used here only to load the product for the portal and seller check in Page_Load.
        /// </summary>
        private ProductController productController;
        private ProductReviewController productReviewController;

        #endregion

        #region Constructors

        /// <summary>
        /// Both controllers are created per control instance, so each request gets its own pair.
        /// </summary>
        public ProductReviewControl()
        {
            productController = new ProductController();
            productReviewController = new ProductReviewController();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Null when the key is missing or empty; a non-numeric value such as "abc" makes int.Parse
        /// throw FormatException.
        /// </summary>
        public int? ProductID
        {
            get
            {
                if (String.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductID])) return null;
                return int.Parse(Request.QueryString[Global.QueryStringKeys.ProductID]);
            }
        }

        /// <summary>
        /// Read like ProductID; zero opens an empty form for a new review, and any other value
        /// selects an existing one to edit.
        /// </summary>
        public int? ProductReviewID
        {
            get
            {
                if (String.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductReviewID])) return null;
                return int.Parse(Request.QueryString[Global.QueryStringKeys.ProductReviewID]);
            }
        }

        #endregion

        #region Page Methods

        /// <summary>
        /// The details view is chosen when ProductReviewID is present in the query string, and the
        /// list view when it is absent.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Fix for dynamically loading local resource file
            LocalResourceFile = (ID == null) ? LocalResourceFile + Path.GetFileName(AppRelativeVirtualPath) : LocalResourceFile.Replace(this.ID, Path.GetFileName(AppRelativeVirtualPath));

            // Form and grid state come from view state on postbacks, so views, sorting and links
            // are only set up on the first request.
            if (!IsPostBack)
            {
                // The cookie is written by SaveLinkButton_Click just before it redirects back
                // here; it is shown once and then expired by setting a past date.
                if (Request.Cookies[Global.CookieKeys.MessageSuccess] != null)
                {
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Request.Cookies[Global.CookieKeys.MessageSuccess].Value, ModuleMessage.ModuleMessageType.GreenSuccess));
                    Response.SetCookie(new HttpCookie(Global.CookieKeys.MessageSuccess) { Expires = DateTime.UtcNow.AddDays(-1) });
                }

                // With no product, or product ID 0, no view is activated and nothing is loaded.
                if (ProductID != null && ProductID != 0)
                {
                    var product = productController.GetProduct((int)ProductID);
                    // Rejects a product from another portal, or from another seller when SellerID
                    // is set; the exception is not caught in this method.
                    if (product.PortalID != PortalId || (SellerID != null && (product.SellerID != SellerID))) throw new ArgumentException(Constants.Messages.NoAccessPermission);
                    
                    // check for update
                    if (ProductReviewID != null)
                    {
                        ContentMultiView.SetActiveView(DetailsView);
                        // The add link sends Constants.Defaults.DefaultInt as ProductReviewID, and
                        // a value of zero here gives an empty form.
                        if (ProductReviewID == 0)
                        {
                            Clear();
                        }
                        else
                        {
                            var productReview = productReviewController.GetProductReview((int)ProductReviewID);
                            // The review is loaded here only to prove it belongs to the product in
                            // the URL; SetView loads it again to fill the form.
                            if (productReview.ProductID != ProductID) throw new ArgumentException(Constants.Messages.RelatedIdentifierFieldProductReview);
                            SetView(int.Parse(Request.QueryString[Global.QueryStringKeys.ProductReviewID]));
                        }
                    }
                    else
                    {

                        ContentMultiView.SetActiveView(ListView);
                        // The data source must be attached before Sort, because sorting binds the
                        // grid.
                        ProductReviewGridView.DataSourceID = ProductReviewObjectDataSource.ID;
                        if (!String.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductReviewSortExpression]))
                        {
                            // The direction is the numeric SortDirection value written by the edit
                            // URL in RowDataBound, e.g. 1 for Descending; an expression without a
                            // direction makes int.Parse fail.
                            ProductReviewGridView.Sort(Request.QueryString[Global.QueryStringKeys.ProductReviewSortExpression], (SortDirection)Enum.ToObject(typeof(SortDirection), int.Parse(Request.QueryString[Global.QueryStringKeys.ProductReviewSortDirection])));
                        }
                        else
                        {
                            // Default order: the second column's sort expression, descending.
                            ProductReviewGridView.Sort(ProductReviewGridView.Columns[1].SortExpression, SortDirection.Descending);
                        }

                        if (!String.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductReviewPageViewIndex]))
                        {
                            // Restores the page the user left when opening a review from the grid.
                            ProductReviewGridView.PageIndex = int.Parse(Request.QueryString[Global.QueryStringKeys.ProductReviewPageViewIndex]);
                        }

                        // The current raw URL becomes ReturnUrl so Save and Back can return to
                        // this list.
                        AddHyperLink.NavigateUrl = Global.RouteUrl(new System.Collections.Specialized.NameValueCollection()
                    {
                        { Global.QueryStringKeys.PageTarget, Constants.PageTargets.ProductReview },
                        { Global.QueryStringKeys.ProductID, Request.QueryString[Global.QueryStringKeys.ProductID] },
                        { Global.QueryStringKeys.ProductReviewID, Constants.Defaults.DefaultInt.ToString() },
                        { Global.QueryStringKeys.ReturnUrl, Request.RawUrl }
                    });

                        ImportHyperLink.NavigateUrl = Global.RouteUrl(new System.Collections.Specialized.NameValueCollection()
                    {
                        { Global.QueryStringKeys.PageTarget, Constants.PageTargets.ImportView },
                        { Global.QueryStringKeys.EntityType, Constants.Naming.ProductReview },
                        { Global.QueryStringKeys.ReturnUrl, Request.RawUrl }
                    });

                        // Unlike the export-all link, this one carries the product ID.
                        ExportViewHyperLink.NavigateUrl = Global.RouteUrl(new System.Collections.Specialized.NameValueCollection()
                    {
                        { Global.QueryStringKeys.PageTarget, Constants.PageTargets.ExportView },
                        { Global.QueryStringKeys.EntityType, Constants.Naming.ProductReview },
                        { Global.QueryStringKeys.ProductID, ProductID.Value.ToString() },
                        { Global.QueryStringKeys.ReturnUrl, Request.RawUrl }
                    });

                        ExportAllHyperLink.NavigateUrl = Global.RouteUrl(new System.Collections.Specialized.NameValueCollection()
                    {
                        { Global.QueryStringKeys.PageTarget, Constants.PageTargets.ExportAll },
                        { Global.QueryStringKeys.EntityType, Constants.Naming.ProductReview },
                        { Global.QueryStringKeys.ReturnUrl, Request.RawUrl }
                    });
                    }
                }
            }
        }

        /// <summary>
        /// Runs after postback event handlers on every request, so users without edit rights never
        /// see the add or save links.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            if (!ModuleSecurity.CanEditControl)
            {
                AddHyperLink.Visible = false;
                SaveLinkButton.Visible = false;
                SaveAndBackLinkButton.Visible = false;
            }
        }

        /// <summary>
        /// Fills each data row with the review's edit link, user name, encoded title and comment,
        /// and, for editors only, the delete button.
        /// </summary>
        protected void ProductReviewGridView_RowDataBound(Object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                var dataItem = (ProductReview)e.Row.DataItem;

                var editHyperLink = (HyperLink)e.Row.FindControl(Constants.ControlNames.EditHyperLink);
                // Built from the current query string plus the grid's page index, numeric sort
                // direction and sort expression, so the list is restored by Page_Load on return.
                var editUrl = Global.RouteUrl(
                    new System.Collections.Specialized.NameValueCollection()
                {
                    { Global.QueryStringKeys.PageTarget, Request.QueryString[Global.QueryStringKeys.PageTarget] },
                    { Global.QueryStringKeys.ProductReviewPageViewIndex, ProductReviewGridView.PageIndex.ToString() },
                    { Global.QueryStringKeys.ProductReviewSortDirection, ((int)ProductReviewGridView.SortDirection).ToString() },
                    { Global.QueryStringKeys.ProductReviewSortExpression, ProductReviewGridView.SortExpression }
                }, Request.QueryString);

                // The edit link passes the list-state URL above as its ReturnUrl.
                editHyperLink.NavigateUrl = Global.RouteUrl(new System.Collections.Specialized.NameValueCollection()
                {
                    { Global.QueryStringKeys.PageTarget, Constants.PageTargets.ProductReview },
                    { Global.QueryStringKeys.ProductID, dataItem.ProductID.ToString() },
                    { Global.QueryStringKeys.ProductReviewID, dataItem.ProductReviewID.ToString() },
                    { Global.QueryStringKeys.ReturnUrl, editUrl }
                });

                // Cell 3 holds the reviewer's display name, looked up once per row; anonymous
                // reviews leave it blank.
                if (dataItem.UserID != null)
                    e.Row.Cells[3].Text = HttpUtility.HtmlEncode(new UserController().GetUser(base.PortalId, (int)dataItem.UserID).DisplayName);
                else
                    e.Row.Cells[3].Text = String.Empty;

                ((Label)e.Row.FindControl(Constants.ControlNames.TitleLabel)).Text = HttpUtility.HtmlEncode(ContentLocale.GetValue(dataItem.Title));
                ((Label)e.Row.FindControl(Constants.ControlNames.CommentLabel)).Text = HttpUtility.HtmlEncode(ContentLocale.GetValue(dataItem.Comment));

                // Editors alone keep the per-row delete button.
                if (!ModuleSecurity.CanEditControl)
                {
                    e.Row.FindControl(Constants.ControlNames.DeleteLinkButton).Visible = false;
                }
            }
        }

        /// <summary>
        /// Cancelling stops the grid deleting through its data source; the review is deleted
        /// through the controller instead, so its cache entry can be removed too.
        /// </summary>
        protected void ProductReviewGridView_RowDeleting(Object sender, GridViewDeleteEventArgs e)
        {
            e.Cancel = true;

            // The row's data key holds the review ID, which is used to reload the entity before
            // deleting it.
            var dataItem = productReviewController.GetProductReview((int)ProductReviewGridView.DataKeys[e.RowIndex].Value);
            productReviewController.Delete(dataItem);
            productReviewController.DeleteCachedProductReview(base.PortalId, dataItem);

            // Deleting the only row on a page steps back one page, e.g. index 3 becomes 2;
            // Math.Max keeps the first page at 0.
            if (ProductReviewGridView.Rows.Count == 1)
                ProductReviewGridView.PageIndex = System.Math.Max(0, ProductReviewGridView.PageIndex - 1);

            // Rebinding shows the list without the deleted review.
            ProductReviewGridView.DataBind();
        }

        /// <summary>
        /// Defaults for a new review: approved, rating 5, registered-user entry, and the current
        /// request's host address.
        /// </summary>
        private void Clear()
        {
            BreadcrumbControl.Items.Clear();
            ProductReviewIDLabel.Text = String.Empty;
            UserHostAddressLabel.Text = Request.UserHostAddress;
            ApprovedCheckBox.Checked = true;
            OverallRatingDnnRating.Value = 5;
            TitleTextBox.Text = String.Empty;
            CommentTextBox.Text = String.Empty;
            UserTypeRadioButtonList.SelectedValue = Constants.DropDownLists.RegisteredUserView;
            UserMultiView.SetActiveView(RegisteredUserView);
            UsernameTextBox.Text = String.Empty;
            EmailTextBox.Text = String.Empty;
            FirstNameTextBox.Text = String.Empty;
            LastNameTextBox.Text = String.Empty;
        }

        /// <summary>
        /// Starts from Clear so fields the chosen user type does not set stay empty.
        /// </summary>
        private void SetView(int productReviewID)
        {
            Clear();
            
            // get review
            var productReview = productReviewController.GetProductReview(productReviewID);
            BreadcrumbControl.Items.Add(new ListItem(ContentLocale.GetValue(productReview.Title), String.Empty));
            ProductReviewIDLabel.Text = productReview.ProductReviewID.ToString();
            UserHostAddressLabel.Text = productReview.UserHostAddress;
            ApprovedCheckBox.Checked = productReview.Approved;
            OverallRatingDnnRating.Value = productReview.OverallRating;
            TitleTextBox.Text = ContentLocale.GetValue(productReview.Title);
            CommentTextBox.Text = ContentLocale.GetValue(productReview.Comment);

            if (productReview.UserID != null)
            {
                // For a registered reviewer only the username is shown; email and names stay
                // cleared.
                var user = UserController.GetUserById(PortalId, (int)productReview.UserID);
                UsernameTextBox.Text = user.Username;
                UserTypeRadioButtonList.SelectedValue = Constants.DropDownLists.RegisteredUserView;
                UserMultiView.SetActiveView(RegisteredUserView);
            }
            else
            {
                UsernameTextBox.Text = String.Empty;
                EmailTextBox.Text = productReview.Email;
                FirstNameTextBox.Text = productReview.FirstName;
                LastNameTextBox.Text = productReview.LastName;
                UserTypeRadioButtonList.SelectedValue = Constants.DropDownLists.AnonymousUserView;
                UserMultiView.SetActiveView(AnonymousUserView);
            }
        }

        /// <summary>
        /// Set decides between a registered and an anonymous reviewer only by whether
        /// UsernameTextBox has text, and clears the fields of the other kind. An unknown username
        /// throws ArgumentException, which SaveLinkButton_Click shows as an error. ProductID must
        /// be present, or the cast to int throws.
        /// </summary>
        private void Set(ProductReview productReview)
        {
            productReview.Approved = ApprovedCheckBox.Checked;
            if (!String.IsNullOrEmpty(UsernameTextBox.Text))
            {
                UserInfo user = UserController.GetUserByName(PortalId, UsernameTextBox.Text);
                if (user == null) throw new ArgumentException(Constants.Messages.NullRelatedUsername);
                productReview.UserID = user.UserID;
                productReview.Email = String.Empty;
                productReview.FirstName = String.Empty;
                productReview.LastName = String.Empty;
            }
            else
            {
                productReview.UserID = null;
                productReview.Email = EmailTextBox.Text;
                productReview.FirstName = FirstNameTextBox.Text;
                productReview.LastName = LastNameTextBox.Text;
            }
            // For a new review this is the creating request's address, set by Clear; on edit it is
            // the stored address.
            productReview.UserHostAddress = UserHostAddressLabel.Text;
            productReview.ProductID = (int)ProductID;
            productReview.OverallRating = System.Convert.ToInt32(OverallRatingDnnRating.Value);
            // The stored localized value is passed along with the new text.
            productReview.Title = ContentLocale.SetValue(productReview.Title, TitleTextBox.Text);
            productReview.Comment = ContentLocale.SetValue(productReview.Comment, CommentTextBox.Text);
            productReview.UpdateDate = DateTime.UtcNow;
        }

        /// <summary>
        /// Both save buttons share this handler; CommandArgument tells Save and Back apart from
        /// plain Save.
        /// </summary>
        protected void SaveLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (Page.IsValid)
                {
                    // An empty label means a new review; after Insert the label takes the new ID,
                    // so the redirect below reopens that record.
                    if (ProductReviewIDLabel.Text == String.Empty)
                    {
                        var item = new ProductReview();
                        item.CreateDate = DateTime.UtcNow;
                        Set(item);
                        productReviewController.Insert(item);
                        ProductReviewIDLabel.Text = item.ProductReviewID.ToString();
                    }
                    else
                    {
                        var item = productReviewController.GetProductReview(int.Parse(ProductReviewIDLabel.Text));
                        Set(item);
                        productReviewController.Update(item);
                    }

                    // Goes to ReturnUrl only for Save and Back when IsLocalUrl accepts it;
                    // otherwise it reloads this form with a success cookie.
                    if (((LinkButton)sender).CommandArgument == Constants.Global.SaveAndBack && !String.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ReturnUrl]) && IsLocalUrl(Request.QueryString[Global.QueryStringKeys.ReturnUrl]))
                    {
                        // Passing false does not end the response, so no ThreadAbortException is
                        // raised inside this try block.
                        Response.Redirect(Request.QueryString[Global.QueryStringKeys.ReturnUrl], false);
                    }
                    else
                    {
                        Response.SetCookie(new HttpCookie(Global.CookieKeys.MessageSuccess, Constants.Messages.RecordSaved));
                        Response.Redirect(Global.RouteUrl(new System.Collections.Specialized.NameValueCollection() { { Global.QueryStringKeys.ProductReviewID, ProductReviewIDLabel.Text } }, Request.QueryString), false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged through DNN and shown as a red message while the form stays
                // open with the user's input.
                Exceptions.ProcessModuleLoadException(ex.Message, this, ex, false);
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
            }
        }

        private bool IsLocalUrl(string url)
        {
            if (String.IsNullOrWhiteSpace(url)) return false;
            url = url.Trim();
            if (url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\")) return false;
            Uri absoluteUri;
            if (Uri.TryCreate(url, UriKind.Absolute, out absoluteUri))
            {
                return (absoluteUri.Scheme == Uri.UriSchemeHttp || absoluteUri.Scheme == Uri.UriSchemeHttps)
                    && String.Equals(absoluteUri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
            }
            // Either the strict well-formed check or a looser relative parse is enough to accept
            // the URL.
            return Uri.IsWellFormedUriString(url, UriKind.Relative) || Uri.TryCreate(url, UriKind.Relative, out absoluteUri);
        }

        /// <summary>
        /// Set picks the reviewer kind by whether a username is present, so switching to anonymous
        /// must clear it; switching back clears the anonymous fields.
        /// </summary>
        protected void UserTypeRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (UserTypeRadioButtonList.SelectedValue == Constants.DropDownLists.RegisteredUserView)
            {
                UserMultiView.SetActiveView(RegisteredUserView);
                EmailTextBox.Text = String.Empty;
                FirstNameTextBox.Text = String.Empty;
                LastNameTextBox.Text = String.Empty;
            }
            else
            {
                UserMultiView.SetActiveView(AnonymousUserView);
                UsernameTextBox.Text = String.Empty;
            }
        }

        #endregion
    }
}

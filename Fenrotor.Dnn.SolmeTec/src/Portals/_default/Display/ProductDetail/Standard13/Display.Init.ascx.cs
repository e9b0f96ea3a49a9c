/*
 * Runs on page init to pick which product and variant to show and to prepare the breadcrumb trail,
 * galleries and dynamic form for the rest of the page. The product ID comes from a hidden field or
 * the query string, and the product and its variants are kept only if they are published and
 * purchasable for the current user, host address and portal. The breadcrumb trail loses its last
 * entry and then gains a manufacturer, distributor or category chain, followed by a product crumb.
 * The chain source is chosen from the query string, falling back to the product's primary
 * category. Galleries and the dynamic form code come from the chosen variant and fall back to the
 * product. An unusable ID or entity adds a not-available warning and hides ProductDetailPanel.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard13
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using Fenrotor.Data.Dnn;
    using DotNetNuke.Common;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Entities.Tabs;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.UI.Skins;
    using DotNetNuke.UI.Skins.Controls;
    using DotNetNuke.UI.Utilities;

    public partial class Display : StorefrontPortalModuleBase
    {
        #region Event Handlers

        /// <summary>
        /// Every failure path adds the same not-available warning and hides ProductDetailPanel, so
        /// later fields such as variant, galleries and dynamicFormControl stay unset on those
        /// requests.
        /// </summary>
        private void Page_Init(object sender, System.EventArgs e)
        {
            ClientAPI.RegisterControlMethods(this);

            var moduleController = new ModuleController();

            // The tab IDs are kept in fields rather than locals. productListTabID is the link
            // target of every manufacturer, distributor and category breadcrumb built below.
            this.productComparisonTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductComparison, false);
            this.productDetailTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
            this.productListTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductList, true);
            this.manageWishListTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ManageWishList, false);

            int? productID = null;

            // The hidden field is read first and the ProductID query value afterwards, so when
            // both are present the query string wins.
            if (!string.IsNullOrEmpty(this.OverrideProductIDHiddenField.Value))
            {
                productID = Int32.Parse(this.OverrideProductIDHiddenField.Value);
            }

            // ParseOptimizedQueryValue is applied both for the empty check and for the parse, so
            // the same reduced value decides both steps.
            if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.ProductID])))
            {
                productID = Int32.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.ProductID]));
            }

            if (productID.HasValue)
            {
                var productController = new ProductController();
                this.product = productController.GetActivePublishedProduct(productID.Value);

                // A product that is missing or not purchasable in this context ends processing
                // here, before any breadcrumb is touched.
                if (this.product == null || !productController.IsAvailableForPurchase(this.product, null, this.UserInfo, this.Request.UserHostAddress, this.PortalId))
                {
                    this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));

                    this.ProductDetailPanel.Visible = false;
                    return;
                }

                var galleryController = new GalleryController();

                var productVariantController = new ProductVariantController();
                this.variants = productVariantController.GetActivePublishedProductVariants(this.product.ProductID);
                // The loop runs backwards so that RemoveAt(i) never shifts an entry that has not
                // been checked yet. With three variants checked as indexes 2, 1, 0, removing index
                // 1 moves the old index 2 down to 1, which was already checked.
                for (int i = this.variants.Count - 1; i >= 0; i--)
                {
                    if (!productVariantController.IsAvailableForPurchase(this.variants[i], null, this.UserInfo, this.Request.UserHostAddress, this.PortalId))
                    {
                        this.variants.RemoveAt(i);
                    }
                }

                // The first remaining variant is the default. A ProductVariantID query value
                // replaces it only if that ID is among the purchasable variants, so an unknown or
                // filtered-out ID falls back to the first variant without any message.
                if (this.variants.Count > 0)
                {
                    this.variant = this.variants[0];

                    int? productVariantID = !string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.ProductVariantID])) ? Int32.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.ProductVariantID])) : (int?)null;

                    if (productVariantID.HasValue && this.variants.Exists(pv => pv.ProductVariantID == productVariantID))
                    {
                        this.variant = this.variants.Find(pv => pv.ProductVariantID == productVariantID);
                    }
                }
                else
                {
                    // Reached when every variant was filtered out as not purchasable, or none was
                    // published.
                    this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));

                    this.ProductDetailPanel.Visible = false;
                    return;
                }

                // These stay null unless the matching branch below fills them. Only parentCategory
                // is read afterwards, to add a CategoryID to the product crumb's link.
                global::Fenrotor.Business.Fenrotor.SolmeTec.Category parentCategory = null;
                global::Fenrotor.Business.Fenrotor.SolmeTec.Manufacturer manufacturer = null;
                global::Fenrotor.Business.Fenrotor.SolmeTec.Distributor distributor = null;

                // Subtract off the original bredcrumb containing the current page title
                this.PortalSettings.ActiveTab.BreadCrumbs.RemoveAt(this.PortalSettings.ActiveTab.BreadCrumbs.Count - 1);

                // Exactly one breadcrumb source is used, tried in this order: ManufacturerID, then
                // DistributorID, then CategoryID. Only when none of them is present is the
                // product's primary category used.
                if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.ManufacturerID])))
                {
                    var manufacturerController = new ManufacturerController();
                    manufacturer = manufacturerController.GetManufacturer(Int32.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.ManufacturerID])));

                    if (manufacturer == null)
                    {
                        this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
                        this.ProductDetailPanel.Visible = false;
                        return;
                    }

                    // The manufacturer crumb takes the localized name as TabName and the page
                    // title as Title. It links to the product list tab with a ManufacturerID
                    // parameter.
                    var objTab = new TabInfo();
                    objTab.TabID = 1000000;
                    objTab.TabName = ContentLocale.GetValue(manufacturer.Name);
                    objTab.Title = ContentLocale.GetValue(manufacturer.PageTitle);

                    // The parameter is built as key, Separator, then the URL-encoded result of
                    // OptimizeQueryValue. That call gets the ID plus the UrlName, or the Name when
                    // the localized UrlName is empty.
                    string[] strParams = {
                                        Global.QueryStringKeys.ManufacturerID + Global.QueryStringKeys.Separator + this.Server.UrlEncode(Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(manufacturer.UrlName)) ? ContentLocale.GetValue(manufacturer.Name) : ContentLocale.GetValue(manufacturer.UrlName)))
                                    };
                    objTab.Url = Globals.NavigateURL(this.productListTabID, null, strParams);
                    this.PortalSettings.ActiveTab.BreadCrumbs.Add(objTab);
                }
                else if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.DistributorID])))
                {
                    var distributorController = new DistributorController();
                    distributor = distributorController.GetDistributor(Int32.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.DistributorID])));

                    if (distributor == null)
                    {
                        this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
                        this.ProductDetailPanel.Visible = false;
                        return;
                    }

                    // This builds the same crumb shape as the manufacturer branch, using the
                    // distributor's fields and the DistributorID key.
                    var objTab = new TabInfo();
                    objTab.TabID = 1000000;
                    objTab.TabName = ContentLocale.GetValue(distributor.Name);
                    objTab.Title = ContentLocale.GetValue(distributor.PageTitle);

                    string[] strParams = {
                                        Global.QueryStringKeys.DistributorID + Global.QueryStringKeys.Separator + this.Server.UrlEncode(Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(distributor.UrlName)) ? ContentLocale.GetValue(distributor.Name) : ContentLocale.GetValue(distributor.UrlName)))
                                    };
                    objTab.Url = Globals.NavigateURL(this.productListTabID, null, strParams);
                    this.PortalSettings.ActiveTab.BreadCrumbs.Add(objTab);
                }
                else if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.CategoryID])))
                {
                    var categoryController = new CategoryController();
                    parentCategory = categoryController.GetCategory(Int32.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.CategoryID])));

                    if (parentCategory == null)
                    {
                        this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
                        this.ProductDetailPanel.Visible = false;
                        return;
                    }

                    // The category itself is inserted at index 0 of its ancestor list, and the
                    // loop walks from the last index down. As a result the category is always the
                    // final crumb of the chain. For a category C whose ancestors come back as [P,
                    // G], the list is [C, P, G] and the crumbs are added as G, P, C.
                    List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> objCategoryParentArray = categoryController.GetAncestorCategories(parentCategory.CategoryID);
                    objCategoryParentArray.Insert(0, parentCategory);

                    for (int i = objCategoryParentArray.Count - 1; i >= 0; i--)
                    {
                        global::Fenrotor.Business.Fenrotor.SolmeTec.Category objCategory = objCategoryParentArray[i] as global::Fenrotor.Business.Fenrotor.SolmeTec.Category;
                        var objTab = new TabInfo();
                        // Offsetting by the list index gives each crumb in the chain its own
                        // TabID. In the example above, G gets 1000002 and C gets 1000000.
                        objTab.TabID = 1000000 + i;
                        objTab.TabName = ContentLocale.GetValue(objCategory.Name);
                        objTab.Title = ContentLocale.GetValue(objCategory.PageTitle);

                        string[] strParams = {
                                            Global.QueryStringKeys.CategoryID + Global.QueryStringKeys.Separator + this.Server.UrlEncode(Util.OptimizeQueryValue(objCategory.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(objCategory.UrlName)) ? ContentLocale.GetValue(objCategory.Name) : ContentLocale.GetValue(objCategory.UrlName)))
                                        };
                        objTab.Url = Globals.NavigateURL(this.productListTabID, null, strParams);
                        this.PortalSettings.ActiveTab.BreadCrumbs.Add(objTab);
                    }
                }
                else
                {
                    // With no source ID in the query string, the product's cached categories are
                    // read and the first one flagged Primary drives the same ancestor chain. If
                    // none is Primary, no category crumbs are added and parentCategory stays null.
                    List<ProductCategory> productCategories = new ProductCategoryController().GetCachedProductCategoriesByProduct(this.PortalId, productID.Value);

                    ProductCategory primaryProductCategory = productCategories.Where(pc => pc.Primary).FirstOrDefault();

                    if (primaryProductCategory != null)
                    {
                        CategoryController objCategoryController = new CategoryController();
                        parentCategory = objCategoryController.GetCategory(primaryProductCategory.CategoryID);

                        List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> objCategoryParentArray = objCategoryController.GetAncestorCategories(parentCategory.CategoryID);
                        objCategoryParentArray.Insert(0, parentCategory);

                        for (int i = objCategoryParentArray.Count - 1; i >= 0; i--)
                        {
                            global::Fenrotor.Business.Fenrotor.SolmeTec.Category objCategory = objCategoryParentArray[i] as global::Fenrotor.Business.Fenrotor.SolmeTec.Category;
                            var objTab = new TabInfo();
                            objTab.TabID = 1000000 + i;
                            objTab.TabName = ContentLocale.GetValue(objCategory.Name);
                            objTab.Title = ContentLocale.GetValue(objCategory.PageTitle);

                            string[] strParams = {
                                                Global.QueryStringKeys.CategoryID + Global.QueryStringKeys.Separator + this.Server.UrlEncode(Util.OptimizeQueryValue(objCategory.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(objCategory.UrlName)) ? ContentLocale.GetValue(objCategory.Name) : ContentLocale.GetValue(objCategory.UrlName)))
                                            };
                            objTab.Url = Globals.NavigateURL(this.productListTabID, null, strParams);
                            this.PortalSettings.ActiveTab.BreadCrumbs.Add(objTab);
                        }
                    }
                }

                var pageTab = new TabInfo();
                // The crumb text is the first non-empty value among the variant page title, the
                // product page title and the product name.
                string productPageTitle = string.IsNullOrEmpty(ContentLocale.GetValue(this.variant.PageTitle)) ? ContentLocale.GetValue(this.product.PageTitle) : ContentLocale.GetValue(this.variant.PageTitle);

                if (!string.IsNullOrEmpty(productPageTitle))
                {
                    pageTab.TabName = productPageTitle;
                }
                else
                {
                    pageTab.TabName = ContentLocale.GetValue(this.product.Name);
                }

                pageTab.TabID = 9999999;

                List<string> paramList = new List<string>();
                // The product link always carries ProductID. It adds CategoryID only when
                // parentCategory was resolved, so on the manufacturer and distributor routes it
                // has ProductID alone.
                paramList.Add(Global.QueryStringKeys.ProductID + Global.QueryStringKeys.Separator + this.Server.UrlEncode(Util.OptimizeQueryValue(this.product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.product.UrlName)) ? ContentLocale.GetValue(this.product.Name) : ContentLocale.GetValue(this.product.UrlName))));
                if (parentCategory != null)
                {
                    paramList.Add(Global.QueryStringKeys.CategoryID + Global.QueryStringKeys.Separator + this.Server.UrlEncode(Util.OptimizeQueryValue(parentCategory.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(parentCategory.UrlName)) ? ContentLocale.GetValue(parentCategory.Name) : ContentLocale.GetValue(parentCategory.UrlName))));
                }

                // The empty control key in NavigateURL points the link back at the current page
                // with only these parameters.
                pageTab.Url = Globals.NavigateURL(string.Empty, paramList.ToArray());
                this.PortalSettings.ActiveTab.BreadCrumbs.Add(pageTab);

                // Both gallery formats are read for the selected variant. Only when the variant
                // has neither kind are both lists reloaded from the product, so a variant with
                // Display galleries but no Detailed ones keeps an empty Detailed list.
                this.displayGalleries = galleryController.GetGalleriesByProductVariant(this.variant.ProductVariantID, GalleryFormatType.Display).ToList();
                this.detailedGalleries = galleryController.GetGalleriesByProductVariant(this.variant.ProductVariantID, GalleryFormatType.Detailed).ToList();

                if (this.displayGalleries.Count == 0 && this.detailedGalleries.Count == 0)
                {
                    this.displayGalleries = galleryController.GetGalleriesByProduct(this.product.ProductID, GalleryFormatType.Display).ToList();
                    this.detailedGalleries = galleryController.GetGalleriesByProduct(this.product.ProductID, GalleryFormatType.Detailed).ToList();
                }

                // A variant code of type Inherit_From_Parent is replaced by the product's code.
                // Any other type keeps the variant's own code.
                this.dynamicFormCode = new Code(this.variant.DynamicFormCode);

                if (this.dynamicFormCode.Type == CodeType.Inherit_From_Parent)
                {
                    this.dynamicFormCode = new Code(this.product.DynamicFormCode);
                }

                // The form is rendered with the validation group of AddToCartLinkButton, so its
                // validators take part in the same group as that button.
                this.dynamicFormControl = this.dynamicFormCode.RenderWebControl(this.Page, this.AddToCartLinkButton.ValidationGroup);

                if (this.dynamicFormControl != null)
                {
                    // Html forms are added to the placeholder as a whole. DataGrid forms are used
                    // only when their first child is an HtmlTable. Other types, and DataGrid
                    // output without that shape, add nothing to the page.
                    if (this.dynamicFormCode.Type == CodeType.Html)
                    {
                        this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl);
                    }
                    else if (this.dynamicFormCode.Type == CodeType.DataGrid && this.dynamicFormControl.Controls.Count > 0 && this.dynamicFormControl.Controls[0].GetType() == typeof(HtmlTable))
                    {
                        var dataTable = new DataTable();
                        var htmlTable = (HtmlTable)this.dynamicFormControl.Controls[0];

                        // One blank DataTable row is created per table row, so the list view binds
                        // one item per row. For example, a three-row table yields three empty rows
                        // and three bound items.
                        for (int i = 0; i < htmlTable.Rows.Count; i++)
                        {
                            dataTable.Rows.Add(dataTable.NewRow());
                        }

                        // The DataTable has no columns. It only sets how many items
                        // DynamicFormListView creates.
                        this.DynamicFormListView.DataSource = dataTable;
                        this.DynamicFormListView.DataBind();

                        // A LiteralControl in the second position of the rendered output is added
                        // to the placeholder on its own, separate from the table.
                        if (this.dynamicFormControl.Controls.Count > 1 && this.dynamicFormControl.Controls[1].GetType() == typeof(LiteralControl))
                        {
                            this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl.Controls[1]);
                        }
                    }
                }

                // Points the local resource file at this .ascx file's name. The name is appended
                // to the path when the control has no ID; otherwise it replaces the ID inside the
                // existing path.
                this.LocalResourceFile = this.ID == null ? this.LocalResourceFile + System.IO.Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, System.IO.Path.GetFileName(this.AppRelativeVirtualPath));
            }
            else
            {
                // Reached when neither the hidden field nor the query string supplied a product
                // ID.
                this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
                this.ProductDetailPanel.Visible = false;
            }
        }

        #endregion
    }
}

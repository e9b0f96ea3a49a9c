/*
 * Renders the head metadata and the paging and sorting behaviour for a product list display
 * control. Page_PreRender builds the browser title from the portal name and the active tab's
 * breadcrumb trail. For each of the manufacturer, distributor and category fields that is set, it
 * then adds meta keywords and a meta description to the page head and writes the name into a
 * breadcrumb label in the surrounding container. The pager handlers keep a header pager and a
 * footer pager on the same page and rewrite their Previous/Next links. The drop-down handlers
 * redirect to the current tab with one view setting changed.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductList.Standard10
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using DotNetNuke.Common;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.UI.Utilities;
    using DotNetNuke.UI.UserControls;
    using DntnCommon = DotNetNuke.Common;
    using DntnUI = DotNetNuke.UI;
    using Localization = DotNetNuke.Services.Localization.Localization;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
    using Fenrotor.Data.Dnn;
    using Fenrotor.Data.Linq;
    using Fenrotor.Globalization;
    using Fenrotor.Text;
    using Fenrotor.Web.UI.WebControls;

    public partial class Display : StorefrontPortalModuleBase
    {
        private void Page_PreRender(object sender, EventArgs e)
        {
            // The title starts as the portal name, and each breadcrumb tab then wraps it through
            // the localized format. With a format of "{0} > {1}", portal "Shop" and breadcrumbs
            // Home and Products, the title becomes "Shop > Home > Products".
            Page.Header.Title = this.PortalSettings.PortalName;
            string formatString = Localization.GetString(LocalizedStrings.Format_PageTitle, FilePaths.LocalSharedResourceFile);

            foreach (DotNetNuke.Entities.Tabs.TabInfo tabBreadCrumb in this.PortalSettings.ActiveTab.BreadCrumbs)
            {
                // A tab's own Title is used when it is set; otherwise the tab name is used.
                Page.Header.Title = String.Format(formatString, Page.Header.Title, String.IsNullOrEmpty(tabBreadCrumb.Title) ? tabBreadCrumb.LocalizedTabName : tabBreadCrumb.Title);
            }

            // The manufacturer, distributor and category blocks run in that order against the same
            // two meta tags, so their values pile up. Manufacturer keywords "a,b" followed by
            // category keywords "c" give "a,b,c", added after whatever the tag already held.
            if (manufacturer != null)
            {
                if (!String.IsNullOrEmpty(manufacturer.MetaKeywords.GetValue()))
                {
                    // An existing keywords tag on the page is reused, so its content is extended
                    // rather than replaced; the tag is only created when none is found.
                    HtmlMeta meta = (HtmlMeta)Page.FindControl("Metatags_Meta_Keywords");

                    if (meta == null)
                    {
                        meta = new HtmlMeta()
                        {
                            ID = "Metatags_Meta_Keywords",
                            Name = "keywords",
                            Content = ""
                        };
                        Page.Header.Controls.Add(meta);
                    }

                    // A comma goes in only when something is already there, so the first value
                    // added never starts with a separator.
                    if (!String.IsNullOrEmpty(meta.Content))
                    {
                        meta.Content += ",";
                    }

                    meta.Content += manufacturer.MetaKeywords.GetValue();
                    // Visible is set because a reused tag may have been hidden while it was empty.
                    meta.Visible = true;
                }

                // With no meta description, the description text with its HTML stripped is used
                // instead. A tag is touched only if one of the two is non-empty.
                string metaDescription = manufacturer.MetaDescription.GetValue();

                if (String.IsNullOrEmpty(metaDescription))
                {
                    metaDescription = StringConvert.StripHtml(manufacturer.Description.GetValue());
                }

                if (!String.IsNullOrEmpty(metaDescription))
                {
                    HtmlMeta meta = (HtmlMeta)Page.FindControl("Metatags_Meta_Description");

                    if (meta == null)
                    {
                        meta = new HtmlMeta()
                        {
                            ID = "Metatags_Meta_Description",
                            Name = "description",
                            Content = ""
                        };
                        Page.Header.Controls.Add(meta);
                    }

                    if (!String.IsNullOrEmpty(meta.Content))
                    {
                        // Descriptions from several sources are joined with a space, where
                        // keywords use a comma.
                        meta.Content += " ";
                    }

                    meta.Content += metaDescription;
                    meta.Visible = true;
                }

                // The breadcrumb label is looked up in the container of the control two levels up,
                // first under one ID and then under the "_Label" variant. When neither is found,
                // the name is not written anywhere.
                Control manufacturerBreadCrumb = ((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl.FindControlRecursiveByMatchingType<Label>("ManufacturerBreadCrumb") ?? ((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl.FindControlRecursiveByMatchingType<Label>("ManufacturerBreadCrumb_Label");

                if (manufacturerBreadCrumb != null && manufacturerBreadCrumb is Label)
                {
                    ((Label)manufacturerBreadCrumb).Text = manufacturer.Name.GetValue();
                }
            }

            // Same steps as the manufacturer block, with the distributor's keywords, description
            // and breadcrumb label.
            if (distributor != null)
            {
                if (!String.IsNullOrEmpty(distributor.MetaKeywords.GetValue()))
                {
                    HtmlMeta meta = (HtmlMeta)Page.FindControl("Metatags_Meta_Keywords");

                    if (meta == null)
                    {
                        meta = new HtmlMeta()
                        {
                            ID = "Metatags_Meta_Keywords",
                            Name = "keywords",
                            Content = ""
                        };
                        Page.Header.Controls.Add(meta);
                    }

                    if (!String.IsNullOrEmpty(meta.Content))
                    {
                        meta.Content += ",";
                    }

                    meta.Content += distributor.MetaKeywords.GetValue();
                    meta.Visible = true;
                }

                string metaDescription = distributor.MetaDescription.GetValue();

                if (String.IsNullOrEmpty(metaDescription))
                {
                    metaDescription = StringConvert.StripHtml(distributor.Description.GetValue());
                }

                if (!String.IsNullOrEmpty(metaDescription))
                {
                    HtmlMeta meta = (HtmlMeta)Page.FindControl("Metatags_Meta_Description");

                    if (meta == null)
                    {
                        meta = new HtmlMeta()
                        {
                            ID = "Metatags_Meta_Description",
                            Name = "description",
                            Content = ""
                        };
                        Page.Header.Controls.Add(meta);
                    }

                    if (!String.IsNullOrEmpty(meta.Content))
                    {
                        meta.Content += " ";
                    }

                    meta.Content += metaDescription;
                    meta.Visible = true;
                }

                Control distributorBreadCrumb = ((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl.FindControlRecursiveByMatchingType<Label>("DistributorBreadCrumb") ?? ((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl.FindControlRecursiveByMatchingType<Label>("DistributorBreadCrumb_Label");

                if (distributorBreadCrumb != null && distributorBreadCrumb is Label)
                {
                    ((Label)distributorBreadCrumb).Text = distributor.Name.GetValue();
                }
            }

            // Same steps again for the category; being last, its values end up at the end of both
            // meta tags.
            if (category != null)
            {
                if (!String.IsNullOrEmpty(category.MetaKeywords.GetValue()))
                {
                    HtmlMeta meta = (HtmlMeta)Page.FindControl("Metatags_Meta_Keywords");

                    if (meta == null)
                    {
                        meta = new HtmlMeta()
                        {
                            ID = "Metatags_Meta_Keywords",
                            Name = "keywords",
                            Content = ""
                        };
                        Page.Header.Controls.Add(meta);
                    }

                    if (!String.IsNullOrEmpty(meta.Content))
                    {
                        meta.Content += ",";
                    }

                    meta.Content += category.MetaKeywords.GetValue();
                    meta.Visible = true;
                }

                string metaDescription = category.MetaDescription.GetValue();

                if (String.IsNullOrEmpty(metaDescription))
                {
                    metaDescription = StringConvert.StripHtml(category.Description.GetValue());
                }

                if (!String.IsNullOrEmpty(metaDescription))
                {
                    HtmlMeta meta = (HtmlMeta)Page.FindControl("Metatags_Meta_Description");

                    if (meta == null)
                    {
                        meta = new HtmlMeta()
                        {
                            ID = "Metatags_Meta_Description",
                            Name = "description",
                            Content = ""
                        };
                        Page.Header.Controls.Add(meta);
                    }

                    if (!String.IsNullOrEmpty(meta.Content))
                    {
                        meta.Content += " ";
                    }

                    meta.Content += metaDescription;
                    meta.Visible = true;
                }

                Control categoryBreadCrumb = ((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl.FindControlRecursiveByMatchingType<Label>("CategoryBreadCrumb") ?? ((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl.FindControlRecursiveByMatchingType<Label>("CategoryBreadCrumb_Label");

                if (categoryBreadCrumb != null && categoryBreadCrumb is Label)
                {
                    ((Label)categoryBreadCrumb).Text = category.Name.GetValue();
                }
            }
        }

        /// <summary>
        /// Both pagers get the same start row and page size so the header and footer paging stay in
        /// step. Passing false to SetPageProperties skips rebinding data here.
        /// </summary>
        protected void ProductListListView_PagePropertiesChanging(object sender, PagePropertiesChangingEventArgs e)
        {
            ProductListDataPager.SetPageProperties(e.StartRowIndex, e.MaximumRows, false);
            FooterProductListDataPager.SetPageProperties(e.StartRowIndex, e.MaximumRows, false);
        }

        protected void ProductListDataPager_PreRender(object sender, EventArgs e)
        {
            // Runs for each pager, so both have their links relabelled and rewritten before they
            // render.
            this.ProcessNextPrevious(((DataPager)sender).Controls);
        }

        /// <summary>
        /// Walks the control tree depth first. It only changes HyperLinks and never looks inside
        /// them; any other control is searched through its children. A null collection ends that
        /// branch.
        /// </summary>
        private void ProcessNextPrevious(ControlCollection c)
        {
            if (c == null) return;
            foreach (Control ctrl in c)
            {
                if (ctrl.GetType() == typeof(HyperLink))
                {
                    HyperLink l = (HyperLink)ctrl;

                    // Only the exact default pager texts are matched and swapped for localized
                    // ones. Any other link text stays as it is, though its URL is still rewritten.
                    if (l.Text == "&lt; Previous")
                    {
                        l.Text = Localization.GetString("LabelPreviousFormat", LocalResourceFile);
                    }
                    else if (l.Text == "Next &gt;")
                    {
                        l.Text = Localization.GetString("LabelNextFormat", LocalResourceFile);
                    }

                    // Links with no query string keep their URL. The rest are rebuilt from their
                    // query parameters.
                    if (l.NavigateUrl.IndexOf("?") >= 0)
                    {
                        NameValueCollection qs = HttpUtility.ParseQueryString(l.NavigateUrl.Substring(l.NavigateUrl.IndexOf("?")));
                        List<String> urlParms = new List<String>();

                        foreach (String key in qs.AllKeys)
                        {
                            // Null keys, which come from query items that have no "=", are
                            // dropped. So are tabid and ctl, compared without regard to case,
                            // because NavigateURL builds the tab part of the URL itself.
                            if (key != null && key.ToLower() != "tabid" && key.ToLower() != "ctl")
                            {
                                urlParms.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(qs[key]));
                            }
                        }

                        // An empty control key makes NavigateURL target the current tab, with the
                        // kept parameters re-encoded as key=value pairs.
                        l.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL("", urlParms.ToArray());
                    }
                }
                else
                {
                    this.ProcessNextPrevious(ctrl.Controls);
                }
            }
        }

        protected void ProductListListView_ItemDataBound(object sender, ListViewItemEventArgs e)
        {
            // Only data rows are handled; header, empty and other item types are left alone. Each
            // data item template must contain the three LabelControls with these IDs, or the
            // cast-and-assign will fail.
            if (e.Item.ItemType == ListViewItemType.DataItem)
            {
                ((LabelControl)e.Item.FindControl("ItemCodeLabel_Label")).Text = Localization.GetString("Text_ItemCode", LocalResourceFile);
                ((LabelControl)e.Item.FindControl("ItemDescription_Label")).Text = Localization.GetString("Text_ItemDescription", LocalResourceFile);
                ((LabelControl)e.Item.FindControl("Rating_Label")).Text = Localization.GetString("Text_Rating", LocalResourceFile);
            }
        }

        protected void PageViewDisplayOrderDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The current query string is copied over, except for tabid, ctl, the page number and
            // the key being changed. Dropping the page number sends the reader back to the first
            // page after the new sort is applied.
            List<String> urlParms = new List<String>();

            foreach (string key in Request.QueryString.AllKeys)
            {
                // Unlike tabid and ctl, the page view keys are compared case-sensitively, so a key
                // that differs only in case is kept next to the new one.
                if (key != null && key.ToLower() != "tabid" && key.ToLower() != "ctl" && key != QueryStringKeys.PageViewNumber && key != QueryStringKeys.PageViewDisplayOrder)
                {
                    urlParms.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Request.QueryString[key]));
                }
            }

            urlParms.Add(QueryStringKeys.PageViewDisplayOrder + "=" + this.PageViewDisplayOrderDropDownList.SelectedValue);
            // Passing false to Redirect lets the request finish instead of ending the response at
            // once.
            Response.Redirect(DotNetNuke.Common.Globals.NavigateURL("", urlParms.ToArray()), false);
        }

        protected void PageViewSizeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same rebuild as the display order handler, but the page size key is replaced. The
            // page number is dropped, since a different page size changes which rows each page
            // number covers.
            List<String> urlParms = new List<String>();

            foreach (string key in Request.QueryString.AllKeys)
            {
                if (key != null && key.ToLower() != "tabid" && key.ToLower() != "ctl" && key != QueryStringKeys.PageViewNumber && key != QueryStringKeys.PageViewSize)
                {
                    urlParms.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Request.QueryString[key]));
                }
            }

            urlParms.Add(QueryStringKeys.PageViewSize + "=" + this.PageViewSizeDropDownList.SelectedValue);
            Response.Redirect(DotNetNuke.Common.Globals.NavigateURL("", urlParms.ToArray()), false);
        }

        protected void PageViewModeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same rebuild again for the view mode key, with the page number dropped so the new
            // mode starts on the first page.
            List<String> urlParms = new List<String>();

            foreach (string key in Request.QueryString.AllKeys)
            {
                if (key != null && key.ToLower() != "tabid" && key.ToLower() != "ctl" && key != QueryStringKeys.PageViewNumber && key != QueryStringKeys.PageViewMode)
                {
                    urlParms.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Request.QueryString[key]));
                }
            }

            urlParms.Add(QueryStringKeys.PageViewMode + "=" + this.PageViewModeDropDownList.SelectedValue);
            Response.Redirect(DotNetNuke.Common.Globals.NavigateURL("", urlParms.ToArray()), false);
        }
    }
}

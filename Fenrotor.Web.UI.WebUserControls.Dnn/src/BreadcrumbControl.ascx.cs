/*
 * Renders the Items collection through a repeater, binding it once on the first request. Callers
 * must fill Items before Page_Load runs on that request.
 */
#region Header

#endregion

#region Imports

#endregion

namespace Fenrotor.Web.UI.WebUserControls.Dnn
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;

    /// <summary>
    /// A breadcrumb DNN User Control.
    /// </summary>
    public class BreadcrumbControl : UserControl
    {
        protected Repeater BreadcrumbRepeater;

        #region Properties

        /// <summary>
        /// Gets or sets the breadcrumb items.
        /// </summary>
        /// <value>The items.</value>
        public ListItemCollection Items
        {
            get { return this.listItems; }
            // The setter replaces the whole collection, so items added to the old instance are no
            // longer bound.
            set { this.listItems = value; }
        }

        #endregion

        #region Local Variables

        /// <summary>
        /// The item list.
        /// </summary>
        private ListItemCollection listItems = new ListItemCollection();

        #endregion

        #region Methods

        /// <summary>
        /// Page load.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // There is no rebind on postback; the repeater relies on restoring its own rows, so
            // changes made to Items during a postback are not rendered.
            if (!IsPostBack)
            {
                BreadcrumbRepeater.DataSource = this.listItems;
                BreadcrumbRepeater.DataBind();
            }
        }

        #endregion
    }
}

// Stands in for Telerik.Web.UI (a plain stand-in): menus, panel bars, trees, tab strips, multi pages and the rotator,
// rendered as plain lists and panels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>An entry of a menu, panel bar or tree: text, value, link and child entries.</summary>
    public abstract class NavigationItem<TItem> where TItem : NavigationItem<TItem>
    {
        private readonly List<TItem> items = new List<TItem>();

        public string Text { get; set; }
        public string Value { get; set; }
        public string NavigateUrl { get; set; }
        public string ImageUrl { get; set; }
        public string Target { get; set; }
        public string CssClass { get; set; }
        public string ToolTip { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public bool Selected { get; set; }
        /// <summary>
        /// This stub never reads Expanded, so every child list renders open. Telerik's panel bar
        /// and tree show a collapsed entry's children only once it is expanded.
        /// </summary>
        public bool Expanded { get; set; }
        public object DataItem { get; set; }
        public CssStyleCollection Style { get; } = new System.Web.UI.AttributeCollection(new StateBag()).CssStyle;

        protected List<TItem> ChildList
        {
            get { return items; }
        }

        internal static void Render(HtmlTextWriter writer, IEnumerable<TItem> entries, Func<TItem, IEnumerable<TItem>> children, Func<string, string> resolve)
        {
            var visible = entries.Where(i => i.Visible).ToList();
            if (visible.Count == 0) return;
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (var item in visible)
            {
                string css = item.Selected ? (item.CssClass + " selected").Trim() : item.CssClass;
                if (!string.IsNullOrEmpty(css)) writer.AddAttribute(HtmlTextWriterAttribute.Class, css);
                if (item.Style.Count > 0) writer.AddAttribute(HtmlTextWriterAttribute.Style, item.Style.Value);
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                if (!string.IsNullOrEmpty(item.NavigateUrl) && item.Enabled) writer.AddAttribute(HtmlTextWriterAttribute.Href, resolve(item.NavigateUrl));
                if (!string.IsNullOrEmpty(item.Target)) writer.AddAttribute(HtmlTextWriterAttribute.Target, item.Target);
                if (!string.IsNullOrEmpty(item.ToolTip)) writer.AddAttribute(HtmlTextWriterAttribute.Title, item.ToolTip);
                if (!string.IsNullOrEmpty(item.Value)) writer.AddAttribute("data-value", item.Value);
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                if (!string.IsNullOrEmpty(item.ImageUrl))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Src, resolve(item.ImageUrl));
                    writer.AddAttribute(HtmlTextWriterAttribute.Alt, item.Text ?? string.Empty);
                    writer.RenderBeginTag(HtmlTextWriterTag.Img);
                    writer.RenderEndTag();
                }
                writer.WriteEncodedText(item.Text ?? string.Empty);
                writer.RenderEndTag();
                Render(writer, children(item), children, resolve);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }

    public class NavigationItemCollection<TItem> : List<TItem> where TItem : NavigationItem<TItem>
    {
        internal Func<TItem, NavigationItemCollection<TItem>> Children;

        public TItem FindItemByValue(string value)
        {
            return FindItemByValue(value, false);
        }

        /// <summary>The first entry with the value, looking into child entries when recursive.</summary>
        public TItem FindItemByValue(string value, bool recursive)
        {
            foreach (var item in this)
            {
                if (item.Value == value) return item;
                if (recursive && Children != null)
                {
                    var found = Children(item).FindItemByValue(value, true);
                    if (found != null) return found;
                }
            }
            return null;
        }

        public TItem FindItemByText(string text)
        {
            return this.FirstOrDefault(i => i.Text == text);
        }
    }

    public class MenuItemGroupSettings
    {
        public int RepeatColumns { get; set; } = 1;
        public string Width { get; set; }
    }

    public class RadMenuItemCollection : NavigationItemCollection<RadMenuItem>
    {
        public RadMenuItemCollection()
        {
            Children = i => i.Items;
        }
    }

    public class RadMenuItem : NavigationItem<RadMenuItem>
    {
        private readonly RadMenuItemCollection items = new RadMenuItemCollection();

        public RadMenuItem()
        {
        }

        public RadMenuItem(string text)
        {
            Text = text;
        }

        public RadMenuItem(string text, string navigateUrl) : this(text)
        {
            NavigateUrl = navigateUrl;
        }

        public RadMenuItemCollection Items
        {
            get { return items; }
        }

        public MenuItemGroupSettings GroupSettings { get; } = new MenuItemGroupSettings();
    }

    public class RadMenu : WebControl
    {
        public RadMenu() : base(HtmlTextWriterTag.Div)
        {
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadMenuItemCollection Items { get; } = new RadMenuItemCollection();

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RadMenuItem.Render(writer, Items, i => i.Items, ResolveUrl);
        }
    }

    /// <summary>
    /// In this stub it renders as an ordinary, always-visible menu. Telerik's context menu stays
    /// hidden until it is shown on the client.
    /// </summary>
    public class RadContextMenu : RadMenu
    {
    }

    public class RadPanelItemCollection : NavigationItemCollection<RadPanelItem>
    {
        public RadPanelItemCollection()
        {
            Children = i => i.Items;
        }
    }

    public class RadPanelItem : NavigationItem<RadPanelItem>
    {
        public RadPanelItem()
        {
        }

        public RadPanelItem(string text)
        {
            Text = text;
        }

        public RadPanelItemCollection Items { get; } = new RadPanelItemCollection();
    }

    public class RadPanelBar : WebControl
    {
        public RadPanelBar() : base(HtmlTextWriterTag.Div)
        {
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadPanelItemCollection Items { get; } = new RadPanelItemCollection();

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RadPanelItem.Render(writer, Items, i => i.Items, ResolveUrl);
        }
    }

    public class RadTreeNodeCollection : NavigationItemCollection<RadTreeNode>
    {
        private readonly RadTreeNode owner;

        public RadTreeNodeCollection()
        {
            Children = i => i.Nodes;
        }

        internal RadTreeNodeCollection(RadTreeNode owner) : this()
        {
            this.owner = owner;
        }

        /// <summary>Adds the node and makes this collection's node (null at the tree's top) its parent.</summary>
        public new void Add(RadTreeNode node)
        {
            node.ParentNode = owner;
            base.Add(node);
        }

        public RadTreeNode FindNodeByValue(string value)
        {
            return FindItemByValue(value, true);
        }
    }

    public class RadTreeNode : NavigationItem<RadTreeNode>
    {
        public RadTreeNode()
        {
        }

        public RadTreeNode(string text) : this(text, text)
        {
        }

        public RadTreeNode(string text, string value)
        {
            Text = text;
            Value = value;
        }

        public RadTreeNode(string text, string value, string navigateUrl) : this(text, value)
        {
            NavigateUrl = navigateUrl;
        }

        private RadTreeNodeCollection nodes;

        public RadTreeNodeCollection Nodes
        {
            get { return nodes ?? (nodes = new RadTreeNodeCollection(this)); }
        }

        public RadTreeNode ParentNode { get; internal set; }
        public bool Checked { get; set; }
    }

    /// <summary>A tree: nodes added in code, or bound from DataSource by DataFieldID/DataFieldParentID/DataTextField/DataValueField.</summary>
    public class RadTreeView : WebControl
    {
        public RadTreeView() : base(HtmlTextWriterTag.Div)
        {
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadTreeNodeCollection Nodes { get; } = new RadTreeNodeCollection();

        public object DataSource { get; set; }
        public string DataFieldID { get; set; }
        public string DataFieldParentID { get; set; }
        public string DataTextField { get; set; }
        public string DataValueField { get; set; }
        public string DataNavigateUrlField { get; set; }

        public RadTreeNode FindNodeByValue(string value)
        {
            return Nodes.FindNodeByValue(value);
        }

        public override void DataBind()
        {
            base.DataBind();
            var data = DataSource as IEnumerable;
            // Without DataFieldID this stub binds nothing and keeps the existing nodes. Telerik's
            // tree binds such data as a flat list of nodes.
            if (data == null || string.IsNullOrEmpty(DataFieldID)) return;
            Nodes.Clear();
            var byId = new Dictionary<string, RadTreeNode>();
            var parents = new List<KeyValuePair<RadTreeNode, string>>();
            foreach (object row in data)
            {
                string id = Convert.ToString(DataBinder.Eval(row, DataFieldID));
                var node = new RadTreeNode(Convert.ToString(DataBinder.Eval(row, DataTextField ?? DataFieldID)), string.IsNullOrEmpty(DataValueField) ? id : Convert.ToString(DataBinder.Eval(row, DataValueField))) { DataItem = row };
                if (!string.IsNullOrEmpty(DataNavigateUrlField)) node.NavigateUrl = Convert.ToString(DataBinder.Eval(row, DataNavigateUrlField));
                byId[id] = node;
                parents.Add(new KeyValuePair<RadTreeNode, string>(node, string.IsNullOrEmpty(DataFieldParentID) ? null : Convert.ToString(DataBinder.Eval(row, DataFieldParentID))));
            }
            foreach (var pair in parents)
            {
                RadTreeNode parent;
                if (pair.Value != null && byId.TryGetValue(pair.Value, out parent) && parent != pair.Key) parent.Nodes.Add(pair.Key);
                else Nodes.Add(pair.Key);
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RadTreeNode.Render(writer, Nodes, i => i.Nodes, ResolveUrl);
        }
    }

    public class RadTab : NavigationItem<RadTab>
    {
        public RadTab()
        {
        }

        public RadTab(string text) : this(text, text)
        {
        }

        public RadTab(string text, string value)
        {
            Text = text;
            Value = value;
        }

        public string PageViewID { get; set; }
    }

    public class RadTabCollection : NavigationItemCollection<RadTab>
    {
        public RadTabCollection()
        {
            Children = i => new RadTabCollection();
        }
    }

    public class RadTabStrip : WebControl
    {
        public RadTabStrip() : base(HtmlTextWriterTag.Div)
        {
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadTabCollection Tabs { get; } = new RadTabCollection();

        /// <summary>
        /// This stub never reads MultiPageID or SelectedIndex, so no tab is marked selected from
        /// the index and no multi page is switched. Telerik's tab strip selects that tab and shows
        /// the linked page view.
        /// </summary>
        public string MultiPageID { get; set; }
        public int SelectedIndex { get; set; }

        public RadTab FindTabByValue(string value)
        {
            return Tabs.FindItemByValue(value);
        }

        public RadTab FindTabByText(string text)
        {
            return Tabs.FindItemByText(text);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RadTab.Render(writer, Tabs, i => new RadTab[0], ResolveUrl);
        }
    }

    public class RadPageView : Panel
    {
        public bool Selected { get; set; }
    }

    /// <summary>Shows one of its page views (SelectedIndex).</summary>
    public class RadMultiPage : Panel
    {
        public int SelectedIndex { get; set; }

        public IList<RadPageView> PageViews
        {
            get { return Controls.OfType<RadPageView>().ToList(); }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            var views = PageViews;
            for (int i = 0; i < views.Count; i++) views[i].Visible = i == SelectedIndex;
        }
    }

    [Flags]
    public enum RotatorScrollDirection
    {
        Left = 1,
        Right = 2,
        Up = 4,
        Down = 8
    }

    public enum RotatorType
    {
        AutomaticAdvance,
        ButtonsOver,
        Buttons,
        SlideShow,
        SlideShowButtons,
        FromCode,
        CoverFlow,
        CoverFlowButtons,
        Carousel,
        CarouselButtons
    }

    public class RadRotatorItem : Control, INamingContainer, IDataItemContainer
    {
        public RadRotatorItem(object dataItem, int index)
        {
            DataItem = dataItem;
            Index = index;
        }

        public object DataItem { get; private set; }
        public int Index { get; private set; }

        int IDataItemContainer.DataItemIndex
        {
            get { return Index; }
        }

        int IDataItemContainer.DisplayIndex
        {
            get { return Index; }
        }
    }

    public class RadRotatorEventArgs : EventArgs
    {
        public RadRotatorEventArgs(RadRotatorItem item)
        {
            Item = item;
        }

        public RadRotatorItem Item { get; private set; }
    }

    public delegate void RadRotatorEventHandler(object sender, RadRotatorEventArgs e);

    /// <summary>Frames made from ItemTemplate for each data item, in a div carrying the rotation settings.</summary>
    public class RadRotator : WebControl, INamingContainer
    {
        public RadRotator() : base(HtmlTextWriterTag.Div)
        {
            FrameDuration = 2000;
            ScrollDuration = 500;
            WrapFrames = true;
            ScrollDirection = RotatorScrollDirection.Left;
        }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(RadRotatorItem))]
        public ITemplate ItemTemplate { get; set; }

        public object DataSource { get; set; }
        public RotatorScrollDirection ScrollDirection { get; set; }
        public RotatorType RotatorType { get; set; }
        public int FrameDuration { get; set; }
        public int ScrollDuration { get; set; }
        public bool WrapFrames { get; set; }

        public event RadRotatorEventHandler ItemDataBound;

        public override void DataBind()
        {
            OnDataBinding(EventArgs.Empty);
            Controls.Clear();
            // A DataTable is bound through its list source (its rows' views), as data bound controls do.
            var data = DataSource is IListSource ? ((IListSource)DataSource).GetList() : DataSource as IEnumerable;
            if (data == null) return;
            int index = 0;
            foreach (object row in data)
            {
                var item = new RadRotatorItem(row, index++);
                if (ItemTemplate != null) ItemTemplate.InstantiateIn(item);
                Controls.Add(item);
                item.DataBind();
                var handler = ItemDataBound;
                if (handler != null) handler(this, new RadRotatorEventArgs(item));
            }
        }

        /// <summary>
        /// This stub emits no client script, so the frames never move and the rotation settings
        /// only appear as data attributes. Telerik's rotator animates its frames on the client.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute("data-rotator-type", RotatorType.ToString());
            writer.AddAttribute("data-scroll-direction", ScrollDirection.ToString());
            writer.AddAttribute("data-frame-duration", FrameDuration.ToString());
            writer.AddAttribute("data-scroll-duration", ScrollDuration.ToString());
            writer.AddAttribute("data-wrap-frames", WrapFrames ? "true" : "false");
            base.AddAttributesToRender(writer);
        }
    }
}

// Stands in for Telerik.Web.UI (a plain stand-in): buttons, inputs, pickers, lists and menus on System.Web.UI.WebControls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>A button; with a NavigateUrl it is a link to that URL.</summary>
    public class RadButton : Button
    {
        public string NavigateUrl { get; set; }
        public string OnClientClicking { get; set; }
        public string Target { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // The handler is called with the button's DOM element and a small object that has only
            // set_cancel and get_cancel. Telerik passes its client-side RadButton object and a
            // cancel-event argument that carries more members, so handlers that use anything
            // beyond set_cancel fail in this stub.
            if (!string.IsNullOrEmpty(OnClientClicking))
                OnClientClick = "var a={set_cancel:function(c){this.c=c},get_cancel:function(){return this.c}};(" + OnClientClicking + ")(this,a);if(a.c)return false;" + OnClientClick;
            base.AddAttributesToRender(writer);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (string.IsNullOrEmpty(NavigateUrl))
            {
                base.Render(writer);
                return;
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Href, ResolveUrl(NavigateUrl));
            if (!string.IsNullOrEmpty(Target)) writer.AddAttribute(HtmlTextWriterAttribute.Target, Target);
            if (!string.IsNullOrEmpty(CssClass)) writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.WriteEncodedText(Text ?? string.Empty);
            writer.RenderEndTag();
        }
    }

    public abstract class RadInputControl : TextBox
    {
        /// <summary>
        /// EmptyMessage is only stored and never rendered. Telerik shows it as a watermark in the
        /// empty input.
        /// </summary>
        public string EmptyMessage { get; set; }
    }

    /// <summary>A number box: Value is the typed number (null when empty), kept within MinValue..MaxValue.</summary>
    public class RadNumericTextBox : RadInputControl
    {
        public RadNumericTextBox()
        {
            MinValue = -70368744177664d;
            MaxValue = 70368744177664d;
        }

        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public NumberFormat NumberFormat { get; } = new NumberFormat();
        /// <summary>
        /// This flag is ignored, and no spin buttons are ever rendered, unlike Telerik, which draws
        /// up and down arrows when it is true.
        /// </summary>
        public bool ShowSpinButtons { get; set; }

        public double? Value
        {
            get
            {
                double number;
                if (string.IsNullOrWhiteSpace(Text) || !double.TryParse(Text, NumberStyles.Any, CultureInfo.CurrentCulture, out number)) return null;
                return Math.Max(MinValue, Math.Min(MaxValue, number));
            }
            set { Text = value.HasValue ? value.Value.ToString(NumberFormat.DecimalDigits >= 0 ? "F" + NumberFormat.DecimalDigits : "G", CultureInfo.CurrentCulture) : string.Empty; }
        }

        public double DbValue
        {
            get { return Value ?? 0; }
            set { Value = value; }
        }
    }

    public class NumberFormat
    {
        /// <summary>
        /// The -1 default makes the Value setter format with "G", so 2.5 becomes "2.5". Telerik's
        /// default is two decimal digits, which would show "2.50".
        /// </summary>
        public int DecimalDigits { get; set; } = -1;
    }

    public enum RadComboBoxSort
    {
        None,
        Ascending,
        Descending
    }

    public class RadComboBoxItem
    {
        public RadComboBoxItem()
        {
        }

        public RadComboBoxItem(string text) : this(text, text)
        {
        }

        public RadComboBoxItem(string text, string value)
        {
            Text = text;
            Value = value;
        }

        public string Text { get; set; }
        public string Value { get; set; }
        public bool Selected { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class RadComboBoxItemCollection : List<RadComboBoxItem>
    {
        public RadComboBoxItem FindItemByValue(string value)
        {
            return this.FirstOrDefault(i => i.Value == value);
        }

        public RadComboBoxItem FindItemByText(string text)
        {
            return this.FirstOrDefault(i => i.Text == text);
        }
    }

    public class RadComboBoxSelectedIndexChangedEventArgs : EventArgs
    {
        public RadComboBoxSelectedIndexChangedEventArgs(string text, string oldText, string value, string oldValue)
        {
            Text = text;
            OldText = oldText;
            Value = value;
            OldValue = oldValue;
        }

        public string Text { get; private set; }
        public string OldText { get; private set; }
        public string Value { get; private set; }
        public string OldValue { get; private set; }
    }

    public class RadComboBoxItemsRequestedEventArgs : EventArgs
    {
        public string Text { get; set; }
        public int NumberOfItems { get; set; }
        /// <summary>
        /// A handler may set NumberOfItems, EndOfItems and Message, but this stub never reads them
        /// after RequestItems returns. Telerik uses them to page more items and to show the
        /// message.
        /// </summary>
        public bool EndOfItems { get; set; }
        public string Message { get; set; }
        public IDictionary<string, object> Context { get; } = new Dictionary<string, object>();
    }

    public delegate void RadComboBoxSelectedIndexChangedEventHandler(object sender, RadComboBoxSelectedIndexChangedEventArgs e);

    public delegate void RadComboBoxItemsRequestedEventHandler(object sender, RadComboBoxItemsRequestedEventArgs e);

    /// <summary>A drop-down list of RadComboBoxItems, posted back as its selected value. With EnableLoadOnDemand a
    /// text box before it asks for the items that match what is typed (an ASP.NET callback that raises
    /// ItemsRequested); the item then chosen is posted back with its text, as it is not kept in view state.</summary>
    public class RadComboBox : WebControl, IPostBackDataHandler, ICallbackEventHandler
    {
        private string oldText, oldValue;

        /// <summary>
        /// The combo box renders as a native select element, with a text input before it for load
        /// on demand. Telerik renders a div holding its own input and drop-down list, so client
        /// script and CSS written for Telerik's markup do not match this stub.
        /// </summary>
        public RadComboBox() : base(HtmlTextWriterTag.Select)
        {
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadComboBoxItemCollection Items { get; } = new RadComboBoxItemCollection();

        public RadComboBoxSort Sort { get; set; }
        public bool AutoPostBack { get; set; }
        public bool EnableLoadOnDemand { get; set; }
        public string EmptyMessage { get; set; }
        public string DataTextField { get; set; }
        public string DataValueField { get; set; }
        public object DataSource { get; set; }

        public event RadComboBoxSelectedIndexChangedEventHandler SelectedIndexChanged;
        public event RadComboBoxItemsRequestedEventHandler ItemsRequested;

        public RadComboBoxItem SelectedItem
        {
            get { return Items.FirstOrDefault(i => i.Selected); }
        }

        public int SelectedIndex
        {
            get { return Items.FindIndex(i => i.Selected); }
            set { for (int i = 0; i < Items.Count; i++) Items[i].Selected = i == value; }
        }

        public string SelectedValue
        {
            get { var item = SelectedItem; return item == null ? string.Empty : item.Value; }
            set { foreach (var item in Items) item.Selected = item.Value == value; }
        }

        public string Text
        {
            get { var item = SelectedItem; return item == null ? string.Empty : item.Text; }
            set { foreach (var item in Items) item.Selected = item.Text == value; }
        }

        public void ClearSelection()
        {
            foreach (var item in Items) item.Selected = false;
        }

        public void SortItems()
        {
            if (Sort == RadComboBoxSort.None) return;
            var sorted = (Sort == RadComboBoxSort.Ascending ? Items.OrderBy(i => i.Text, StringComparer.CurrentCulture) : Items.OrderByDescending(i => i.Text, StringComparer.CurrentCulture)).ToList();
            Items.Clear();
            Items.AddRange(sorted);
        }

        public override void DataBind()
        {
            base.DataBind();
            var data = DataSource as IEnumerable;
            if (data == null) return;
            Items.Clear();
            foreach (object row in data)
            {
                string text = string.IsNullOrEmpty(DataTextField) ? Convert.ToString(row) : Convert.ToString(DataBinder.Eval(row, DataTextField));
                string value = string.IsNullOrEmpty(DataValueField) ? text : Convert.ToString(DataBinder.Eval(row, DataValueField));
                Items.Add(new RadComboBoxItem(text, value));
            }
        }

        /// <summary>Asks the handlers for the items that match the text (load on demand).</summary>
        public void RequestItems(string text)
        {
            var handler = ItemsRequested;
            if (handler != null) handler(this, new RadComboBoxItemsRequestedEventArgs { Text = text });
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null) Page.RegisterRequiresPostBack(this);
        }

        protected override void LoadViewState(object savedState)
        {
            var state = savedState as Pair;
            if (state == null)
            {
                base.LoadViewState(savedState);
                return;
            }
            base.LoadViewState(state.First);
            Items.Clear();
            foreach (var item in (object[])state.Second)
            {
                var parts = (string[])item;
                Items.Add(new RadComboBoxItem(parts[0], parts[1]) { Selected = parts[2] == "1" });
            }
        }

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), Items.Select(i => (object)new[] { i.Text, i.Value, i.Selected ? "1" : "0" }).ToArray());
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[UniqueID];
            if (posted == null) return false;
            oldText = Text;
            oldValue = SelectedValue;
            if (EnableLoadOnDemand && posted.Length > 0 && Items.FindItemByValue(posted) == null)
                Items.Add(new RadComboBoxItem(postCollection[UniqueID + "$Input"] ?? posted, posted));
            SelectedValue = posted;
            return oldValue != posted;
        }

        public void RaisePostDataChangedEvent()
        {
            var handler = SelectedIndexChanged;
            if (handler != null) handler(this, new RadComboBoxSelectedIndexChangedEventArgs(Text, oldText, SelectedValue, oldValue));
        }

        public void RaiseCallbackEvent(string eventArgument)
        {
            RequestItems(eventArgument ?? string.Empty);
        }

        /// <summary>The options of the items the handlers gave, for the list.</summary>
        public string GetCallbackResult()
        {
            using (var text = new System.IO.StringWriter(CultureInfo.InvariantCulture))
            using (var writer = new HtmlTextWriter(text))
            {
                RenderContents(writer);
                writer.Flush();
                return text.ToString();
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (EnableLoadOnDemand && Page != null)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
                writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + "$Input");
                writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
                if (!string.IsNullOrEmpty(EmptyMessage)) writer.AddAttribute("placeholder", EmptyMessage);
                writer.AddAttribute("onkeyup", Page.ClientScript.GetCallbackEventReference(this, "this.value", "function (options, list) { list.innerHTML = options; }", "this.nextSibling", true));
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
            }
            base.Render(writer);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            string choose = EnableLoadOnDemand ? "this.previousSibling.value = this.options[this.selectedIndex].text;" : string.Empty;
            if (AutoPostBack && Page != null) writer.AddAttribute(HtmlTextWriterAttribute.Onchange, choose + Page.ClientScript.GetPostBackEventReference(this, string.Empty));
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (var item in Items)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, item.Value ?? string.Empty);
                if (item.Selected) writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                if (!item.Enabled) writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(item.Text ?? string.Empty);
                writer.RenderEndTag();
            }
        }
    }

    public class RadCalendarDay
    {
        public DateTime Date { get; set; }
        public bool IsSelectable { get; set; } = true;
        public bool IsDisabled { get; set; }
        public string ToolTip { get; set; }
        public System.Web.UI.WebControls.TableItemStyle ItemStyle { get; } = new System.Web.UI.WebControls.TableItemStyle();
    }

    public class RadCalendar
    {
        public List<RadCalendarDay> SpecialDays { get; } = new List<RadCalendarDay>();
    }

    public class DateInput
    {
        public string DateFormat { get; set; }
        public string DisplayDateFormat { get; set; }
        public string EmptyMessage { get; set; }
    }

    public class PopupButton
    {
        public bool Visible { get; set; } = true;
    }

    public class TimeView
    {
        public TimeSpan StartTime { get; set; } = TimeSpan.Zero;
        public TimeSpan EndTime { get; set; } = new TimeSpan(23, 59, 59);
        public TimeSpan Interval { get; set; } = TimeSpan.FromHours(1);
    }

    public delegate void SelectedDateChangedEventHandler(object sender, Calendar.SelectedDateChangedEventArgs e);

    /// <summary>A date box: SelectedDate is the posted date (null when empty), kept within MinDate..MaxDate;
    /// special days that are not selectable are refused.</summary>
    [ValidationProperty("SelectedDate")]
    public class RadDatePicker : WebControl, IPostBackDataHandler
    {
        public RadDatePicker() : base(HtmlTextWriterTag.Input)
        {
            MinDate = new DateTime(1980, 1, 1);
            MaxDate = new DateTime(2099, 12, 31);
        }

        public DateTime MinDate { get; set; }
        public DateTime MaxDate { get; set; }
        public DateInput DateInput { get; } = new DateInput();
        public RadCalendar Calendar { get; } = new RadCalendar();
        /// <summary>
        /// DatePopupButton.Visible, the Calendar special days' ToolTip and ItemStyle, and the
        /// DateInput display format have no effect here. Only a text input is rendered, while
        /// Telerik renders a date input with a popup calendar.
        /// </summary>
        public PopupButton DatePopupButton { get; } = new PopupButton();
        public bool AutoPostBack { get; set; }

        public event SelectedDateChangedEventHandler SelectedDateChanged;

        protected virtual string DefaultFormat
        {
            get { return "d"; }
        }

        private string Format
        {
            get { return string.IsNullOrEmpty(DateInput.DateFormat) ? DefaultFormat : DateInput.DateFormat; }
        }

        public DateTime? SelectedDate
        {
            get { return (DateTime?)ViewState["SelectedDate"]; }
            set { ViewState["SelectedDate"] = value; }
        }

        public DateTime? DbSelectedDate
        {
            get { return SelectedDate; }
            set { SelectedDate = value; }
        }

        private DateTime? oldDate;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null) Page.RegisterRequiresPostBack(this);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[UniqueID];
            if (posted == null) return false;
            oldDate = SelectedDate;
            DateTime date;
            DateTime? value = null;
            if (DateTime.TryParseExact(posted.Trim(), Format, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out date) || DateTime.TryParse(posted, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out date))
            {
                bool refused = Calendar.SpecialDays.Any(d => d.Date.Date == date.Date && (!d.IsSelectable || d.IsDisabled));
                if (date >= MinDate && date <= MaxDate && !refused) value = date;
            }
            SelectedDate = value;
            return oldDate != value;
        }

        public void RaisePostDataChangedEvent()
        {
            var handler = SelectedDateChanged;
            if (handler != null) handler(this, new Calendar.SelectedDateChangedEventArgs(SelectedDate, oldDate));
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, SelectedDate.HasValue ? SelectedDate.Value.ToString(Format, CultureInfo.CurrentCulture) : string.Empty);
            if (!string.IsNullOrEmpty(DateInput.EmptyMessage)) writer.AddAttribute("placeholder", DateInput.EmptyMessage);
            if (AutoPostBack && Page != null) writer.AddAttribute(HtmlTextWriterAttribute.Onchange, Page.ClientScript.GetPostBackEventReference(this, string.Empty));
            base.AddAttributesToRender(writer);
        }
    }

    public class RadDateTimePicker : RadDatePicker
    {
        public PopupButton TimePopupButton { get; } = new PopupButton();
        /// <summary>
        /// TimePopupButton and TimeView are only stored, and no time list is rendered. Telerik
        /// shows a popup of times from StartTime to EndTime at each Interval.
        /// </summary>
        public TimeView TimeView { get; } = new TimeView();

        protected override string DefaultFormat
        {
            get { return "g"; }
        }
    }

    public class RadAjaxLoadingPanel : Panel
    {
        public bool IsSticky { get; set; }
    }

    /// <summary>
    /// NavigateUrl and VisibleOnPageLoad are kept but unused; the control renders as a plain Panel.
    /// Telerik's RadWindow opens a popup window that loads NavigateUrl in an iframe.
    /// </summary>
    public class RadWindow : Panel
    {
        public string NavigateUrl { get; set; }
        public bool VisibleOnPageLoad { get; set; }
    }

    /// <summary>
    /// The slider renders as a plain text box, with no track or handle as in Telerik.
    /// </summary>
    public class RadSlider : TextBox
    {
        public decimal MinimumValue { get; set; }
        public decimal MaximumValue { get; set; } = 100;

        public decimal Value
        {
            get { decimal value; return decimal.TryParse(Text, NumberStyles.Any, CultureInfo.InvariantCulture, out value) ? value : MinimumValue; }
            set { Text = value.ToString(CultureInfo.InvariantCulture); }
        }
    }

    /// <summary>A star rating: Value is the posted number of stars (0..ItemCount), typed in a text field (a partial post back sends no number field).</summary>
    public class RadRating : TextBox
    {
        public int ItemCount { get; set; } = 5;
        public bool ReadOnly { get; set; }

        public decimal Value
        {
            get { decimal value; return decimal.TryParse(Text, NumberStyles.Any, CultureInfo.InvariantCulture, out value) ? Math.Max(0, Math.Min(ItemCount, value)) : 0; }
            set { Text = value.ToString(CultureInfo.InvariantCulture); }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute("inputmode", "numeric");
            if (ReadOnly) writer.AddAttribute(HtmlTextWriterAttribute.ReadOnly, "readonly");
            base.AddAttributesToRender(writer);
        }
    }
}

namespace Telerik.Web.UI.Calendar
{
    public class SelectedDateChangedEventArgs : EventArgs
    {
        public SelectedDateChangedEventArgs(DateTime? newDate, DateTime? oldDate)
        {
            NewDate = newDate;
            OldDate = oldDate;
        }

        public DateTime? NewDate { get; private set; }
        public DateTime? OldDate { get; private set; }
    }
}

namespace Telerik.Web.UI.ExportInfrastructure
{
    /// <summary>Placeholder so the namespace can be imported; nothing from it is used.</summary>
    public class StandInNamespace { }
}

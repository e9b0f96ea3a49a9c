// Stands in for the DNN platform (a plain stand-in): DotNetNuke.UI (skins' module messages, user controls, web controls),
// DotNetNuke.Modules.HTMLEditorProvider, and DotNetNuke.UI.Utilities from DotNetNuke.WebUtility.
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework;
using DotNetNuke.Modules.HTMLEditorProvider;
using DotNetNuke.UI.Skins.Controls;

namespace DotNetNuke.UI.Skins
{
    public class SkinObjectBase : UserControl
    {
    }

    public class Skin : UserControlBase
    {
        public static ModuleMessage GetModuleMessageControl(string heading, string message, ModuleMessage.ModuleMessageType moduleMessageType)
        {
            return new ModuleMessage { Heading = heading, Text = message, IconType = moduleMessageType };
        }

        public static ModuleMessage GetModuleMessageControl(string heading, string message, string iconImage)
        {
            return new ModuleMessage { Heading = heading, Text = message, IconImage = iconImage };
        }

        /// <summary>Shows the message on the control: in its "MessagePlaceHolder" when it has one, else first among its controls.</summary>
        public static void AddModuleMessage(Control control, string message, ModuleMessage.ModuleMessageType moduleMessageType)
        {
            AddModuleMessage(control, string.Empty, message, moduleMessageType);
        }

        public static void AddModuleMessage(PortalModuleBase control, string message, ModuleMessage.ModuleMessageType moduleMessageType)
        {
            AddModuleMessage((Control)control, string.Empty, message, moduleMessageType);
        }

        public static void AddModuleMessage(Control control, string heading, string message, ModuleMessage.ModuleMessageType moduleMessageType)
        {
            if (control == null || string.IsNullOrEmpty(message)) return;
            var messageControl = GetModuleMessageControl(heading, message, moduleMessageType);
            var place = control.FindControl("MessagePlaceHolder") as PlaceHolder;
            if (place != null) place.Controls.Add(messageControl);
            else control.Controls.AddAt(0, messageControl);
        }
    }
}

namespace DotNetNuke.UI.Skins.Controls
{
    /// <summary>A message box: a div with the heading and text, styled by its type.</summary>
    public class ModuleMessage : SkinObjectBase
    {
        public enum ModuleMessageType
        {
            GreenSuccess,
            YellowWarning,
            RedError,
            BlueInfo
        }

        public string Heading { get; set; }
        public string Text { get; set; }
        public string IconImage { get; set; }
        public ModuleMessageType IconType { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            string css;
            switch (IconType)
            {
                case ModuleMessageType.GreenSuccess: css = "dnnFormMessage dnnFormSuccess"; break;
                case ModuleMessageType.YellowWarning: css = "dnnFormMessage dnnFormWarning"; break;
                case ModuleMessageType.RedError: css = "dnnFormMessage dnnFormValidationSummary"; break;
                default: css = "dnnFormMessage dnnFormInfo"; break;
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Class, css);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            if (!string.IsNullOrEmpty(Heading))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Strong);
                writer.Write(Heading);
                writer.RenderEndTag();
                writer.Write(" ");
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write(Text);
            writer.RenderEndTag();
            writer.RenderEndTag();
        }
    }
}

namespace DotNetNuke.Modules.HTMLEditorProvider
{
    /// <summary>The rich text part of a TextEditor: its text is the editor's posted text.</summary>
    public class HtmlEditorProvider : UserControlBase
    {
        private readonly TextBox box;

        public HtmlEditorProvider() : this(new TextBox { TextMode = TextBoxMode.MultiLine })
        {
        }

        internal HtmlEditorProvider(TextBox box)
        {
            this.box = box;
        }

        public virtual string Text
        {
            get { return box.Text; }
            set { box.Text = value; }
        }
    }
}

namespace DotNetNuke.UI.UserControls
{
    /// <summary>A field label: renders its text in a label element.</summary>
    public class LabelControl : UserControl
    {
        public string Text { get; set; }
        public string HelpText { get; set; }
        public string ResourceKey { get; set; }
        public string ControlName { get; set; }
        public string Suffix { get; set; }
        public string CssClass { get; set; }

        /// <summary>
        /// This stub never reads ResourceKey, so Text and HelpText show exactly as set; DNN's
        /// LabelControl looks up its localized text and help through that key.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            var target = string.IsNullOrEmpty(ControlName) || NamingContainer == null ? null : NamingContainer.FindControl(ControlName);
            if (target != null) writer.AddAttribute(HtmlTextWriterAttribute.For, target.ClientID);
            if (!string.IsNullOrEmpty(CssClass)) writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
            if (!string.IsNullOrEmpty(HelpText)) writer.AddAttribute(HtmlTextWriterAttribute.Title, HelpText);
            writer.RenderBeginTag(HtmlTextWriterTag.Label);
            writer.Write(Text + Suffix);
            writer.RenderEndTag();
        }
    }

    /// <summary>An HTML editor: a text area whose text is posted back.</summary>
    public class TextEditor : UserControl
    {
        private readonly TextBox box = new TextBox { ID = "Editor", TextMode = TextBoxMode.MultiLine, Rows = 10 };
        private readonly HtmlEditorProvider richText;

        public TextEditor()
        {
            richText = new HtmlEditorProvider(box);
            ChooseMode = true;
            ChooseRender = true;
            DefaultMode = "RICH";
            Mode = "RICH";
            TextRenderMode = "Raw";
            HtmlEncode = true;
        }

        protected override void CreateChildControls()
        {
            Controls.Add(box);
            base.CreateChildControls();
        }

        protected override void OnInit(EventArgs e)
        {
            EnsureChildControls();
            base.OnInit(e);
        }

        public HtmlEditorProvider RichText
        {
            get { EnsureChildControls(); return richText; }
        }

        public string Text
        {
            get { EnsureChildControls(); return box.Text; }
            set { EnsureChildControls(); box.Text = value; }
        }

        /// <summary>
        /// These settings are only stored in this stub, and Text always comes from the one text
        /// area; DNN's TextEditor uses Mode and the related settings to choose between a rich
        /// editor and a plain text box and to decide how Text is encoded.
        /// </summary>
        public bool ChooseMode { get; set; }
        public bool ChooseRender { get; set; }
        public string DefaultMode { get; set; }
        public string Mode { get; set; }
        public string TextRenderMode { get; set; }
        public bool HtmlEncode { get; set; }

        public Unit Width
        {
            get { return box.Width; }
            set { box.Width = value; }
        }

        public Unit Height
        {
            get { return box.Height; }
            set { box.Height = value; }
        }
    }

    /// <summary>A link picker: a text box holding the URL (or tab id) that is posted back.</summary>
    public class UrlControl : UserControlBase
    {
        private readonly TextBox box = new TextBox { ID = "Url" };

        protected override void CreateChildControls()
        {
            Controls.Add(box);
            base.CreateChildControls();
        }

        protected override void OnInit(EventArgs e)
        {
            EnsureChildControls();
            base.OnInit(e);
        }

        public string Url
        {
            get { EnsureChildControls(); return box.Text; }
            set { EnsureChildControls(); box.Text = value; }
        }

        /// <summary>
        /// These flags and Required are only stored in this stub, and Url is whatever was typed
        /// into the one text box; DNN's UrlControl uses the Show flags to offer pickers for pages,
        /// URLs and files.
        /// </summary>
        public bool Required { get; set; }
        public bool ShowTabs { get; set; } = true;
        public bool ShowUrls { get; set; } = true;
        public bool ShowFiles { get; set; }
        public string Width { get; set; }
    }
}

namespace DotNetNuke.UI.WebControls
{
    /// <summary>A text CAPTCHA: shows a code kept in the session and checks the code typed back.</summary>
    public class CaptchaControl : WebControl, IPostBackDataHandler
    {
        private string typed;

        private string SessionKey
        {
            get { return "Captcha:" + UniqueID; }
        }

        public string CaptchaCode
        {
            get
            {
                var session = HttpContext.Current == null ? null : HttpContext.Current.Session;
                if (session == null) return null;
                if (session[SessionKey] == null)
                {
                    var bytes = new byte[6];
                    using (var random = RandomNumberGenerator.Create()) random.GetBytes(bytes);
                    session[SessionKey] = new string(bytes.Select(b => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[b % 32]).ToArray());
                }
                return (string)session[SessionKey];
            }
        }

        public bool IsValid
        {
            get
            {
                string code = CaptchaCode;
                bool valid = code != null && string.Equals(typed, code, StringComparison.OrdinalIgnoreCase);
                if (valid && HttpContext.Current.Session != null) HttpContext.Current.Session.Remove(SessionKey);
                return valid;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null) Page.RegisterRequiresPostBack(this);
        }

        public bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            typed = postCollection[UniqueID];
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }

        /// <summary>
        /// The code is written as plain text in a span in this stub, whereas DNN's CaptchaControl
        /// draws it as an image.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "dnnCaptcha");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write(HttpUtility.HtmlEncode(CaptchaCode));
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }
    }
}

namespace DotNetNuke.UI.Utilities
{
    /// <summary>Marks a control whose [ControlMethod] methods the client may call; the type name is the full type.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ControlMethodClassAttribute : Attribute
    {
        public ControlMethodClassAttribute()
        {
        }

        public ControlMethodClassAttribute(string fullTypeName)
        {
            FullTypeName = fullTypeName;
        }

        public string FullTypeName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ControlMethodAttribute : Attribute
    {
    }

    /// <summary>Client callbacks to a control's [ControlMethod] methods: the page posts
    /// __DNNCAPISCI (control id), __DNNCAPISCM (method) and __DNNCAPISCP (arguments, '|'-separated);
    /// RegisterControlMethods runs the call and answers with the result as text.</summary>
    public class ClientAPI
    {
        public const string PageNumberKey = "PageNumber";

        public static void RegisterControlMethods(Control control)
        {
            var context = HttpContext.Current;
            if (control == null || context == null) return;
            var request = context.Request;
            string target = request.Form["__DNNCAPISCI"], methodName = request.Form["__DNNCAPISCM"];
            if (string.IsNullOrEmpty(methodName) || !(string.Equals(target, control.ClientID) || string.Equals(target, control.UniqueID))) return;
            var method = control.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == methodName && m.GetCustomAttributes(typeof(ControlMethodAttribute), true).Any());
            if (method == null) return;
            string packed = request.Form["__DNNCAPISCP"] ?? string.Empty;
            var parameters = method.GetParameters();
            var values = packed.Length == 0 ? new string[0] : packed.Split('|');
            var args = parameters.Select((p, i) => i < values.Length ? Convert.ChangeType(HttpUtility.UrlDecode(values[i]), p.ParameterType, System.Globalization.CultureInfo.InvariantCulture) : null).ToArray();
            object result = method.Invoke(control, args);
            context.Response.Clear();
            context.Response.ContentType = "text/plain";
            context.Response.Write(result == null ? string.Empty : Convert.ToString(result, System.Globalization.CultureInfo.InvariantCulture));
            // Sent and ended without Response.End's thread abort, which Mono may raise again in the thread's next request.
            context.Response.Flush();
            context.Response.SuppressContent = true;
            context.ApplicationInstance.CompleteRequest();
        }
    }
}

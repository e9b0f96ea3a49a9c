using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.IO;
using System.Linq;
using System.Transactions;
using System.Web.UI;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;

using DotNetNuke.Common.Utilities;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// The portal-wide lists the catalog controllers keep in the DNN cache. Each list is read once
    /// per portal with an untracked context, so the entities in it are detached and shared by all
    /// requests; the controllers' RemoveCache drops the lists after a change.
    /// </summary>
    internal static class CatalogCache
    {
        private const string Prefix = "Fenrotor.Business.Fenrotor.SolmeTec.Catalog.";

        internal static List<T> GetList<T>(string name, int portalID, Func<DataContext, IEnumerable<T>> load)
        {
            string key = Prefix + name + "-" + portalID;
            var list = Global.DataCacheActive ? DataCache.GetCache<List<T>>(key) : null;

            if (list == null)
            {
                using (new TransactionScope(TransactionScopeOption.Suppress))
                using (var dataContext = new DataContextManager().GetDataContext(false))
                {
                    list = load(dataContext).ToList();
                }

                if (Global.DataCacheActive)
                    DataCache.SetCache(key, list);
            }

            return list;
        }

        internal static void Remove(int portalID, params string[] names)
        {
            foreach (var name in names)
                DataCache.RemoveCache(Prefix + name + "-" + portalID);
        }
    }

    /// <summary>
    /// A pricing or availability rule stored as XML on a variant, product or promotion:
    /// <c>&lt;rule type="xslt"&gt;&lt;xsl:stylesheet .../&gt;&lt;/rule&gt;</c> transforms the rule input
    /// into the result, <c>&lt;rule type="data"&gt;&lt;formula sourceType=".." adjustmentType=".."&gt;..&lt;/formula&gt;&lt;/rule&gt;</c>
    /// holds a price formula that SalesPromotionController reads. A bare stylesheet counts as xslt.
    /// </summary>
    [Serializable]
    public class Rule
    {
        [NonSerialized]
        private XslCompiledTransform transform;

        public Rule(XElement rule)
        {
            if (rule == null)
                throw new ArgumentNullException("rule");

            var type = (string)rule.Attribute("type");
            this.Type = string.Equals(type, "data", StringComparison.OrdinalIgnoreCase) ? RuleType.Data : RuleType.Xslt;
            this.Formula = rule.Name.LocalName == "stylesheet" || rule.Name.LocalName == "transform" ? rule : (rule.Elements().FirstOrDefault() ?? rule);
        }

        public RuleType Type { get; private set; }

        /// <summary>
        /// The stylesheet (xslt) or the formula element (data).
        /// </summary>
        public XElement Formula { get; private set; }

        public XElement DataFormula
        {
            get { return this.Type == RuleType.Data ? this.Formula : null; }
        }

        /// <summary>
        /// Runs the stylesheet on the input; a data rule has nothing to run and returns the input.
        /// </summary>
        public XDocument Transform(XElement input)
        {
            if (this.Type == RuleType.Data)
                return new XDocument(new XElement(input));

            if (this.transform == null)
            {
                var t = new XslCompiledTransform();
                using (var reader = this.Formula.CreateReader())
                    t.Load(reader);
                this.transform = t;
            }

            var output = new XDocument();
            using (var writer = output.CreateWriter())
            using (var reader = input.CreateReader())
                this.transform.Transform(reader, writer);
            return output;
        }

        /// <summary>
        /// True unless the rule's output says false: the text of the result is "false" or "0".
        /// No rule means available.
        /// </summary>
        internal static bool Evaluate(XElement rule, XElement input)
        {
            if (rule == null || !rule.HasElements)
                return true;

            var output = new Rule(rule).Transform(input);
            var value = output.Root == null ? "" : output.Root.Value.Trim();
            return !(value.Equals("false", StringComparison.OrdinalIgnoreCase) || value == "0");
        }
    }

    /// <summary>
    /// The code in a DynamicFormCode column: <c>&lt;code type="html|userControl|dynamicForm|inherit|..."&gt;content&lt;/code&gt;</c>.
    /// An empty column means no code; the content of a user control is its path.
    /// </summary>
    public class Code
    {
        /// <summary>
        /// The code kept as text (Configuration.CheckoutDynamicFormCode); empty text means no code.
        /// </summary>
        public Code(string code) : this(string.IsNullOrWhiteSpace(code) ? null : XElement.Parse(code))
        {
        }

        public Code(XElement code)
        {
            this.Element = code;
            CodeType type = CodeType.None;
            var typeName = code == null ? null : (string)code.Attribute("type");
            if (!string.IsNullOrEmpty(typeName))
                Enum.TryParse(typeName, true, out type);
            this.Type = type;
        }

        public XElement Element { get; private set; }

        public CodeType Type { get; private set; }

        public string Content
        {
            get { return this.Element == null ? null : (this.Element.HasElements ? string.Concat(this.Element.Nodes()) : this.Element.Value); }
        }

        /// <summary>
        /// The control the code shows on the page: a loaded user control, or the html as a literal;
        /// null for the other kinds. Validators in a loaded control join the given validation group.
        /// </summary>
        public Control RenderWebControl(Page page, string controlValidationGroup)
        {
            switch (this.Type)
            {
                case CodeType.UserControl:
                    var control = page.LoadControl(this.Content.Trim());
                    if (!string.IsNullOrEmpty(controlValidationGroup))
                        SetValidationGroup(control, controlValidationGroup);
                    return control;
                case CodeType.Html:
                    return new LiteralControl(this.Content);
                default:
                    return null;
            }
        }

        private static void SetValidationGroup(Control control, string validationGroup)
        {
            var validator = control as System.Web.UI.WebControls.BaseValidator;
            if (validator != null)
                validator.ValidationGroup = validationGroup;
            foreach (Control child in control.Controls)
                SetValidationGroup(child, validationGroup);
        }
    }

    /// <summary>
    /// One option of a variant with its group, as the product page lists them.
    /// </summary>
    public class ProductVariantOptionView
    {
        public int ProductVariantOptionID { get; set; }
        public int ProductVariantID { get; set; }
        public int ProductVariantGroupOptionID { get; set; }
        public int ProductVariantGroupID { get; set; }
        public string Name { get; set; }
        public int DisplayOrder { get; set; }
        public XElement ProductVariantGroupName { get; set; }
        public XElement LocalizedProductVariantGroupName { get { return this.ProductVariantGroupName; } }
        public XElement ProductVariantGroupHelpText { get; set; }
        public int ProductVariantGroupDisplayOrder { get; set; }
        public int ProductVariantGroupFieldType { get; set; }
        public ProductVariant ProductVariant { get; set; }
        public ProductVariantGroupOption ProductVariantGroupOption { get; set; }
        public ProductVariantOption ProductVariantOption { get; set; }
        public ProductVariantGroup ProductVariantGroup { get; set; }
        public XElement ProductVariantGroupOptionName { get { return this.ProductVariantGroupOption != null ? this.ProductVariantGroupOption.Name : null; } }
        public int ProductVariantGroupOptionDisplayOrder { get { return this.DisplayOrder; } }
        public int ProductID { get { return this.ProductVariant != null ? this.ProductVariant.ProductID : 0; } }
        /// <summary>Whether the option's variant is published; unknown (null) without a variant.</summary>
        public bool? Available { get { return this.ProductVariant == null ? (bool?)null : this.ProductVariant.Published; } }

        public bool ExistsByVariantIDAndGroupID(int productVariantID, int productVariantGroupID)
        {
            return this.ProductVariantID == productVariantID && this.ProductVariantGroupID == productVariantGroupID;
        }

        public bool ExistsByVariantIDAndOptionID(int productVariantID, int productVariantOptionID)
        {
            return this.ProductVariantID == productVariantID && this.ProductVariantOptionID == productVariantOptionID;
        }

        /// <summary>
        /// Whether this option is one of the group and its variant carries every selected option
        /// of the other groups (of all groups when includeGroup is set), so choosing it keeps the
        /// other selections.
        /// </summary>
        public bool ContainsSelectedProductVariantOptions(IEnumerable<ProductVariantOptionView> selected, int productVariantGroupID, bool includeGroup)
        {
            if (this.ProductVariantGroupID != productVariantGroupID || this.ProductVariant == null)
                return false;
            var variantOptionIDs = this.ProductVariant.ProductVariantOptions.Select(o => o.ProductVariantGroupOptionID).ToList();
            return selected.Where(s => includeGroup || s.ProductVariantGroupID != productVariantGroupID).All(s => variantOptionIDs.Contains(s.ProductVariantGroupOptionID));
        }
    }

    /// <summary>
    /// An attribute value with its definition, group and choices, as the filter and comparison
    /// screens show them.
    /// </summary>
    public class ProductAttributeView
    {
        public ProductAttribute ProductAttribute { get; set; }
        public ProductAttributeDefinition ProductAttributeDefinition { get; set; }
        public ProductAttributeGroup ProductAttributeGroup { get; set; }
        public List<ProductAttributeDefinitionSelection> ProductAttributeDefinitionSelections { get; set; }

        /// <summary>
        /// The value as the product page shows it: the texts of the chosen selections (SelectionValue
        /// holds their IDs as "|12|15|"), else the text, number or yes/no value.
        /// </summary>
        public string DisplayValue
        {
            get
            {
                var a = this.ProductAttribute;
                if (a.SelectionValue != null && this.ProductAttributeDefinitionSelections != null)
                    return string.Join(", ", this.ProductAttributeDefinitionSelections.Where(s => a.SelectionValue.Split('|').Contains(s.ProductAttributeDefinitionSelectionID.ToString())).Select(s => global::Fenrotor.Data.Dnn.ContentLocale.GetValue(s.Text)));
                if (a.StringValue != null)
                    return global::Fenrotor.Data.Dnn.ContentLocale.GetValue(a.StringValue);
                return a.DecimalValue?.ToString() ?? a.IntegerValue?.ToString() ?? a.BooleanValue?.ToString() ?? string.Empty;
            }
        }
    }
}

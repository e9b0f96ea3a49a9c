namespace Fenrotor.Dnn.SolmeTec.Properties {
    // The Storefront_Display_QuickOrder_* and Core_Global_* names that QuickOrder/Standard3 reads,
    // with the plain values its sibling templates write out.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/")]
        public string Core_Global_ApplicationPath {
            get {
                return ((string)(this["Core_Global_ApplicationPath"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("=")]
        public string Core_Global_EqualsSymbol {
            get {
                return ((string)(this["Core_Global_EqualsSymbol"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Portals/")]
        public string Core_Global_UploadDirectory {
            get {
                return ((string)(this["Core_Global_UploadDirectory"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("[multicheckbox]")]
        public string Storefront_Display_QuickOrder_Standard_Display_CheckboxListName {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_CheckboxListName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AlternateText")]
        public string Storefront_Display_QuickOrder_Standard_Display_Column_AlternateText {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_Column_AlternateText"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CombinedAmountText")]
        public string Storefront_Display_QuickOrder_Standard_Display_Column_CombinedAmountText {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_Column_CombinedAmountText"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CombinedPriceText")]
        public string Storefront_Display_QuickOrder_Standard_Display_Column_CombinedPriceText {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_Column_CombinedPriceText"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ComponentProductNames")]
        public string Storefront_Display_QuickOrder_Standard_Display_Column_ComponentProductNames {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_Column_ComponentProductNames"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DynamicFormXml")]
        public string Storefront_Display_QuickOrder_Standard_Display_Column_DynamicFormXml {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_Column_DynamicFormXml"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ImageURL")]
        public string Storefront_Display_QuickOrder_Standard_Display_Column_ImageURL {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_Column_ImageURL"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ImageVisible")]
        public string Storefront_Display_QuickOrder_Standard_Display_Column_ImageVisible {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_Column_ImageVisible"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ProductName")]
        public string Storefront_Display_QuickOrder_Standard_Display_Column_ProductName {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_Column_ProductName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ProductNavigateUrl")]
        public string Storefront_Display_QuickOrder_Standard_Display_Column_ProductNavigateUrl {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_Column_ProductNavigateUrl"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Quantity")]
        public string Storefront_Display_QuickOrder_Standard_Display_Column_Quantity {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_Column_Quantity"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("QuantityVisible")]
        public string Storefront_Display_QuickOrder_Standard_Display_Column_QuantityVisible {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_Column_QuantityVisible"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SKU")]
        public string Storefront_Display_QuickOrder_Standard_Display_Column_SKU {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_Column_SKU"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SalesOrderDetailID")]
        public string Storefront_Display_QuickOrder_Standard_Display_Column_SalesOrderDetailID {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_Column_SalesOrderDetailID"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ThumbnailWidth")]
        public string Storefront_Display_QuickOrder_Standard_Display_Column_ThumbnailWidth {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_Column_ThumbnailWidth"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Storefront_Display_QuickOrder_Standard_Display_ComponentMarkup_BulletClose1 {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_ComponentMarkup_BulletClose1"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<br />")]
        public string Storefront_Display_QuickOrder_Standard_Display_ComponentMarkup_BulletOpen {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_ComponentMarkup_BulletOpen"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Storefront_Display_QuickOrder_Standard_Display_ComponentMarkup_QuantityClose {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_ComponentMarkup_QuantityClose"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<br />")]
        public string Storefront_Display_QuickOrder_Standard_Display_ComponentMarkup_QuantityOpen {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_ComponentMarkup_QuantityOpen"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/")]
        public string Storefront_Display_QuickOrder_Standard_Display_ConfigDirectory {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_ConfigDirectory"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<br />")]
        public string Storefront_Display_QuickOrder_Standard_Display_Delimiter {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_Delimiter"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("[fileuploader]")]
        public string Storefront_Display_QuickOrder_Standard_Display_ImageUploadDateStamp {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_ImageUploadDateStamp"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("[dropdownlist]")]
        public string Storefront_Display_QuickOrder_Standard_Display_ListName {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_ListName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("formName")]
        public string Storefront_Display_QuickOrder_Standard_Display_NameKey {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_NameKey"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("_")]
        public string Storefront_Display_QuickOrder_Standard_Display_ParamNameSeparator {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_ParamNameSeparator"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(" ")]
        public string Storefront_Display_QuickOrder_Standard_Display_ParamNameSeparatorReplacement {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_ParamNameSeparatorReplacement"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(":")]
        public string Storefront_Display_QuickOrder_Standard_Display_ParameterMarkup_L1_Close {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_ParameterMarkup_L1_Close"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<br />")]
        public string Storefront_Display_QuickOrder_Standard_Display_ParameterMarkup_L1_Open {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_ParameterMarkup_L1_Open"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Storefront_Display_QuickOrder_Standard_Display_ParameterMarkup_L2_Close {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_ParameterMarkup_L2_Close"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<br />- ")]
        public string Storefront_Display_QuickOrder_Standard_Display_ParameterMarkup_L2_Open {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_ParameterMarkup_L2_Open"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("[fieldset]")]
        public string Storefront_Display_QuickOrder_Standard_Display_ParamsPrefix {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_ParamsPrefix"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Strike")]
        public string Storefront_Display_QuickOrder_Standard_Display_PriceCSSClass {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_PriceCSSClass"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(": ")]
        public string Storefront_Display_QuickOrder_Standard_Display_ProductNameSeparator {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_ProductNameSeparator"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ProductPartialSearch")]
        public string Storefront_Display_QuickOrder_Standard_Display_ProductPartialSearch {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_ProductPartialSearch"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(" - ")]
        public string Storefront_Display_QuickOrder_Standard_Display_ProductSKU {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_ProductSKU"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("QuantityDnnNumericTextBox")]
        public string Storefront_Display_QuickOrder_Standard_Display_QuantityControl {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_QuantityControl"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("[radiobuttonlist]")]
        public string Storefront_Display_QuickOrder_Standard_Display_RadingButtonListName {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_RadingButtonListName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(" NoPrice")]
        public string Storefront_Display_QuickOrder_Standard_Display_RetailPriceCSSClass {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_RetailPriceCSSClass"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Strike")]
        public string Storefront_Display_QuickOrder_Standard_Display_SalePriceCSSClass {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_SalePriceCSSClass"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(" Strike")]
        public string Storefront_Display_QuickOrder_Standard_Display_SalePriceStyle {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_SalePriceStyle"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("[richtextbox]")]
        public string Storefront_Display_QuickOrder_Standard_Display_TextAreaName {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_TextAreaName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("[textbox]")]
        public string Storefront_Display_QuickOrder_Standard_Display_TextBoxName {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_TextBoxName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("values")]
        public string Storefront_Display_QuickOrder_Standard_Display_XMLNamespace {
            get {
                return ((string)(this["Storefront_Display_QuickOrder_Standard_Display_XMLNamespace"]));
            }
        }
    }
}

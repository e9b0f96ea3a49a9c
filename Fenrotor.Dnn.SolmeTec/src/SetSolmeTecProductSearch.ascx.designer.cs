namespace Fenrotor.Dnn.SolmeTec {
    
    
    /// <summary>
    /// SetSolmeTecProductSearch class.
    /// </summary>
    /// <remarks>
    /// </remarks>
    public partial class SetSolmeTecProductSearch {
        
        /// <summary>
        /// MessagePlaceHolder control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
        
        /// <summary>
        /// OverrideDisplayTemplateLabelControl control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::DotNetNuke.UI.UserControls.LabelControl OverrideDisplayTemplateLabelControl;
        
        /// <summary>
        /// DisplayTemplateDropDownList control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Fenrotor.Dnn.SolmeTec.DisplayTemplateDropDownListControl DisplayTemplateDropDownList;
    }
}

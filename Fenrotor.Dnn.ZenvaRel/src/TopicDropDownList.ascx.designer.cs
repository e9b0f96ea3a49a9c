namespace Fenrotor.Dnn.ZenvaRel
{
    public partial class TopicDropDownListControl
    {
        protected global::System.Web.UI.WebControls.DropDownList TopicDropDownList;
    }
}

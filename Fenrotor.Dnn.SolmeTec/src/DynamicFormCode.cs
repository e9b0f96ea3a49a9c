using System.Linq;
using System.Xml.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Web.UI.DynamicControls;

namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// A product's or variant's DynamicFormCode column; for the dynamic-form kind it also holds the
    /// form its fields element describes.
    /// </summary>
    public class DynamicFormCode : Code
    {
        public DynamicFormCode(XElement code) : base(code)
        {
            if (this.Type == CodeType.DynamicForm && code.HasElements)
                this.DynamicForm = new DynamicForm(code.Elements().First());
        }

        public DynamicForm DynamicForm { get; private set; }
    }
}

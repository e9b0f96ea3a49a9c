using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace Fenrotor.Gateway.Princeton.CardConnectService {
[System.Serializable()]
[System.Diagnostics.DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://soapv1.ws.cconnect.pps/")]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(vector))]
public abstract class abstractList : abstractCollection {
}
}

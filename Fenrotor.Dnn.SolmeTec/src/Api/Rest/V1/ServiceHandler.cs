/*
 * Finds a child XML element by name, or takes the first child node when no name is given.
 */
using System.Xml.Linq;

namespace Fenrotor.Dnn.SolmeTec.Api.Rest.V1
{
    public partial class ServiceHandler : ServiceHandlerBase
    {
        private XElement GetChildElement(XElement element, XName name)
        {
            if (element == null)
            {
                return null;
            }

            if (name == null)
            {
                // An element with no child nodes gives null; a first node that is not an element
                // makes this cast throw.
                return (XElement)element.FirstNode;
            }

            return element.Element(name);
        }
    }
}

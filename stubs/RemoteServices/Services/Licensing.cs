// Stands in for the licence activation server that 080's LicenseSetControl posts
// <request><service>ActivateLicense</service>...</request> to: it always refuses.
namespace RemoteServices.Services
{
    using System.Xml.Linq;

    public sealed class Licensing : Service
    {
        protected override string[] Hosts => new[] { "licensing.example", "activation.example" };

        public override int Order => 100;

        public override bool Handles(Request request)
        {
            return base.Handles(request) || request.Body.Contains("<service>ActivateLicense</service>");
        }

        public override Response Answer(Request request)
        {
            return Response.Xml(new XElement("response",
                new XElement("code", "4000"),
                new XElement("message", "Activation refused: this licence cannot be activated.")).ToString());
        }
    }
}

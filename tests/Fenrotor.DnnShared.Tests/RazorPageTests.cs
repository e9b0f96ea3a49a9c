using System;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Text;
using System.Web;
using Fenrotor.Web.Mvc.Dnn.Helpers;
using Fenrotor.Web.Mvc.Dnn.RazorPages;
using Xunit;

namespace Fenrotor.DnnShared.Tests
{
    /// <summary>Razor pages on DNN (Fenrotor.Web.Mvc.Dnn): handler dispatch, binding, validation and URLs. (Temp data writes a cookie, which Mono makes
    /// only inside a hosted application.)</summary>
    public class RazorPageTests
    {
        public class Address
        {
            [BindProperty] public string City { get; set; }
        }

        public class OrderModel : PageModel
        {
            public string Called;

            [BindProperty, Required] public string Name { get; set; }
            [BindProperty, Range(1, 99)] public int Quantity { get; set; }
            [BindProperty] public Address Shipping { get; set; }
            public string Secret { get; set; }

            public override void OnGet() { Called = "OnGet"; }
            public void OnPostSave(string note) { Called = "OnPostSave:" + note; }
            public void OnPostJson([FromBody] Address address) { Called = "OnPostJson:" + address.City; }
        }

        public class OrderPage : DotNetNukeRazorPage<OrderModel>
        {
            public override void Execute() { }
            public OrderModel Run() { InitializePage(); return Model; }
        }

        private class Request : HttpRequestBase
        {
            public NameValueCollection PostedForm = new NameValueCollection(), PostedHeaders = new NameValueCollection();
            public string Method = "POST", Body = "";
            public override string HttpMethod { get { return Method; } }
            public override NameValueCollection Form { get { return PostedForm; } }
            public override NameValueCollection Headers { get { return PostedHeaders; } }
            public override string this[string key] { get { return PostedForm[key]; } }
            public override Stream InputStream { get { return new MemoryStream(Encoding.UTF8.GetBytes(Body)); } }
            public override Encoding ContentEncoding { get { return Encoding.UTF8; } }
        }

        private class Context : HttpContextBase
        {
            public Request Posted = new Request();
            public override HttpRequestBase Request { get { return Posted; } }
        }

        private static OrderModel Run(Action<Request> request)
        {
            Web.Request("http://127.0.0.1/Default.aspx?tabid=1");
            var context = new Context();
            request(context.Posted);
            return new OrderPage { Context = context }.Run();
        }

        [Fact]
        public void GetRunsOnGetAndPostRunsTheNamedHandler()
        {
            Assert.Equal("OnGet", Run(r => r.Method = "GET").Called);

            var posted = Run(r => r.PostedForm.Add(new NameValueCollection { { "__EVENTARGUMENT", "Save" }, { "note", "gift" }, { "Name", "Ann" } }));
            Assert.Equal("OnPostSave:gift", posted.Called);

            var json = Run(r => { r.PostedHeaders["Handler"] = "Json"; r.Body = "{\"City\":\"Paris\"}"; });
            Assert.Equal("OnPostJson:Paris", json.Called);
        }

        [Fact]
        public void FormBindsOnlyBindPropertiesAndValidatesTheModel()
        {
            var model = Run(r => r.PostedForm.Add(new NameValueCollection { { "Quantity", "3" }, { "Shipping.City", "Paris" }, { "Secret", "x" } }));

            Assert.Equal(3, model.Quantity);
            Assert.Equal("Paris", model.Shipping.City);
            Assert.Null(model.Secret);
            Assert.False(model.ModelState.IsValid);
            Assert.Single(model.ModelState.Values);
            Assert.False(Run(r => r.PostedForm.Add(new NameValueCollection { { "Name", "Ann" }, { "Quantity", "0" } })).ModelState.IsValid);
        }

        [Fact]
        public void UrlHelperEncodesAndNavigatesWithoutTabAndLanguage()
        {
            Web.Request("http://127.0.0.1/Default.aspx?tabid=1");
            Assert.Equal("a+b%26c", new DotNetNuke.Web.Razor.Helpers.UrlHelper(null).Encode("a b&c"));

            var url = new DotNetNuke.Web.Razor.Helpers.UrlHelper(null).NavigateUrl(new NameValueCollection { { "tabid", "5" }, { "language", "fr-FR" }, { "q", "red shoes" } });
            Assert.Contains("q=red+shoes", url);
            Assert.DoesNotContain("language", url);
        }
    }
}

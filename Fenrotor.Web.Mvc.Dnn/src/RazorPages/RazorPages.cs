/*
 * A small Razor Pages style layer on top of DNN Razor pages. DotNetNukeRazorPage creates a fresh
 * PageModel on every request, publishes the DNN, HTML and URL helpers through HttpContext.Items so
 * the model's lazy properties can pick them up, and then either calls OnGet or dispatches a POST
 * to a public OnPost{name} method. The name comes from a Handler request header, whose handlers
 * take no arguments or one JSON body, or else from __EVENTARGUMENT, in which case form fields are
 * first bound onto [BindProperty] properties and the model is validated into ModelState.
 * TempDataDictionary keeps values across requests in a cookie and drops each one once it is read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Web.Razor;
using DotNetNuke.Web.Razor.Helpers;
using Newtonsoft.Json;

namespace Fenrotor.Web.Mvc.Dnn.RazorPages
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class ViewStateProperty : Attribute
    {
        public ViewStateProperty() { }
    }

    /// <summary>
    /// Marks the single parameter of a Handler-header POST handler; InitializePage then fills it by
    /// deserializing the whole request body as JSON.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
    public class FromBody : Attribute
    {
        public FromBody() { }
    }

    /// <summary>
    /// Marks properties the form binder may set or walk through; every segment of a dotted form key
    /// must land on a property carrying it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class BindProperty : Attribute
    {
        public BindProperty() { }
    }

    public class ModelError
    {
        public Exception Exception { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Filled by PageModel.TryValidateModel: IsValid mirrors its return value and Values holds one
    /// entry per failed validation, each with a single message and no property name.
    /// </summary>
    public class ModelStateDictionary
    {
        public ModelStateDictionary()
        {
            Values = new List<ModelStateEntry>();
        }

        public bool IsValid { get; set; }
        public List<ModelStateEntry> Values {get; set; }
    }

    public class ModelStateEntry 
    {
        public ModelStateEntry()
        {
            Errors = new List<ModelError>();
        }

        public List<ModelError> Errors { get; set; }
    }

    public class PageModel
    {
        /// <summary>
        /// The three helper fields are cached on first read from HttpContext.Items, which
        /// DotNetNukeRazorPage.InitializePage fills before constructing the model.
        /// </summary>
        private DnnHelper dnn;
        private HtmlHelper html;
        private UrlHelper url;
 
        public PageModel()
        {
            ModelState = new ModelStateDictionary();
            // TempData reads its cookie here, so a model can only be constructed while
            // HttpContext.Current is set.
            TempData = new TempDataDictionary();
        }

        /// <summary>
        /// Called by InitializePage for every non-POST request; POSTs never reach it.
        /// </summary>
        public virtual void OnGet()
        {
            
        }

        public ModelStateDictionary ModelState { get; set; }
        public TempDataDictionary TempData { get; set; }

        public HttpRequest Request
        {
            get
            {
                return HttpContext.Current.Request;
            }
        }

        public HttpResponse Response
        {
            get
            {
                return HttpContext.Current.Response;
            }
        }

        protected internal DnnHelper Dnn
        {
            get
            {
                if (dnn == null)
                {
                    dnn = (DnnHelper)HttpContext.Current.Items["DnnHelper"];
                }

                return dnn;
            }
        }

        protected internal HtmlHelper Html
        {
            get
            {
                if (html == null)
                {
                    html = (HtmlHelper)HttpContext.Current.Items["HtmlHelper"];
                }

                return html;
            }
        }

        protected internal UrlHelper Url
        {
            get
            {
                if (url == null)
                {
                    url = (UrlHelper)HttpContext.Current.Items["UrlHelper"];
                }

                return url;
            }
        }

        /// <summary>
        /// Validates the whole object graph reachable from model and replaces ModelState with the
        /// outcome; each call starts a fresh visited list, so objects checked in an earlier call
        /// are checked again.
        /// </summary>
        public bool TryValidateModel(object model)
        {
            var context = new ValidationContext(model, serviceProvider: null, items: null);
            var results = new List<ValidationResult>();
            var valid = TryValidateObjectRecursive(model, results, new List<object>());

            // Add validation errors to the ModelState
            ModelState.IsValid = valid;
            // Clearing first keeps errors from an earlier call on the same model from lingering.
            ModelState.Values.Clear();

            foreach (var result in results)
            {
                var modelError = new ModelStateEntry();
                var error = new ModelError();
                error.ErrorMessage = result.ErrorMessage;
                modelError.Errors.Add(error);

                ModelState.Values.Add(modelError);
            }

            return valid;
        }

        /// <summary>
        /// Property-level attributes are checked here because validateAllProperties is true.
        /// Nested objects are visited only through reference-type properties that carry a
        /// ValidationAttribute. The visited list stops cycles from recursing forever.
        /// </summary>
        private bool TryValidateObjectRecursive(object obj, List<ValidationResult> results, List<object> validatedObjects)
        {
            // List.Contains compares with Equals, so a type that overrides Equals counts as
            // visited when an equal but distinct object was already seen.
            if (validatedObjects.Contains(obj))
            {
                return true;
            }

            validatedObjects.Add(obj);

            var context = new ValidationContext(obj, serviceProvider: null, items: null);
            // Results are appended to the shared list, so messages from all visited objects
            // accumulate in one place.
            Validator.TryValidateObject(obj, context, results, validateAllProperties: true);

            // Indexers are excluded because GetValue without index arguments cannot read them.
            foreach (var property in obj.GetType().GetProperties().Where(prop => prop.CanRead && prop.GetIndexParameters().Length == 0))
            {
                // Structs and nullable value types are skipped too since IsValueType covers them;
                // a collection-typed property is visited as one object and its items are not
                // enumerated.
                if (!property.PropertyType.IsValueType && 
                    !property.PropertyType.IsPrimitive &&
                    property.PropertyType != typeof(string) && 
                    property.PropertyType != typeof(decimal) && 
                    property.PropertyType != typeof(DateTime) && 
                    property.PropertyType != typeof(DateTimeOffset) && 
                    property.PropertyType != typeof(TimeSpan) && 
                    property.PropertyType != typeof(Guid) && 
                    Attribute.IsDefined(property, typeof(ValidationAttribute)))
                {
                    var value = property.GetValue(obj);
                    if (value != null)
                    {
                        TryValidateObjectRecursive(value, results, validatedObjects);
                    }
                }
            }

            // This also counts results gathered before this call, so a nested failure makes every
            // enclosing call, up to the top-level one, return false.
            return results.Count == 0;
        }
    }

    /// <summary>
    /// The TModel constraint needs a public parameterless constructor because a new model is built
    /// on every request.
    /// </summary>
    public abstract class DotNetNukeRazorPage<TModel> : DotNetNukeWebPage<TModel> where TModel : PageModel, new()
    {
        protected override void InitializePage()
        {
            // Helpers are stored before the model is created so PageModel's Dnn, Html and Url
            // getters find them, even from the model's constructor.
            HttpContext.Current.Items["DnnHelper"] = Dnn;
            HttpContext.Current.Items["HtmlHelper"] = Html;
            HttpContext.Current.Items["UrlHelper"] = Url;
            Model = new TModel();

            if (IsPost)
            {
                Type modelType = Model.GetType();
                String handler = "";
                // Header-driven POSTs skip form binding and validation entirely; e.g. header
                // Handler: Save invokes OnPostSave.
                if (!String.IsNullOrEmpty(Request.Headers["Handler"]))
                {
                    handler = Request.Headers["Handler"];
                    MethodInfo method = modelType.GetMethod("OnPost" + handler);
                    if (method != null && method.IsPublic)
                    {
                        ParameterInfo[] parameters = method.GetParameters();

                        if (parameters.Length == 0)
                        {
                            method.Invoke(Model, null);
                            return;
                        }
                        else if (parameters.Length == 1 && Attribute.IsDefined(parameters[0], typeof(FromBody)))
                        {
                            // With one [FromBody] parameter the entire body is read in the
                            // request's content encoding and deserialized as JSON to the
                            // parameter's type; any other signature falls through and the request
                            // ends with neither a handler nor OnGet run.
                            String requestStreamString;

                            using (Stream requestStream = Request.InputStream)
                            {
                                using (StreamReader reader = new StreamReader(requestStream, Request.ContentEncoding))
                                {
                                    requestStreamString = reader.ReadToEnd();
                                }
                            }

                            object parameterObject = JsonConvert.DeserializeObject(requestStreamString, parameters[0].ParameterType, new JsonSerializerSettings());

                            method.Invoke(Model, new object[] { parameterObject });
                            return;
                        }
                    }

                    
                }
                else
                {
                    
                    // Request[...] searches query string, form, cookies and server variables; when
                    // absent it yields null and "OnPost" + null names plain OnPost, while "Delete"
                    // would name OnPostDelete.
                    handler = Request["__EVENTARGUMENT"];

                    // Each form key is a dotted property path from the model, e.g.
                    // Address.City=Oslo walks Address, creating it if null, then converts and sets
                    // City; every segment must be a public instance property marked [BindProperty]
                    // or the key is ignored.
                    foreach (string key in Request.Form.AllKeys)
                    {
                        try
                        {
                            // Form.AllKeys can hold a null key for a value posted without a name.
                            if (String.IsNullOrEmpty(key))
                            {
                                continue;
                            }

                            Type currentType = modelType;
                            object currentObject = Model;

                            var propertyNames = key.Split('.');
                            for (int i = 0; i < propertyNames.Length; ++i)
                            {
                                if (i == propertyNames.Length - 1)
                                {
                                    var prop = currentType.GetProperty(propertyNames[i], BindingFlags.Public | BindingFlags.Instance);
                                    if (prop == null || !Attribute.IsDefined(prop,typeof(BindProperty)))
                                    {
                                        break;
                                    }

                                    // Only simple types are converted from text; a complex leaf
                                    // property is left untouched.
                                    if (prop.PropertyType.IsValueType || 
                                        prop.PropertyType.IsPrimitive || 
                                        prop.PropertyType == typeof(String) || 
                                        prop.PropertyType == typeof(Decimal) || 
                                        prop.PropertyType == typeof(DateTime) || 
                                        prop.PropertyType == typeof(DateTimeOffset) || 
                                        prop.PropertyType == typeof(TimeSpan) || 
                                        prop.PropertyType == typeof(Guid))
                                    {
                                        // A value the converter rejects throws, and the catch
                                        // below skips just this key; objects created for earlier
                                        // segments stay on the model.
                                        object value = TypeDescriptor.GetConverter(prop.PropertyType).ConvertFromString(Request.Form[key]);
                                        prop.SetValue(currentObject, value);
                                    }   
                                }
                                else
                                {
                                    var prop = currentType.GetProperty(propertyNames[i], BindingFlags.Public | BindingFlags.Instance);
                                    if (prop == null || !Attribute.IsDefined(prop, typeof(BindProperty)))
                                    {
                                        break;
                                    }

                                    object nextObject = prop.GetValue(currentObject);
                                    if (nextObject == null)
                                    {
                                        // Needs a public parameterless constructor on the declared
                                        // property type; if creation fails the key is skipped by
                                        // the catch.
                                        nextObject = Activator.CreateInstance(prop.PropertyType);

                                        // Set the new object in the property
                                        prop.SetValue(currentObject, nextObject);
                                    }

                                    currentObject = nextObject;
                                    // Continue with the runtime type so a derived instance already
                                    // in the property is walked by its own properties.
                                    currentType = currentObject.GetType();
                                }


                            }
                        }
                        catch { }
                    }

                   // Validation runs after binding and before the handler, which can inspect
                   // ModelState; the result does not stop the handler from being called.
                   Model.TryValidateModel(Model);

                    MethodInfo method = modelType.GetMethod("OnPost" + handler);
                    if (method != null && method.IsPublic)
                    {
                        ParameterInfo[] parameters = method.GetParameters();

                        if (parameters.Length == 0)
                        {
                            method.Invoke(Model, null);
                            return;
                        }
                        else
                        {
                            List<Object> parameterObjects = new List<object>();

                            // Try to load each method parameter
                            foreach (var parameter in parameters)
                            {
                                // Parameters are filled by name from form fields, compared
                                // case-insensitively; a missing field supplies null, which
                                // reflection turns into the default value for a value-type
                                // parameter.
                                if (Request.Form.AllKeys.Contains(parameter.Name, StringComparer.CurrentCultureIgnoreCase))
                                {
                                    if (parameter.ParameterType.IsValueType ||
                                        parameter.ParameterType.IsPrimitive ||
                                        parameter.ParameterType == typeof(String) ||
                                        parameter.ParameterType == typeof(Decimal) ||
                                        parameter.ParameterType == typeof(DateTime) ||
                                        parameter.ParameterType == typeof(DateTimeOffset) ||
                                        parameter.ParameterType == typeof(TimeSpan) ||
                                        parameter.ParameterType == typeof(Guid))
                                    {
                                        // Simple types go through their TypeConverter, e.g. "42"
                                        // to int for an int parameter; a conversion failure is not
                                        // caught here and propagates out of InitializePage.
                                        object value = TypeDescriptor.GetConverter(parameter.ParameterType).ConvertFromString(Request.Form[parameter.Name]);
                                        parameterObjects.Add(value);
                                    }
                                    else
                                    {
                                        // Complex parameters expect their form field to hold JSON
                                        // for the parameter type.
                                        object parameterObject = JsonConvert.DeserializeObject(Request.Form[parameter.Name], parameter.ParameterType, new JsonSerializerSettings());
                                        parameterObjects.Add(parameterObject);
                                    }
                                }
                                else
                                {
                                    parameterObjects.Add(null);
                                }
                            }

                            method.Invoke(Model, parameterObjects.ToArray());
                            return;
                        }
                    }



                    
                }
            }
            else
            {
                Model.OnGet();
            }
        }
    }

    /// <summary>
    /// Holds values for the next request in the rvdtempdata cookie as key=value pairs joined by
    /// '&amp;', both parts URL-encoded and the value JSON; reading a key through the indexer
    /// consumes it while Peek leaves it.
    /// </summary>
    public class TempDataDictionary
    {
        private Dictionary<string, object> data = new Dictionary<string, object>();
        private List<string> keysToRemove = new List<string>();

        public TempDataDictionary()
        {
            if (HttpContext.Current.Request.Cookies["rvdtempdata"] != null)
            {
                foreach (var keyValue in HttpContext.Current.Request.Cookies["rvdtempdata"].Value.Split('&'))
                {
                    try 
                    {
                        var breakApart = keyValue.Split('=');
                        // Encoding escapes '=' and '&' inside keys and values, so valid pairs
                        // split into exactly two parts; the empty piece after the trailing '&'
                        // written by Save is skipped here.
                        if (breakApart.Length == 2)
                        {
                            // Deserialized without a target type, so objects and arrays come back
                            // as Json.NET tokens rather than their original types; entries that
                            // fail to parse are dropped by the catch.
                            data[HttpUtility.UrlDecode(breakApart[0])] = JsonConvert.DeserializeObject(HttpUtility.UrlDecode(breakApart[1])); 
                        }
                    } 
                    catch {}
                }
            }
        }

        public object this[string key]
        {
            // Read-once: a found key is removed and the cookie rewritten at once, so the value is
            // gone on later requests; a missing key returns null.
            get 
            { 
                object v = null;
                if (data.ContainsKey(key))
                {
                    v = data[key];
                    data.Remove(key);

                    Save();
                }

                return v;
            }
            set 
            {
                data[key] = value;

                Save();
            }
        }

        public object Peek(string key)
        {
            if (data.ContainsKey(key))
            {
                return data[key];
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the cookie from all current entries, e.g. {msg: "Saved"} becomes
        /// msg=%22Saved%22&amp;; a value that cannot be serialized is left out, and with no entries
        /// the cookie is written empty. The cookie gets no expiry, so it lasts for the browser
        /// session.
        /// </summary>
        private void Save()
        {
            NameValueCollection cookieColl = new NameValueCollection();
            string cookieString = "";
            foreach (string k in data.Keys)
            {
                try
                {
                    cookieString += HttpUtility.UrlEncode(k) + "=" + HttpUtility.UrlEncode(JsonConvert.SerializeObject(data[k])) + "&";
                }
                catch {}
            }

            HttpContext.Current.Response.SetCookie(new HttpCookie("rvdtempdata", cookieString));
        }
    }

}

// Stands in for RazorEngine 3.x (not served): Engine.Razor with IsTemplateCached, Run and
// RunCompile by template name, as the task scheduler's TaskRunner calls them. A template is parsed with
// System.Web.Razor (Microsoft.AspNet.Razor), compiled with CSharpCodeProvider into a class deriving
// from TemplateBase, cached under its name, and run with the model as `Model` (dynamic).
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Razor;
using System.Web.Razor.Generator;
using Microsoft.CSharp;
using RazorEngine.Templating;

namespace RazorEngine
{
    public static class Engine
    {
        private static readonly IRazorEngineService razor = new RazorEngineService();

        public static IRazorEngineService Razor { get { return razor; } }
    }
}

namespace RazorEngine.Templating
{
    public interface IRazorEngineService
    {
        bool IsTemplateCached(string name, Type modelType);

        string Run(string name, Type modelType = null, object model = null);

        string RunCompile(string templateSource, string name, Type modelType = null, object model = null);
    }

    /// <summary>One error of a template's compilation.</summary>
    public class RazorEngineCompilerError
    {
        public RazorEngineCompilerError(string errorText, string fileName, int line, int column, string errorNumber, bool isWarning)
        {
            ErrorText = errorText; FileName = fileName; Line = line; Column = column; ErrorNumber = errorNumber; IsWarning = isWarning;
        }

        public string ErrorText { get; private set; }
        public string FileName { get; private set; }
        public int Line { get; private set; }
        public int Column { get; private set; }
        public string ErrorNumber { get; private set; }
        public bool IsWarning { get; private set; }
    }

    public class TemplateCompilationException : Exception
    {
        public TemplateCompilationException(IEnumerable<RazorEngineCompilerError> errors, string sourceCode, string template)
            : base("Errors while compiling a Template: " + string.Join("; ", errors.Select(e => "[" + e.Line + "," + e.Column + "] " + e.ErrorNumber + ": " + e.ErrorText)))
        {
            CompilerErrors = new ReadOnlyCollection<RazorEngineCompilerError>(errors.ToList());
            SourceCode = sourceCode;
            Template = template;
        }

        public ReadOnlyCollection<RazorEngineCompilerError> CompilerErrors { get; private set; }
        public string SourceCode { get; private set; }
        public string Template { get; private set; }
    }

    public class InvalidOperationTemplateException : InvalidOperationException
    {
        public InvalidOperationTemplateException(string message) : base(message) { }
    }

    /// <summary>Base of compiled templates: writes literals as they are and values HTML-encoded.</summary>
    public abstract class TemplateBase
    {
        /// <summary>
        /// Only Model, Write, WriteLiteral and Raw are offered: RazorEngine's TemplateBase also
        /// gives ViewBag, Layout, Include and RenderSection, and a template that uses any of them
        /// fails to compile here.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();

        public dynamic Model { get; set; }

        public abstract void Execute();

        public void WriteLiteral(string literal) { output.Append(literal); }

        public void Write(object value)
        {
            if (value == null) return;
            var html = value as IHtmlString;
            output.Append(html != null ? html.ToHtmlString() : HttpUtility.HtmlEncode(value.ToString()));
        }

        public void WriteTo(TextWriter writer, object value)
        {
            if (value == null) return;
            var html = value as IHtmlString;
            writer.Write(html != null ? html.ToHtmlString() : HttpUtility.HtmlEncode(value.ToString()));
        }

        public void WriteLiteralTo(TextWriter writer, string literal) { writer.Write(literal); }

        public IHtmlString Raw(object value) { return new HtmlString(value == null ? "" : value.ToString()); }

        internal string Render()
        {
            output.Clear();
            Execute();
            return output.ToString();
        }
    }

    /// <summary>
    /// A model whose type cannot be reached by `dynamic` from the template's assembly (anonymous
    /// and other non-public types): its public properties are read by reflection.
    /// </summary>
    public class RazorDynamicObject : DynamicObject
    {
        private readonly object model;

        public RazorDynamicObject(object model) { this.model = model; }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            var property = model.GetType().GetProperty(binder.Name, BindingFlags.Public | BindingFlags.Instance | (binder.IgnoreCase ? BindingFlags.IgnoreCase : 0));
            if (property == null)
            {
                result = null;
                return false;
            }
            result = Wrap(property.GetValue(model, null));
            return true;
        }

        public override string ToString() { return model.ToString(); }

        internal static object Wrap(object value)
        {
            if (value == null) return null;
            var type = value.GetType();
            return type.IsPublic || type.IsNestedPublic ? value : new RazorDynamicObject(value);
        }
    }

    internal class RazorEngineService : IRazorEngineService
    {
        private readonly ConcurrentDictionary<string, Type> cache = new ConcurrentDictionary<string, Type>();

        public bool IsTemplateCached(string name, Type modelType)
        {
            // The model type is ignored, so a name compiled for one model type counts as cached
            // for every other, whereas RazorEngine caches a template under its name together with
            // its model type.
            return cache.ContainsKey(name);
        }

        public string Run(string name, Type modelType = null, object model = null)
        {
            Type type;
            if (!cache.TryGetValue(name, out type)) throw new InvalidOperationTemplateException("No template exists with name '" + name + "'");
            var template = (TemplateBase)Activator.CreateInstance(type);
            template.Model = RazorDynamicObject.Wrap(model);
            return template.Render();
        }

        public string RunCompile(string templateSource, string name, Type modelType = null, object model = null)
        {
            cache[name] = Compile(templateSource ?? "");
            return Run(name, modelType, model);
        }

        private static Type Compile(string templateSource)
        {
            string className = "Template_" + Guid.NewGuid().ToString("N");
            // The host is plain System.Web.Razor with no model directive, so a template beginning
            // with @model is not read as RazorEngine reads it but is emitted as an expression on
            // an unknown name, which fails to compile.
            var host = new RazorEngineHost(new CSharpRazorCodeLanguage())
            {
                DefaultBaseClass = typeof(TemplateBase).FullName,
                DefaultNamespace = "CompiledRazorTemplates.Dynamic",
                DefaultClassName = className,
                GeneratedClassContext = new GeneratedClassContext("Execute", "Write", "WriteLiteral", "WriteTo", "WriteLiteralTo", null)
            };
            foreach (var ns in new[] { "System", "System.Collections.Generic", "System.IO", "System.Linq", "System.Text" }) host.NamespaceImports.Add(ns);

            GeneratorResults results;
            using (var reader = new StringReader(templateSource)) results = new RazorTemplateEngine(host).GenerateCode(reader);
            if (!results.Success)
            {
                var parseErrors = results.ParserErrors.Select(e => new RazorEngineCompilerError(e.Message, null, e.Location.LineIndex + 1, e.Location.CharacterIndex + 1, "RZ", false));
                throw new TemplateCompilationException(parseErrors, null, templateSource);
            }

            using (var provider = new CSharpCodeProvider())
            {
                string source;
                using (var writer = new StringWriter())
                {
                    provider.GenerateCodeFromCompileUnit(results.GeneratedCode, writer, new CodeGeneratorOptions());
                    source = writer.ToString();
                }
                var parameters = new CompilerParameters { GenerateInMemory = true, GenerateExecutable = false, IncludeDebugInformation = false };
                // The template sees what the application has loaded, as RazorEngine gives it.
                var references = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic && !string.IsNullOrEmpty(SafeLocation(a)))
                    .GroupBy(a => a.GetName().Name).Select(g => SafeLocation(g.First()));
                parameters.ReferencedAssemblies.AddRange(references.ToArray());
                foreach (var name in new[] { "System.dll", "System.Core.dll", "Microsoft.CSharp.dll", "System.Web.dll" })
                    if (!parameters.ReferencedAssemblies.Cast<string>().Any(r => Path.GetFileName(r).Equals(name, StringComparison.OrdinalIgnoreCase)))
                        parameters.ReferencedAssemblies.Add(name);

                var compiled = provider.CompileAssemblyFromSource(parameters, source);
                var errors = compiled.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).ToList();
                if (errors.Count > 0)
                    throw new TemplateCompilationException(errors.Select(e => new RazorEngineCompilerError(e.ErrorText, e.FileName, e.Line, e.Column, e.ErrorNumber, e.IsWarning)), source, templateSource);
                return compiled.CompiledAssembly.GetType("CompiledRazorTemplates.Dynamic." + className, true);
            }
        }

        private static string SafeLocation(Assembly assembly)
        {
            try { return assembly.Location; }
            catch (NotSupportedException) { return null; }
        }
    }
}

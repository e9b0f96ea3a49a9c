/*
 * Runs an XSLT stylesheet held as a string over an XElement and returns an XDocument, using Saxon
 * when XslPermission grants hosting permission and XslCompiledTransform otherwise. The first
 * Transform compiles the formula into an instance field and later calls reuse it, ignoring the
 * formula passed in. Compile only checks that a formula compiles and stores nothing.
 */
using System;
using System.IO;
using System.Xml.Xsl;
using System.Xml.Linq;
using System.Xml;
using System.Collections;

namespace Fenrotor.Xml.Xsl
{
    [Serializable]
    public class XslTransform
    {

        /// <summary>
        /// NonSerialized, so a deserialized instance starts with a null executable and recompiles
        /// on its next Saxon transform.
        /// </summary>
        [NonSerialized]
        private Saxon.Api.XsltExecutable xsltExecutable;//cached compiled XSL transform


        [NonSerialized]
        private XslCompiledTransform xslCompiledTransform;
        /// <summary>
        /// Kept as a field so the catch block in TransformWithSaxon can read the messages collected
        /// in its ErrorList.
        /// </summary>
        private Saxon.Api.XsltCompiler xslCompiler;
        private static Saxon.Api.Processor xslProcessor = new Saxon.Api.Processor();

        public void Compile(string formula)
        {
            if (XslPermission.HasAspNetHostingPermission)
            {
                this.CompileWithSaxon(formula);
            }
            else
            {
                this.CompileWithXslCompiledTransform(formula);
            }
        }

        private void CompileWithXslCompiledTransform(string formula)
        {
            XslCompiledTransform compiledTransform = new XslCompiledTransform(false);
            compiledTransform.Load(XmlReader.Create(new System.IO.StringReader(formula)));
        }

        private void CompileWithSaxon(string formula)
        {
            // The compiled result is discarded, so this method only shows whether the formula
            // compiles under Saxon.
            Saxon.Api.XsltCompiler compiler = new Saxon.Api.Processor().NewXsltCompiler();
            compiler.BaseUri = new Uri("http://localhost/");

            var sr = new System.IO.StringReader(formula); // use streams for performance and to support xsl import

            Saxon.Api.XsltExecutable compiled = compiler.Compile(sr);

            compiled.Load(); //ensure imports are compiled
        }

        private XDocument TransformWithXslCompiledTransform(XElement input, string formula)
        {
            try
            {
                //load cached transformation and execute it
                if (xslCompiledTransform == null)
                {
                    xslCompiledTransform = new XslCompiledTransform(false);
                    xslCompiledTransform.Load(XmlReader.Create(new System.IO.StringReader(formula)));
                }

                XDocument xOutput = new XDocument();

                // The writer must be disposed before xOutput is returned, because
                // XDocument.CreateWriter fills the document only as the writer flushes and closes.
                using (XmlWriter w = xOutput.CreateWriter())
                {
                    using (XmlReader r = input.CreateReader())
                    {
                        xslCompiledTransform.Transform(r, w);
                    }
                }

                return xOutput;

            }
            catch (Exception ex)
            {
                // Any load or transform failure is rethrown as InvalidOperationException, keeping
                // the original as the inner exception.
                throw new InvalidOperationException(ex.Message, ex);
            }
        }

        private XDocument TransformWithSaxon(XElement input, string formula)
        {
            try
            {
                //load transformation and execute it
                if (xsltExecutable == null)
                {
                    xslCompiler = xslProcessor.NewXsltCompiler();
                    xslCompiler.ErrorList = new ArrayList(); //force errors to be thrown (this is normally a private list that we can't get at)
                    xslCompiler.BaseUri = new Uri("http://localhost/");
                    xsltExecutable = xslCompiler.Compile(new System.IO.StringReader(formula));
                }
                // Load makes a new transformer on each call, so the compiled executable is shared
                // while per-run state is not.
                var xsltTransformer = xsltExecutable.Load();

                //for xsl:collection/@select="//path[@somemarker='1']  to work we need to return xml document nodes not fragments
                XmlDocument contextOb = new XmlDocument();
                using (XmlReader r = input.CreateReader())
                {
                    contextOb.Load(r);
                }

                // The Saxon document built from the XmlDocument becomes the context node, so
                // stylesheet paths start from a document root.
                xsltTransformer.InitialContextNode = xslProcessor.NewDocumentBuilder().Build(contextOb);

                XDocument xOutput = null;
                using (var memStr = new MemoryStream())
                {
                    Saxon.Api.Serializer serializer = new Saxon.Api.Serializer();
                    serializer.SetOutputStream(memStr);
                    xsltTransformer.Run(serializer);

                    // Rewinds the stream the serializer wrote to; without this XDocument.Load
                    // would read from the end and find no content.
                    memStr.Position = 0;

                    // The output is parsed as a whole document, so it needs a single root element;
                    // several top-level nodes make this load throw.
                    xOutput = XDocument.Load(memStr);

                    serializer.Close();
                }

                return xOutput;

            }
            catch (Exception ex)
            {
                string extraInfo = "";

                // Null only when no Saxon compile has been attempted on this instance; otherwise
                // ErrorList holds messages from the latest compile.
                if (xslCompiler != null)
                {
                    //log any warnings, which can cause transformation to fail
                    foreach (Saxon.Api.StaticError err in xslCompiler.ErrorList)
                    {
                        extraInfo += err.Message + ". ";
                    }
                }

                throw new InvalidOperationException(ex.Message + " " + extraInfo, ex);
            }
        }


        public XDocument Transform(XElement input, string formula)
        {
            if (XslPermission.HasAspNetHostingPermission)
            {
                return this.TransformWithSaxon(input, formula);
            }
            else
            {
                return this.TransformWithXslCompiledTransform(input, formula);
            }
        }

    }
}

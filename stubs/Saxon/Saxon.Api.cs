// Stand-in for the Saxon-HE .NET API (Saxon.Api), which no package registry here serves.
// A small working replacement with only the members Fenrotor.Xml.Xsl calls, handing the
// work on to System.Xml.Xsl.XslCompiledTransform (XSLT 1.0).
namespace Saxon.Api
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Xml;
    using System.Xml.Xsl;

    public class Processor
    {
        public XsltCompiler NewXsltCompiler()
        {
            return new XsltCompiler();
        }

        public DocumentBuilder NewDocumentBuilder()
        {
            return new DocumentBuilder();
        }
    }

    public class StaticError : Exception
    {
        public StaticError(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class XsltCompiler
    {
        public Uri BaseUri { get; set; }

        public IList ErrorList { get; set; }

        public XsltExecutable Compile(TextReader reader)
        {
            XslCompiledTransform transform = new XslCompiledTransform(false);
            try
            {
                using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings(), BaseUri == null ? null : BaseUri.ToString()))
                {
                    // XsltSettings.Default turns off the XSLT document() function and embedded
                    // script, so a stylesheet that calls document() fails here, unlike Saxon,
                    // which lets it load other documents.
                    transform.Load(xmlReader, XsltSettings.Default, new XmlUrlResolver());
                }
            }
            catch (Exception ex)
            {
                StaticError error = new StaticError(ex.Message, ex);
                if (ErrorList != null)
                {
                    ErrorList.Add(error);
                }
                throw error;
            }
            return new XsltExecutable(transform);
        }
    }

    public class XsltExecutable
    {
        private readonly XslCompiledTransform transform;

        internal XsltExecutable(XslCompiledTransform transform)
        {
            this.transform = transform;
        }

        public XsltTransformer Load()
        {
            return new XsltTransformer(transform);
        }
    }

    public class XdmNode
    {
        internal XdmNode(XmlDocument document)
        {
            Document = document;
        }

        internal XmlDocument Document { get; private set; }
    }

    public class DocumentBuilder
    {
        public XdmNode Build(XmlDocument document)
        {
            return new XdmNode(document);
        }
    }

    public class Serializer
    {
        internal Stream OutputStream { get; private set; }

        public void SetOutputStream(Stream stream)
        {
            OutputStream = stream;
        }

        public void Close()
        {
            if (OutputStream != null)
            {
                OutputStream.Flush();
            }
        }
    }

    public class XsltTransformer
    {
        private readonly XslCompiledTransform transform;

        internal XsltTransformer(XslCompiledTransform transform)
        {
            this.transform = transform;
        }

        public XdmNode InitialContextNode { get; set; }

        public void Run(Serializer destination)
        {
            using (XmlWriter writer = XmlWriter.Create(destination.OutputStream, transform.OutputSettings.Clone()))
            {
                transform.Transform(InitialContextNode.Document, null, writer);
            }
        }
    }
}

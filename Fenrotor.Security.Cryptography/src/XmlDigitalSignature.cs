/*
 * Signs XML documents with an enveloped RSA signature and checks such signatures, using keys in
 * the XML key-string form from AsymmetricStringCrypt, whose key generation is reused. The string
 * overloads parse the text with external resolution turned off and pass it to the XmlDocument
 * overloads; Sign then writes the changed document back to text. Sign appends the Signature
 * element to the root element, and Validate expects exactly one Signature element anywhere in the
 * document.
 */
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Fenrotor.Security.Cryptography
{
    public class XmlDigitalSignature
    {
        private XmlDigitalSignature()
        {
        }

        public static void GenerateNewKeyPair(int bitStrengthKeySize, out string privateKey, out string publicKey)
        {
            AsymmetricStringCrypt.GenerateNewKeyPair(bitStrengthKeySize, out privateKey, out publicKey);
        }

        public static string Sign(string xml, string privateKey)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            Sign(doc, privateKey);

            var sw = new StringWriter();
            var xw = new XmlTextWriter(sw);
            doc.WriteTo(xw);

            return sw.ToString();
        }

        public static void Sign(XmlDocument xmlDoc, string privateKey)
        {
            using (var rsaCsp = new RSACryptoServiceProvider())
            {
                rsaCsp.FromXmlString(privateKey);

                // Create a SignedXml object.
                SignedXml signedXml = new SignedXml(xmlDoc);

                // Add the key to the SignedXml document. 
                signedXml.SigningKey = rsaCsp;

                // Specify a canonicalization method.
                signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;

                // Create a reference to be signed.
                Reference reference = new Reference("");

                // Add an enveloped transformation to the reference.
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());

                // Add the reference to the SignedXml object.
                signedXml.AddReference(reference);
                // The empty-URI reference covers the whole document. The enveloped transform
                // leaves out the Signature element itself, so it can be appended afterwards
                // without changing the digest.
                signedXml.ComputeSignature();

                // Get the XML representation of the signature and save
                // it to an XmlElement object.
                XmlElement xmlDigitalSignature = signedXml.GetXml();

                // Append the element to the XML document.
                xmlDoc.DocumentElement.AppendChild(xmlDigitalSignature);
            }
        }

        public static bool Validate(string xml, string publicKey)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            return Validate(doc, publicKey);
        }

        public static bool Validate(XmlDocument xmlDoc, string publicKey)
        {
            using (var rsaCsp = new RSACryptoServiceProvider())
            {
                // Only the public key is needed to check the signature. A private key string also
                // loads, because it contains the public parts.
                rsaCsp.FromXmlString(publicKey);

                SignedXml signedXml = new SignedXml(xmlDoc);

                // Setting the resolver to null keeps references from fetching external content
                // during the check.
                signedXml.Resolver = null;
                // Find the "Signature" node and create a new XmlNodeList object.
                XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Signature");
             
                // Return false unless exactly one signature was found.
                if (nodeList.Count != 1)
                {
                    // A document with no signature, or with a second Signature element anywhere in
                    // it, is rejected rather than checked.
                    return false;
                }

                // Load the signature node.
                signedXml.LoadXml((XmlElement)nodeList[0]);
                // Check the signature and return the result.
                return signedXml.CheckSignature(rsaCsp);
            }
        }
    }
}

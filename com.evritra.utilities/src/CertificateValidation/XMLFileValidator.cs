using System.Configuration;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Evritra.CertificateValidation
{
    public enum TrustStatus
    {
        EverythingIsFine,
        // The document carries no XML signature.
        NotSigned,
        // The signature matches the document, but its key is not the trusted publisher's.
        NotTrusted,
        // The signature does not match the document: it was altered after signing.
        SignatureInvalid
    }

    /// <summary>
    /// Checks the enveloped XML signature (W3C XML-DSig) of the files the publisher signs: update
    /// descriptions and notifications.
    /// </summary>
    public static class XMLFileValidator
    {
        /// <summary>
        /// The publisher's public RSA key as &lt;RSAKeyValue&gt; XML, from the "TrustedPublisherKey" app
        /// setting. Without it no signature is trusted.
        /// </summary>
        public static string TrustedPublisherKey = ConfigurationManager.AppSettings["TrustedPublisherKey"];

        public static TrustStatus GetTrustStatus(XmlDocument document)
        {
            XmlNodeList signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count == 0)
            {
                return TrustStatus.NotSigned;
            }
            SignedXml signedXml = new SignedXml(document);
            signedXml.LoadXml((XmlElement)signatures[0]);
            // Only a signature over the whole document (reference "") vouches for all of it.
            foreach (Reference reference in signedXml.SignedInfo.References)
            {
                if (reference.Uri != "")
                {
                    return TrustStatus.SignatureInvalid;
                }
            }
            if (!string.IsNullOrEmpty(TrustedPublisherKey))
            {
                using (RSA key = new RSACryptoServiceProvider())
                {
                    key.FromXmlString(TrustedPublisherKey);
                    if (signedXml.CheckSignature(key))
                    {
                        return TrustStatus.EverythingIsFine;
                    }
                }
            }
            // The key the signature names itself tells an unknown signer from an altered document.
            return signedXml.CheckSignature() ? TrustStatus.NotTrusted : TrustStatus.SignatureInvalid;
        }
    }
}

// Заменитель внешней библиотеки подписи APB.CryptoLib: подписи XML (XAdES) на SignedXml.
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using APB.CryptoLib.Core;
using APB.CryptoLib.Xades.Crypto;
using APB.CryptoLib.Xades.Signature.Parameters;
using APB.CryptoLib.Xades.Upgraders;

namespace APB.CryptoLib.Xades
{
    /// <summary>
    /// Подпись XML электронного документа: каждая подпись ds:Signature добавляется последним
    /// дочерним элементом корня и заверяет элемент &lt;container&gt; и свои подписанные свойства XAdES.
    /// </summary>
    public static class XadesSign
    {
        const string XadesNs = "http://uri.etsi.org/01903/v1.3.2#";
        const string SignedPropertiesType = "http://uri.etsi.org/01903#SignedProperties";
        const string RsaSha256 = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
        const string Sha256 = "http://www.w3.org/2001/04/xmlenc#sha256";

        /// <summary>Добавляет в документ подпись XML.</summary>
        /// <param name="document">Документ (загруженный с PreserveWhitespace = true); он же и возвращается.</param>
        /// <param name="certificate">Сертификат подписавшего с закрытым ключом RSA.</param>
        /// <param name="packaging">Способ размещения (только ENVELOPED).</param>
        /// <param name="signatureMethod">Алгоритм подписи (только RSA с SHA-256).</param>
        /// <param name="format">CAdES_X_Long — со штампом времени, если задан адрес сервера.</param>
        /// <param name="tspAddress">Адрес сервера штампов времени.</param>
        /// <param name="containerId">Идентификатор, который получит &lt;container&gt;, если своего у него нет.</param>
        /// <param name="reserved1">Не используется.</param>
        /// <param name="reserved2">Не используется.</param>
        public static XmlDocument SignXml(XmlDocument document, X509Certificate2 certificate, SignaturePackaging packaging,
            SignatureMethod signatureMethod, SignatureFormat format, string tspAddress, string containerId,
            object reserved1, object reserved2)
        {
            if (document?.DocumentElement == null)
                throw new ArgumentException("Документ пуст");
            if (certificate == null)
                throw new ArgumentNullException(nameof(certificate), "Не задан сертификат подписи");
            RSA key = certificate.GetRSAPrivateKey() ?? throw new CryptographicException("У сертификата нет закрытого ключа RSA");
            var container = document.GetElementsByTagName("container").OfType<XmlElement>().FirstOrDefault()
                ?? throw new CryptographicException("В документе нет элемента <container>");

            string id = ContainerId(container);
            bool idAdded = id == null;
            if (idAdded)
            {
                if (string.IsNullOrEmpty(containerId))
                    throw new ArgumentException("Не задан идентификатор элемента <container>");
                id = containerId;
                container.SetAttribute("id", id);
            }
            try
            {
                string uid = Guid.NewGuid().ToString("N");
                string signatureId = "signature-" + uid, propertiesId = "signed-properties-" + uid;

                var properties = document.CreateElement("xades", "QualifyingProperties", XadesNs);
                properties.SetAttribute("xmlns:xades", XadesNs);
                properties.SetAttribute("Target", "#" + signatureId);
                var signed = Append(properties, "SignedProperties");
                signed.SetAttribute("Id", propertiesId);
                Append(Append(signed, "SignedSignatureProperties"), "SigningTime").InnerText =
                    DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

                var signedXml = new XadesSignedXml(document, properties) { SigningKey = key };
                signedXml.Signature.Id = signatureId;
                signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
                signedXml.SignedInfo.SignatureMethod = RsaSha256;
                signedXml.AddReference(MakeReference("#" + id, null));
                signedXml.AddReference(MakeReference("#" + propertiesId, SignedPropertiesType));
                signedXml.KeyInfo = new KeyInfo();
                signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
                signedXml.AddObject(new DataObject(null, null, null, properties));
                signedXml.ComputeSignature();

                var signature = (XmlElement)document.ImportNode(signedXml.GetXml(), true);
                if (format == SignatureFormat.CAdES_X_Long && !string.IsNullOrEmpty(tspAddress))
                    AddTimeStamp(signature, tspAddress);
                document.DocumentElement.AppendChild(signature);
                return document;
            }
            catch
            {
                if (idAdded)
                    container.RemoveAttribute("id");
                throw;
            }
        }

        /// <summary>Проверяет все подписи XML документа.</summary>
        /// <param name="document">Документ.</param>
        /// <returns>По результату на каждый ds:Signature; пустой массив для неподписанного документа.</returns>
        public static SignatureValidationResult[] VerifyXml(XmlDocument document)
        {
            return document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)
                .OfType<XmlElement>().ToList()
                .Select(s => Verify(document, s)).ToArray();
        }

        /// <summary>Проверяет одну подпись.</summary>
        static SignatureValidationResult Verify(XmlDocument document, XmlElement signature)
        {
            var result = new SignatureValidationResult();
            string failure = null;
            try
            {
                var signedXml = new SignedXml(document);
                signedXml.LoadXml(signature);
                var certificates = new X509Certificate2Collection();
                foreach (var data in signedXml.KeyInfo.OfType<KeyInfoX509Data>())
                    foreach (X509Certificate c in data.Certificates)
                        certificates.Add(c as X509Certificate2 ?? new X509Certificate2(c));
                result.Certificate = certificates.Count > 0 ? certificates[0] : null;

                var time = signature.GetElementsByTagName("SigningTime", XadesNs);
                if (time.Count > 0)
                    result.SigningTime = XmlConvert.ToDateTime(time[0].InnerText, XmlDateTimeSerializationMode.Local);
                result.CheckChain(certificates);

                if (result.Certificate == null)
                    failure = "В подписи нет сертификата подписавшего";
                else if (!signedXml.CheckSignature(result.Certificate, true))
                    failure = "Подпись не соответствует документу: подписанные данные или подпись изменены";
                else
                {
                    result.IsValid = true;
                    var stamp = signature.GetElementsByTagName("EncapsulatedTimeStamp", XadesNs);
                    if (stamp.Count > 0)
                    {
                        var value = (XmlElement)signature.GetElementsByTagName("SignatureValue", SignedXml.XmlDsigNamespaceUrl)[0];
                        try
                        {
                            result.TimeStampInfo = TimeStampClient.Check(Convert.FromBase64String(stamp[0].InnerText),
                                HashExcC14N(value), out X509Certificate2 tsa);
                            result.TimeStampCertificate = tsa;
                        }
                        catch (Exception e) when (e is CryptographicException || e is FormatException)
                        {
                            result.IsValid = false;
                            failure = "Штамп времени недействителен: " + e.Message;
                        }
                    }
                }
            }
            catch (Exception e) when (e is CryptographicException || e is XmlException || e is FormatException)
            {
                result.IsValid = false;
                failure = "Ошибка проверки подписи: " + e.Message;
            }
            if (result.ChainStatus.Length == 0 && !result.CertificateValid)
                result.CheckChain(null);
            result.SetMessage(failure);
            return result;
        }

        /// <summary>Добавляет штамп времени на значение подписи (XAdES SignatureTimeStamp).</summary>
        static void AddTimeStamp(XmlElement signature, string tspAddress)
        {
            var value = (XmlElement)signature.GetElementsByTagName("SignatureValue", SignedXml.XmlDsigNamespaceUrl)[0];
            byte[] token = TimeStampClient.GetToken(tspAddress, HashExcC14N(value));

            var properties = (XmlElement)signature.GetElementsByTagName("QualifyingProperties", XadesNs)[0];
            var stamp = Append(Append(Append(properties, "UnsignedProperties"), "UnsignedSignatureProperties"), "SignatureTimeStamp");
            var c14n = stamp.OwnerDocument.CreateElement("CanonicalizationMethod", SignedXml.XmlDsigNamespaceUrl);
            c14n.SetAttribute("Algorithm", SignedXml.XmlDsigExcC14NTransformUrl);
            stamp.AppendChild(c14n);
            Append(stamp, "EncapsulatedTimeStamp").InnerText = Convert.ToBase64String(token);
        }

        /// <summary>SHA-256 от элемента, приведённого исключающей канонизацией.</summary>
        static byte[] HashExcC14N(XmlElement element)
        {
            var copy = new XmlDocument { PreserveWhitespace = true };
            copy.LoadXml(element.OuterXml);
            var transform = new XmlDsigExcC14NTransform();
            transform.LoadInput(copy);
            using (var sha = SHA256.Create())
                return transform.GetDigestedOutput(sha);
        }

        /// <summary>Ссылка с исключающей канонизацией и SHA-256.</summary>
        static Reference MakeReference(string uri, string type)
        {
            var reference = new Reference(uri) { DigestMethod = Sha256, Type = type };
            reference.AddTransform(new XmlDsigExcC14NTransform());
            return reference;
        }

        /// <summary>Добавляет дочерний элемент XAdES.</summary>
        static XmlElement Append(XmlElement parent, string name)
        {
            return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement("xades", name, XadesNs));
        }

        /// <summary>Значение атрибута Id или id элемента (null, если его нет).</summary>
        static string ContainerId(XmlElement container)
        {
            foreach (string name in new[] { "Id", "id" })
                if (container.HasAttribute(name))
                    return container.GetAttribute(name);
            return null;
        }
    }

    /// <summary>
    /// SignedXml, который находит подписанные свойства XAdES по Id ещё до того, как подпись попала в документ.
    /// </summary>
    internal sealed class XadesSignedXml : SignedXml
    {
        readonly XmlElement _properties;

        public XadesSignedXml(XmlDocument document, XmlElement properties) : base(document)
        {
            _properties = properties;
        }

        public override XmlElement GetIdElement(XmlDocument document, string idValue)
        {
            return base.GetIdElement(document, idValue)
                ?? _properties.GetElementsByTagName("*").OfType<XmlElement>().FirstOrDefault(e => e.GetAttribute("Id") == idValue);
        }
    }
}

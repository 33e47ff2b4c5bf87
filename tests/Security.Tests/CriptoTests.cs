using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Xunit;

namespace GarvoLin.Tests
{
    public class CriptoTests
    {
        private const string Document = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<document><container Id=\"electronic-document\"><text>Приказ</text></container><signaturesxml>\r\n</signaturesxml></document>";

        /// <summary>
        /// Самоподписанный сертификат в личном и корневом хранилищах пользователя на время теста
        /// </summary>
        private static void WithCertificate(Action<MyCert> test)
        {
            X509Certificate2 certificate;
            using (RSA key = RSA.Create(2048))
                certificate = new CertificateRequest("CN=Тест Подписи, O=Org", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                    .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            X509Certificate2 publicPart = X509CertificateLoader.LoadCertificate(certificate.RawData);
            using (X509Store my = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            using (X509Store root = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                my.Open(OpenFlags.ReadWrite);
                root.Open(OpenFlags.ReadWrite);
                my.Add(certificate);
                root.Add(publicPart);
                try
                {
                    test(new MyCert("Default", certificate.Thumbprint));
                }
                finally
                {
                    my.Remove(certificate);
                    root.Remove(publicPart);
                }
            }
        }

        [Fact]
        public void Get_Value_QuotedValueEndsAtItsOwnClosingQuote()
        {
            string quoted = "CN=\"Петров, Пётр\", O=\"ООО \"\"Тест\"\"\"";
            Assert.Equal("Петров, Пётр", Cripto.Get_Value(quoted, "CN"));
            Assert.Equal("ООО Тест", Cripto.Get_Value(quoted, "O"));
            Assert.Equal("ООО Ромашка", Cripto.Get_Value("O=\"ООО \"\"Ромашка\"\"\", STREET=\"ул. Ленина, 1\"", "O"));
            Assert.Equal("Иванов Иван", Cripto.Get_Value("CN=Иванов Иван, O=Org", "CN"));
            Assert.Equal("Org", Cripto.Get_Value("CN=Иванов Иван, O=Org", "O"));
        }

        [Fact]
        public void FileSignCadesBesX_SignatureChecksUntilContainerIsChanged()
        {
            WithCertificate(cert =>
            {
                XmlDocument xml = new XmlDocument { PreserveWhitespace = true };
                xml.LoadXml(Document);
                xml = Cripto.FileSignCadesBesX(xml, cert);

                MyCertificate signature = Assert.Single(Cripto.FileVerifySignatureX(xml));
                Assert.Equal(cert.Thumbprint, signature.Certificate.Thumbprint);
                Assert.True(signature.isValid, signature.error);

                xml.GetElementsByTagName("text")[0].InnerText = "Прикаж";
                signature = Assert.Single(Cripto.FileVerifySignatureX(xml));
                Assert.False(signature.isValid);
                Assert.Contains("подписанные данные или подпись изменены", signature.error);

                // подпись без времени подписания остается в списке
                XmlNode time = xml.GetElementsByTagName("SigningTime", "http://uri.etsi.org/01903/v1.3.2#")[0];
                time.ParentNode.RemoveChild(time);
                Assert.False(Assert.Single(Cripto.FileVerifySignatureX(xml)).isValid);
            });
        }

        [Fact]
        public void FileSignCadesBes_SignatureAndCoSignatureCheckUntilContainerIsChanged()
        {
            WithCertificate(cert =>
            {
                Stream signed = Cripto.FileSignCadesBes(new MemoryStream(Encoding.UTF8.GetBytes(Document)), cert);
                signed = Cripto.FileSignCadesBes(signed, cert, false);

                List<MyCertificate> signatures = Cripto.FileVerifySignature(signed);
                Assert.Equal(2, signatures.Count);
                Assert.All(signatures, s => Assert.True(s.isValid, s.error));

                string changed = new StreamReader(signed).ReadToEnd().Replace("Приказ", "Прикаж");
                signatures = Cripto.FileVerifySignature(new MemoryStream(Encoding.UTF8.GetBytes(changed)));
                Assert.Equal(2, signatures.Count);
                Assert.All(signatures, s => Assert.False(s.isValid));
            });
        }
    }
}

/*
 * Builds an RSA certificate with the .NET CertificateRequest class, then parses its DER with the
 * project's Asn1Node and Certificate types and checks that the parsed fields match what .NET
 * wrote. The issuer name differs from the subject, so a parser that mixed the two up would fail.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using GarvoLin.ASN;
using GarvoLin.SignedData;
using Xunit;

namespace GarvoLin.Tests
{
    public class AsnTests
    {
        [Fact]
        public void Certificate_ReadsFieldsFromDer()
        {
            byte[] der;
            using (RSA rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=Иванов, O=Org, C=RU", rsa,
                    HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                DateTimeOffset now = DateTimeOffset.UtcNow;
                using (X509Certificate2 cert = request.Create(new X500DistinguishedName("CN=Test CA, O=CA Org"),
                    X509SignatureGenerator.CreateForRSA(rsa, RSASignaturePadding.Pkcs1),
                    now.AddDays(-1), now.AddDays(1), new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB }))
                {
                    der = cert.RawData;
                    Assert.Equal("0123456789AB", cert.SerialNumber);
                }
            }

            var node = new Asn1Node();
            node.LoadData(new MemoryStream(der));
            var c = new Certificate(node);

            Assert.Equal("0123456789AB", c.TbsCertificate.SerialNumber);
            Assert.Equal("CN=Test CA, O=CA Org", c.TbsCertificate.Issuer.Value);
            Assert.Equal("CN=Иванов, O=Org, C=RU", c.TbsCertificate.Subject.Value);
            Assert.Equal("1.2.840.113549.1.1.11", c.TbsCertificate.Signature.Algorithm);
            Assert.Equal("1.2.840.113549.1.1.11", c.SignatureAlgorithm.Algorithm);
            Assert.Equal(der, c.b);
        }
    }
}

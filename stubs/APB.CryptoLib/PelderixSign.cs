// Заменитель внешней библиотеки подписи APB.CryptoLib: отсоединённые подписи CMS (CAdES) на SignedCms.
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using APB.CryptoLib.Cades.Upgraders;
using APB.CryptoLib.Core;
using APB.CryptoLib.Xades.Crypto;

namespace APB.CryptoLib.PELDERIX
{
    /// <summary>
    /// Отсоединённые подписи CMS над подписанной частью электронного документа: текстом между
    /// "&lt;container" и "&lt;/container&gt;" без символов "\r" в UTF-8. Каждая независимая подпись CMS
    /// хранится в Base64 в своём элементе &lt;signature&gt; внутри &lt;signaturesxml&gt;;
    /// остальной текст документа не меняется.
    /// </summary>
    public static class PelderixSign
    {
        const string SigningTimeOid = "1.2.840.113549.1.9.5";
        const string SigningCertificateV2Oid = "1.2.840.113549.1.9.16.2.47";
        const string ContentTimestampOid = "1.2.840.113549.1.9.16.2.20";

        /// <summary>Подписывает документ: первая подпись или (parallel) ещё одна независимая подпись рядом с имеющимися.</summary>
        /// <param name="document">Документ; читается с текущей позиции.</param>
        /// <param name="certificate">Сертификат подписавшего с закрытым ключом.</param>
        /// <param name="digestMethod">Алгоритм хеширования (только SHA-256).</param>
        /// <param name="format">CAdES_X_Long — со штампом времени, если задан адрес сервера.</param>
        /// <param name="parallel">Добавить независимую подпись к имеющимся.</param>
        /// <param name="tspAddress">Адрес сервера штампов времени.</param>
        /// <returns>Новый поток с подписанным документом, позиция 0.</returns>
        public static Stream SignXml(Stream document, X509Certificate2 certificate, DigestMethod digestMethod,
            SignatureFormat format, bool parallel, string tspAddress)
        {
            var doc = new EDocument(document);
            if (!parallel && doc.Signatures.Count > 0)
                throw new InvalidOperationException("Документ уже подписан: добавьте соподпись или параллельную подпись");
            byte[] cms = Sign(doc.Content, null, certificate, format, tspAddress);
            string element = "<signature>" + Convert.ToBase64String(cms) + "</signature>";
            return doc.Save(parallel ? doc.Inner + element : element);
        }

        /// <summary>Добавляет подписавшего в первую подпись CMS документа (соподпись).</summary>
        /// <param name="document">Документ; читается с текущей позиции.</param>
        /// <param name="certificate">Сертификат подписавшего с закрытым ключом.</param>
        /// <param name="digestMethod">Алгоритм хеширования (только SHA-256).</param>
        /// <param name="format">CAdES_X_Long — со штампом времени, если задан адрес сервера.</param>
        /// <param name="tspAddress">Адрес сервера штампов времени.</param>
        /// <returns>Новый поток с подписанным документом, позиция 0.</returns>
        public static Stream CoSignXml(Stream document, X509Certificate2 certificate, DigestMethod digestMethod,
            SignatureFormat format, string tspAddress)
        {
            var doc = new EDocument(document);
            if (doc.Signatures.Count == 0)
                throw new InvalidOperationException("Документ ещё не подписан: соподпись невозможна");
            Match first = doc.Signatures[0];
            byte[] cms = Sign(doc.Content, Convert.FromBase64String(first.Groups[1].Value), certificate, format, tspAddress);
            string inner = doc.Inner.Substring(0, first.Groups[1].Index) + Convert.ToBase64String(cms)
                + doc.Inner.Substring(first.Groups[1].Index + first.Groups[1].Length);
            return doc.Save(inner);
        }

        /// <summary>Проверяет все подписи CMS документа.</summary>
        /// <param name="document">Документ; читается с текущей позиции.</param>
        /// <returns>По результату на каждого подписавшего каждой подписи CMS.</returns>
        public static SignatureValidationResult[] VerifyXml(Stream document)
        {
            var doc = new EDocument(document);
            var results = new List<SignatureValidationResult>();
            foreach (Match m in doc.Signatures)
            {
                var cms = new SignedCms(new ContentInfo(doc.Content), true);
                try
                {
                    cms.Decode(Convert.FromBase64String(m.Groups[1].Value));
                }
                catch (Exception e) when (e is CryptographicException || e is FormatException)
                {
                    throw new CryptographicException("Подпись документа повреждена: " + e.Message, e);
                }
                foreach (SignerInfo signer in cms.SignerInfos)
                    results.Add(Verify(signer, cms.Certificates, doc.Content));
            }
            return results.ToArray();
        }

        /// <summary>Проверяет одного подписавшего.</summary>
        static SignatureValidationResult Verify(SignerInfo signer, X509Certificate2Collection certificates, byte[] content)
        {
            var result = new SignatureValidationResult { Certificate = signer.Certificate };
            byte[] token = null;
            foreach (CryptographicAttributeObject attribute in signer.SignedAttributes)
            {
                if (attribute.Oid.Value == SigningTimeOid)
                {
                    DateTime time = new Pkcs9SigningTime(attribute.Values[0].RawData).SigningTime;
                    result.SigningTime = time.Kind == DateTimeKind.Local ? time : DateTime.SpecifyKind(time, DateTimeKind.Utc).ToLocalTime();
                }
                else if (attribute.Oid.Value == ContentTimestampOid)
                    token = attribute.Values[0].RawData;
            }
            result.CheckChain(certificates);

            string failure = null;
            try
            {
                signer.CheckSignature(true);
                result.IsValid = true;
            }
            catch (CryptographicException e)
            {
                failure = "Подпись не соответствует документу: " + e.Message;
            }
            if (result.IsValid && token != null)
            {
                try
                {
                    result.TimeStampInfo = TimeStampClient.Check(token, TimeStampClient.Sha256(content), out X509Certificate2 tsa);
                    result.TimeStampCertificate = tsa;
                }
                catch (CryptographicException e)
                {
                    result.IsValid = false;
                    failure = "Штамп времени недействителен: " + e.Message;
                }
            }
            result.SetMessage(failure);
            return result;
        }

        /// <summary>Создаёт подпись CMS или добавляет подписавшего в имеющуюся.</summary>
        /// <param name="content">Подписываемые данные.</param>
        /// <param name="existing">Имеющаяся подпись CMS (для соподписи) или null.</param>
        static byte[] Sign(byte[] content, byte[] existing, X509Certificate2 certificate, SignatureFormat format, string tspAddress)
        {
            if (certificate == null)
                throw new ArgumentNullException(nameof(certificate), "Не задан сертификат подписи");
            var cms = new SignedCms(new ContentInfo(content), true);
            if (existing != null)
                cms.Decode(existing);

            var signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, certificate)
            {
                DigestAlgorithm = new Oid(TimeStampClient.Sha256Oid),
                IncludeOption = X509IncludeOption.WholeChain
            };
            signer.SignedAttributes.Add(new Pkcs9SigningTime(DateTime.UtcNow));

            // signing-certificate-v2: SEQUENCE { SEQUENCE OF ESSCertIDv2 { certHash (SHA-256 по умолчанию) } }
            var w = new AsnWriter(AsnEncodingRules.DER);
            using (w.PushSequence())
            using (w.PushSequence())
            using (w.PushSequence())
                w.WriteOctetString(TimeStampClient.Sha256(certificate.RawData));
            signer.SignedAttributes.Add(new AsnEncodedData(new Oid(SigningCertificateV2Oid), w.Encode()));

            // Штамп времени на содержимое: в net48 нельзя добавить неподписанный атрибут, поэтому он подписанный
            if (format == SignatureFormat.CAdES_X_Long && !string.IsNullOrEmpty(tspAddress))
                signer.SignedAttributes.Add(new AsnEncodedData(new Oid(ContentTimestampOid),
                    TimeStampClient.GetToken(tspAddress, TimeStampClient.Sha256(content))));

            cms.ComputeSignature(signer);
            return cms.Encode();
        }

        /// <summary>Электронный документ как байты: подписанная часть и содержимое &lt;signaturesxml&gt;.</summary>
        sealed class EDocument
        {
            readonly byte[] _data;
            readonly int _innerStart, _innerEnd;

            /// <summary>Подписанная часть документа в UTF-8 без "\r".</summary>
            public readonly byte[] Content;
            /// <summary>Текст внутри &lt;signaturesxml&gt;.</summary>
            public readonly string Inner;
            /// <summary>Элементы &lt;signature&gt; (группа 1 — Base64 подписи CMS).</summary>
            public readonly List<Match> Signatures;

            public EDocument(Stream stream)
            {
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    _data = ms.ToArray();
                }
                int start = Find("<container", 0);
                int end = start < 0 ? -1 : Find("</container>", start);
                _innerStart = end < 0 ? -1 : Find("<signaturesxml>", end);
                _innerEnd = _innerStart < 0 ? -1 : Find("</signaturesxml>", _innerStart);
                if (_innerEnd < 0)
                    throw new FormatException("Это не электронный документ: нет тегов <container>...</container> и <signaturesxml>...</signaturesxml>");
                start += "<container".Length;
                _innerStart += "<signaturesxml>".Length;
                Content = _data.Skip(start).Take(end - start).Where(b => b != (byte)'\r').ToArray();
                Inner = Encoding.UTF8.GetString(_data, _innerStart, _innerEnd - _innerStart);
                Signatures = Regex.Matches(Inner, @"<signature>([^<]*)</signature>").Cast<Match>().ToList();
            }

            /// <summary>Документ с новым содержимым &lt;signaturesxml&gt;; остальные байты прежние.</summary>
            public Stream Save(string inner)
            {
                var result = new MemoryStream();
                result.Write(_data, 0, _innerStart);
                byte[] bytes = Encoding.UTF8.GetBytes(inner);
                result.Write(bytes, 0, bytes.Length);
                result.Write(_data, _innerEnd, _data.Length - _innerEnd);
                result.Position = 0;
                return result;
            }

            /// <summary>Позиция текста ASCII в байтах документа или -1.</summary>
            int Find(string text, int from)
            {
                byte[] pattern = Encoding.ASCII.GetBytes(text);
                for (int i = from; i <= _data.Length - pattern.Length; i++)
                {
                    int j = 0;
                    while (j < pattern.Length && _data[i + j] == pattern[j])
                        j++;
                    if (j == pattern.Length)
                        return i;
                }
                return -1;
            }
        }
    }
}

// Заменитель внешней библиотеки подписи APB.CryptoLib: штампы времени RFC 3161 (запрос по HTTP и проверка).
using System;
using System.Formats.Asn1;
using System.IO;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace APB.CryptoLib.Core
{
    /// <summary>Сведения из штампа времени (TSTInfo).</summary>
    public class TimeStampInfo
    {
        /// <summary>Время выдачи штампа (UTC).</summary>
        public DateTime GenTime { get; internal set; }

        /// <summary>Случайное число запроса (null, если сервер его не вернул).</summary>
        public BigInteger? Nonce { get; internal set; }

        /// <summary>Серийный номер штампа.</summary>
        public BigInteger SerialNumber { get; internal set; }
    }

    /// <summary>Клиент сервера штампов времени и проверка штампов.</summary>
    internal static class TimeStampClient
    {
        internal const string Sha256Oid = "2.16.840.1.101.3.4.2.1";
        const string TstInfoOid = "1.2.840.113549.1.9.16.1.4";

        /// <summary>SHA-256 от данных.</summary>
        internal static byte[] Sha256(byte[] data)
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(data);
        }

        /// <summary>Запрашивает у сервера штамп времени на хеш SHA-256 и проверяет ответ.</summary>
        /// <param name="address">Адрес сервера (HTTP).</param>
        /// <param name="hash">Хеш SHA-256 заверяемых данных.</param>
        /// <returns>Штамп времени (ContentInfo с SignedData) в DER.</returns>
        internal static byte[] GetToken(string address, byte[] hash)
        {
            byte[] random = new byte[9];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(random);
            random[8] = 0; // старший байт ноль: число положительное
            var nonce = new BigInteger(random);

            var w = new AsnWriter(AsnEncodingRules.DER);
            using (w.PushSequence())
            {
                w.WriteInteger(1);
                using (w.PushSequence())
                {
                    using (w.PushSequence())
                    {
                        w.WriteObjectIdentifier(Sha256Oid);
                        w.WriteNull();
                    }
                    w.WriteOctetString(hash);
                }
                w.WriteInteger(nonce);
                w.WriteBoolean(true);
            }
            byte[] reply = Post(address, w.Encode());

            byte[] token;
            try
            {
                AsnReader resp = new AsnReader(reply, AsnEncodingRules.BER).ReadSequence();
                AsnReader status = resp.ReadSequence();
                BigInteger code = status.ReadInteger();
                string text = "";
                if (status.HasData && status.PeekTag().HasSameClassAndValue(Asn1Tag.Sequence))
                {
                    AsnReader texts = status.ReadSequence();
                    while (texts.HasData)
                        text += " " + texts.ReadCharacterString(UniversalTagNumber.UTF8String);
                }
                if (code != 0 && code != 1)
                    throw new CryptographicException("Сервер штампов времени отказал (статус " + code + ")" + text);
                if (!resp.HasData)
                    throw new CryptographicException("В ответе сервера штампов времени нет штампа");
                token = resp.ReadEncodedValue().ToArray();
            }
            catch (AsnContentException e)
            {
                throw new CryptographicException("Некорректный ответ сервера штампов времени: " + e.Message, e);
            }

            TimeStampInfo info = Check(token, hash, out _);
            if (info.Nonce != nonce)
                throw new CryptographicException("Штамп времени выдан не на этот запрос: не совпадает nonce");
            return token;
        }

        /// <summary>Отправляет запрос TimeStampReq и возвращает тело ответа.</summary>
        static byte[] Post(string address, byte[] request)
        {
            try
            {
                var http = (HttpWebRequest)WebRequest.Create(address);
                http.Method = "POST";
                http.ContentType = "application/timestamp-query";
                http.Accept = "application/timestamp-reply";
                http.ContentLength = request.Length;
                http.Timeout = 30000;
                using (Stream s = http.GetRequestStream())
                    s.Write(request, 0, request.Length);
                using (var response = (HttpWebResponse)http.GetResponse())
                using (Stream s = response.GetResponseStream())
                using (var ms = new MemoryStream())
                {
                    s.CopyTo(ms);
                    return ms.ToArray();
                }
            }
            catch (Exception e) when (e is WebException || e is IOException || e is NotSupportedException || e is UriFormatException)
            {
                throw new CryptographicException("Не удалось получить штамп времени от сервера " + address + ": " + e.Message, e);
            }
        }

        /// <summary>
        /// Проверяет подпись штампа времени и то, что он выдан на данный хеш SHA-256.
        /// При ошибке бросает CryptographicException.
        /// </summary>
        /// <param name="token">Штамп времени (ContentInfo с SignedData).</param>
        /// <param name="hash">Ожидаемый хеш SHA-256 заверенных данных.</param>
        /// <param name="certificate">Сертификат сервера штампов времени.</param>
        internal static TimeStampInfo Check(byte[] token, byte[] hash, out X509Certificate2 certificate)
        {
            try
            {
                var cms = new SignedCms();
                try
                {
                    cms.Decode(token);
                }
                catch (CryptographicException e)
                {
                    throw new CryptographicException("Некорректный штамп времени: " + e.Message, e);
                }
                if (cms.ContentInfo.ContentType.Value != TstInfoOid || cms.SignerInfos.Count == 0)
                    throw new CryptographicException("Это не штамп времени");
                SignerInfo signer = cms.SignerInfos[0];
                try
                {
                    signer.CheckSignature(true);
                }
                catch (CryptographicException e)
                {
                    throw new CryptographicException("Подпись штампа времени неверна: " + e.Message, e);
                }
                certificate = signer.Certificate;

                // На .NET Framework содержимое не-data может прийти вместе с обёрткой OCTET STRING
                byte[] content = cms.ContentInfo.Content;
                if (content.Length > 0 && content[0] == 0x04)
                    content = new AsnReader(content, AsnEncodingRules.BER).ReadOctetString();

                AsnReader tst = new AsnReader(content, AsnEncodingRules.BER).ReadSequence();
                tst.ReadInteger();            // version
                tst.ReadObjectIdentifier();   // policy
                AsnReader imprint = tst.ReadSequence();
                string algorithm = imprint.ReadSequence().ReadObjectIdentifier();
                byte[] hashed = imprint.ReadOctetString();
                var info = new TimeStampInfo
                {
                    SerialNumber = tst.ReadInteger(),
                    GenTime = tst.ReadGeneralizedTime().UtcDateTime
                };
                while (tst.HasData)
                {
                    if (tst.PeekTag().HasSameClassAndValue(Asn1Tag.Integer))
                        info.Nonce = tst.ReadInteger();
                    else
                        tst.ReadEncodedValue(); // accuracy, ordering, tsa, extensions
                }
                if (algorithm != Sha256Oid || !hashed.SequenceEqual(hash))
                    throw new CryptographicException("Штамп времени выдан на другие данные");
                return info;
            }
            catch (AsnContentException e)
            {
                throw new CryptographicException("Некорректный штамп времени: " + e.Message, e);
            }
        }
    }
}

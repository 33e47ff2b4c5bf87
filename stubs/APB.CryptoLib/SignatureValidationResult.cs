// Заменитель внешней библиотеки подписи APB.CryptoLib: результат проверки одной подписи.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using APB.CryptoLib.Core;

namespace APB.CryptoLib
{
    /// <summary>Результат проверки одной подписи документа.</summary>
    public class SignatureValidationResult
    {
        /// <summary>Сертификат подписавшего (null, если его нет в подписи).</summary>
        public X509Certificate2 Certificate { get; internal set; }

        /// <summary>Время подписания (местное) из подписанных атрибутов.</summary>
        public DateTime? SigningTime { get; internal set; }

        /// <summary>Подпись соответствует данным (и штамп времени, если есть, верен).</summary>
        public bool IsValid { get; internal set; }

        /// <summary>Цепочка сертификата подписавшего построена без ошибок.</summary>
        public bool CertificateValid { get; internal set; }

        /// <summary>Что не так с подписью или сертификатом.</summary>
        public string Message { get; internal set; }

        /// <summary>Состояние цепочки сертификата; не пусто, если CertificateValid == false.</summary>
        public X509ChainStatus[] ChainStatus { get; internal set; } = new X509ChainStatus[0];

        /// <summary>Сведения штампа времени (null, если штампа нет).</summary>
        public TimeStampInfo TimeStampInfo { get; internal set; }

        /// <summary>Сертификат сервера штампов времени (null, если штампа нет).</summary>
        public X509Certificate2 TimeStampCertificate { get; internal set; }

        /// <summary>Проверяет цепочку сертификата подписавшего и заполняет CertificateValid и ChainStatus.</summary>
        /// <param name="extra">Сертификаты из подписи, которые могут войти в цепочку.</param>
        internal void CheckChain(X509Certificate2Collection extra)
        {
            string reason = "Не удалось построить цепочку сертификатов";
            if (Certificate == null)
                reason = "В подписи нет сертификата подписавшего";
            else
            {
                try
                {
                    using (var chain = new X509Chain())
                    {
                        if (extra != null)
                            chain.ChainPolicy.ExtraStore.AddRange(extra);
                        CertificateValid = chain.Build(Certificate);
                        ChainStatus = chain.ChainStatus;
                    }
                }
                catch (CryptographicException e)
                {
                    CertificateValid = false;
                    reason += ": " + e.Message;
                }
            }
            if (!CertificateValid && ChainStatus.Length == 0)
                ChainStatus = new[] { new X509ChainStatus { Status = X509ChainStatusFlags.PartialChain, StatusInformation = reason } };
        }

        /// <summary>Заполняет Message по итогам проверки.</summary>
        internal void SetMessage(string failure)
        {
            if (failure != null)
                Message = failure;
            else if (!CertificateValid)
                Message = "Сертификат подписавшего не прошёл проверку: " + ChainStatus[0].StatusInformation;
            else
                Message = "Подпись действительна";
        }
    }
}

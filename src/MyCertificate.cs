using System;
using System.Security.Cryptography.X509Certificates;

namespace GarvoLin
{
    /// <summary>
    /// Подпись документа и результат ее проверки
    /// </summary>
    public class MyCertificate
    {
        /// <summary>
        /// Сертификат подписанта
        /// </summary>
        public X509Certificate2 Certificate;
        /// <summary>
        /// Время подписания
        /// </summary>
        public DateTime date;
        public string rootThumbprint;
        /// <summary>
        /// Подпись верна
        /// </summary>
        public bool isValid;
        public string error;
        /// <summary>
        /// Сертификат входит в единую зону доверия
        /// </summary>
        public bool iz_zona;
        public string waring;
        /// <summary>
        /// Штамп времени подписи
        /// </summary>
        public MyShtamp ShtamTime;

        public override string ToString()
        {
            string text = "Подписал: " + Certificate?.GetNameInfo(X509NameType.SimpleName, false) + " (" + date.ToString("dd.MM.yyyy HH:mm:ss") + ")";
            if (!isValid)
                return text + "\n" + error;
            if (!iz_zona)
                return text + "\n" + waring;
            return text;
        }

        /// <summary>
        /// Штамп времени
        /// </summary>
        public class MyShtamp
        {
            public DateTime date;
            /// <summary>
            /// Сертификат службы штампов времени
            /// </summary>
            public X509Certificate2 Certificate;
            public string Nonce;
            public string SerialNumber;

            public override string ToString()
            {
                return "            Штамп времени: " + date.ToString("dd.MM.yyyy HH:mm:ss") + ", выдан: " + Certificate?.GetNameInfo(X509NameType.SimpleName, false);
            }
        }
    }
}

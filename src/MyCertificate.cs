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
        public X509Certificate2 Certificate1;
        /// <summary>
        /// Время подписания
        /// </summary>
        public DateTime date;
        public string rootThumbprint;
        /// <summary>
        /// Подпись верна
        /// </summary>
        public bool flag;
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
            string text = "Подписал: " + Certificate1?.GetNameInfo(X509NameType.SimpleName, false) + " (" + date.ToString("dd.MM.yyyy HH:mm:ss") + ")";
            if (!flag)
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
            public X509Certificate2 Certificate1;
            public string Nonce;
            public string SerialNumber;

            public override string ToString()
            {
                return "            Штамп времени: " + date.ToString("dd.MM.yyyy HH:mm:ss") + ", выдан: " + Certificate1?.GetNameInfo(X509NameType.SimpleName, false);
            }
        }
    }
}

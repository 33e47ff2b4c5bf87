using System.Security.Cryptography.X509Certificates;

namespace GarvoLin
{
    /// <summary>
    /// Сертификат из личного хранилища пользователя
    /// </summary>
    public class MyCert
    {
        /// <summary>
        /// Отображаемое имя: владелец, организация и срок действия
        /// </summary>
        public string Name;
        /// <summary>
        /// Имя владельца
        /// </summary>
        public string ShortName;
        public string Thumbprint;
        /// <summary>
        /// Прошел ли сертификат проверку
        /// </summary>
        public bool IsValid;
        /// <summary>
        /// Сертификат для подписи
        /// </summary>
        public X509Certificate2 Cert;
        /// <summary>
        /// Сертификат для шифрования и расшифровки
        /// </summary>
        public X509Certificate2 CertForCrypt;
        private string _rootThumbprint = "";

        /// <summary>
        /// Пустой конструктор
        /// </summary>
        public MyCert() { }

        /// <summary>
        /// Конструктор по имени и отпечатку (сам сертификат ищется в хранилище по отпечатку)
        /// </summary>
        public MyCert(string name, string thumbprint)
        {
            Name = name;
            Thumbprint = thumbprint;
        }

        public void SetRootThumbprint(string thumbprint)
        {
            _rootThumbprint = thumbprint;
        }

        /// <summary>
        /// Отпечаток корневого сертификата цепочки
        /// </summary>
        public string GetRootThumbprint()
        {
            return _rootThumbprint;
        }

        /// <summary>
        /// Показывает сертификат в системном окне просмотра
        /// </summary>
        public void DisplayCert()
        {
            X509Certificate2UI.DisplayCertificate(Cert ?? CertForCrypt);
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Name))
                return Name;
            X509Certificate2 cert = Cert ?? CertForCrypt;
            return cert == null ? "" : cert.Subject;
        }
    }
}

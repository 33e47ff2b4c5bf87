using System.Security.Cryptography.X509Certificates;
using APB.CryptoLib.Xades;
using System.Xml;
using APB.CryptoLib.Xades.Upgraders;
using APB.CryptoLib;
using APB.CryptoLib.Cades.Upgraders;
using GarvoLin.SignedData;
using System.Windows;
using System.IO;
using APB.CryptoLib.Xades.Signature.Parameters;
using APB.CryptoLib.Xades.Crypto;
using System.Collections.Generic;

namespace GarvoLin
{
    public class Edoc
    {
        /// <summary>
        /// Путь к файлу в оригинальнои кодиповке
        /// </summary>
        public string Container;
        /// <summary>
        /// Путь к файлу в BASE64-кодировке конвертированный из Container
        /// </summary>
        public string Signature;
        /// <summary>
        /// Путь к файлу который выдается пользователю
        /// </summary>
        public string Modfile;

        public Stream xmlStream;

        public XmlDocument xmlDocument;
        
        /// <summary>
        /// Список приложений
        /// </summary>
        public List<Appl> Applications = new List<Appl>();

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="container">Оригинальный контейнер</param>
        /// <param name="signature">Контейнер в зашифрованном виде</param>
        /// <param name="modfile">Контейнер в том виде, в котором был получен от Министерства</param>
        public Edoc(string container, string signature, string modfile)
        {
            Container = container;
            Signature = signature;
            Modfile = modfile;
        }
        /// <summary>
        /// Пустой конструктор
        /// </summary>
        public Edoc()
        {
            Container = System.IO.Path.GetTempFileName();
            Signature = "";
            Modfile = System.IO.Path.GetTempFileName();
        }

        /// <summary>
        /// Удаление временных файлов, кторые создавались для взаимодействия с библиотекой и задания
        /// </summary>
        public void Delete()
        {
            if (File.Exists(Container))
                File.Delete(Container);
            if (File.Exists(Modfile))
                File.Delete(Modfile);
            foreach (Appl app in Applications)
            {
                File.Delete(app.Href);
            }
            Applications = null;
            Container = null;
            Signature = null;
            Modfile = null;
        }
    }
}

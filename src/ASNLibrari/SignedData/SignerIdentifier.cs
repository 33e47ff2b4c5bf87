using System;
using GarvoLin.ASN;
using GarvoLin.SignedData;

namespace ASNLibrari.SignedData
{
    /// <summary>
    /// Идентификатор подписчика
    /// </summary>
    class SignerIdentifier
    {
        /// <summary>
        /// Издатель
        /// </summary>
        public Name Issuer;
        
        /// <summary>
        /// Идентфикатор ключа подписчика
        /// </summary>
        public string SubjectKeyIdentifier;

        /// <summary>
        /// Пустой конструктор
        /// </summary>
        public SignerIdentifier()
        { }

        /// <summary>
        /// Конструктор по ASN-структуре
        /// </summary>
        /// <param name="node"></param>
        public SignerIdentifier(Asn1Node node)
        {
            try
            {
                Issuer = new Name(node.GetChildNode(0));
            }
            catch (Exception) { Issuer = null; }

            try
            {
                SubjectKeyIdentifier = node.GetChildNode(1).GetDataStr(false);
            }
            catch (Exception) { SubjectKeyIdentifier = null; }



        }
    }

}

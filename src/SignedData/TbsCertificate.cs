using System;
using GarvoLin.ASN;

namespace GarvoLin.SignedData
{
    /// <summary>
    /// Подписываемая часть сертификата (TBSCertificate)
    /// </summary>
    public class TbsCertificate
    {
        /// <summary>
        /// Серийный номер: байты INTEGER в шестнадцатеричном виде (как X509Certificate2.SerialNumber)
        /// </summary>
        public string SerialNumber;

        /// <summary>
        /// Алгоритм подписи
        /// </summary>
        public AlgorithmIdentifier Signature;

        /// <summary>
        /// Издатель
        /// </summary>
        public Name Issuer;

        /// <summary>
        /// Владелец
        /// </summary>
        public Name Subject;

        /// <summary>
        /// Пустой конструктор
        /// </summary>
        public TbsCertificate() { }

        /// <summary>
        /// Конструктор по ASN-структуре
        /// </summary>
        /// <param name="node"></param>
        public TbsCertificate(Asn1Node node)
        {
            // Версия [0] EXPLICIT необязательна: если она есть, остальные поля сдвигаются на один
            int k = 0;
            try { if (node.GetChildNode(0).Tag == 0xA0) k = 1; }
            catch (Exception) { }

            try { SerialNumber = node.GetChildNode(k).GetDataStr(false); }
            catch (Exception) { SerialNumber = null; }
            try { Signature = new AlgorithmIdentifier(node.GetChildNode(k + 1)); }
            catch (Exception) { Signature = null; }
            try { Issuer = new Name(node.GetChildNode(k + 2)); }
            catch (Exception) { Issuer = null; }
            // k + 3 — срок действия (Validity)
            try { Subject = new Name(node.GetChildNode(k + 4)); }
            catch (Exception) { Subject = null; }
        }
    }
}

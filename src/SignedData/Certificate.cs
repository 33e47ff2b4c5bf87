/*
 * Builds a certificate from an ASN.1 node: children 0, 1 and 2 become the to-be-signed part, the
 * signature algorithm and the signature value, and the node's own serialized form is stored in b.
 * Each step is guarded separately, so a part that fails is left null while the rest are still
 * filled.
 */
using System;
using System.IO;
using GarvoLin.ASN;

namespace GarvoLin.SignedData
{
    public class Certificate
    {
        public TbsCertificate TbsCertificate;
        public AlgorithmIdentifier SignatureAlgorithm;
        public string SignatureValue;
        public byte[] b;

        public Certificate() { }
        public Certificate(Asn1Node node)
        {
            try { TbsCertificate = new TbsCertificate(node.GetChildNode(0)); }
            catch { TbsCertificate = null; }
            try { SignatureAlgorithm = new AlgorithmIdentifier(node.GetChildNode(1)); }
            catch { SignatureAlgorithm = null; }
            try { SignatureValue = node.GetChildNode(2).GetDataStr(false); }
            catch { SignatureValue = null; }
            try
            {
                using (var ms = new MemoryStream())
                {
                    node.SaveData(ms);
                    b = ms.ToArray();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

/*
 * Fills Algorithm from the first child of an ASN.1 node and Parameters from the second when
 * present, leaving either null if reading fails.
 */
using GarvoLin.ASN;

namespace GarvoLin.SignedData
{
    public class AlgorithmIdentifier
    {
        public string Algorithm;
        public object Parameters;

        public AlgorithmIdentifier() { }
        public AlgorithmIdentifier(Asn1Node node)
        {
            try { Algorithm = node.GetChildNode(0).GetDataStr(false); }
            catch { Algorithm = null; }
            try { if (node.ChildNodeCount > 1)Parameters = node.GetChildNode(1).GetDataStr(false); }
            catch { Parameters = null; }
        }
    }
}

/*
 * Plain holder for a certificate list's signed body, its algorithm and its signature value.
 */
namespace GarvoLin.SignedData
{
    class CertificateList
    {
        public TBSCertList tbsCertList;
        public AlgorithmIdentifier signatureAlgorithm;
        public string signatureValue;

        public CertificateList() { }
    }
}

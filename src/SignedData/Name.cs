using System;
using System.Collections.Generic;
using GarvoLin.ASN;

namespace GarvoLin.SignedData
{
    /// <summary>
    /// Имя X.500 (издатель или владелец сертификата)
    /// </summary>
    public class Name
    {
        /// <summary>
        /// Имя текстом, например "CN=Иванов, O=Org, C=RU": компоненты идут от последнего RDN
        /// к первому, как в X509Certificate2.Subject; несколько атрибутов одного RDN соединяются
        /// через " + ", значения не экранируются
        /// </summary>
        public string Value;

        /// <summary>
        /// Краткие названия типов атрибутов; остальные выводятся идентификатором
        /// </summary>
        private static readonly Dictionary<string, string> ShortNames = new Dictionary<string, string>
        {
            { "2.5.4.3", "CN" }, { "2.5.4.4", "SN" }, { "2.5.4.5", "SERIALNUMBER" },
            { "2.5.4.6", "C" }, { "2.5.4.7", "L" }, { "2.5.4.8", "S" }, { "2.5.4.9", "STREET" },
            { "2.5.4.10", "O" }, { "2.5.4.11", "OU" }, { "2.5.4.12", "T" }, { "2.5.4.42", "G" },
            { "1.2.840.113549.1.9.1", "E" }
        };

        /// <summary>
        /// Пустой конструктор
        /// </summary>
        public Name() { }

        /// <summary>
        /// Конструктор по ASN-структуре (последовательность RDN)
        /// </summary>
        /// <param name="node"></param>
        public Name(Asn1Node node)
        {
            try
            {
                var rdns = new List<string>();
                for (int i = 0; i < node.ChildNodeCount; i++)
                {
                    Asn1Node rdn = node.GetChildNode(i);
                    var parts = new List<string>();
                    for (int j = 0; j < rdn.ChildNodeCount; j++)
                    {
                        Asn1Node atv = rdn.GetChildNode(j);
                        string type = atv.GetChildNode(0).GetDataStr(false);
                        string shortName;
                        if (ShortNames.TryGetValue(type, out shortName))
                            type = shortName;
                        parts.Add(type + "=" + atv.GetChildNode(1).GetDataStr(false));
                    }
                    rdns.Insert(0, string.Join(" + ", parts));
                }
                Value = string.Join(", ", rdns);
            }
            catch (Exception) { Value = null; }
        }
    }
}

namespace GarvoLin.SignedData
{
    /// <summary>
    /// Подписываемая часть списка отозванных сертификатов (TBSCertList)
    /// </summary>
    class TBSCertList
    {
        /// <summary>
        /// Версия (необязательна)
        /// </summary>
        public string version;

        /// <summary>
        /// Алгоритм подписи
        /// </summary>
        public AlgorithmIdentifier signature;

        /// <summary>
        /// Издатель
        /// </summary>
        public Name issuer;

        /// <summary>
        /// Время выпуска списка
        /// </summary>
        public string thisUpdate;

        /// <summary>
        /// Время следующего выпуска (необязательно)
        /// </summary>
        public string nextUpdate;

        /// <summary>
        /// Отозванные сертификаты (необязательно)
        /// </summary>
        public object revokedCertificates;

        /// <summary>
        /// Расширения списка (необязательно)
        /// </summary>
        public object crlExtensions;

        /// <summary>
        /// Пустой конструктор
        /// </summary>
        public TBSCertList() { }
    }
}

// Заменитель внешней библиотеки подписи APB.CryptoLib: перечисления параметров подписи.

namespace APB.CryptoLib.Cades.Upgraders
{
    /// <summary>Формат подписи CMS.</summary>
    public enum SignatureFormat
    {
        /// <summary>Базовая подпись: время подписания и сертификат подписавшего.</summary>
        CAdES_BES,
        /// <summary>Подпись со штампом времени от сервера TSP (если задан его адрес).</summary>
        CAdES_X_Long
    }
}

namespace APB.CryptoLib.Xades.Upgraders
{
    /// <summary>Формат подписи XML.</summary>
    public enum SignatureFormat
    {
        /// <summary>Базовая подпись: время подписания и сертификат подписавшего.</summary>
        CAdES_BES,
        /// <summary>Подпись со штампом времени от сервера TSP (если задан его адрес).</summary>
        CAdES_X_Long
    }
}

namespace APB.CryptoLib.Xades.Crypto
{
    /// <summary>Алгоритм хеширования.</summary>
    public enum DigestMethod
    {
        /// <summary>SHA-256.</summary>
        SHA256
    }

    /// <summary>Алгоритм подписи XML.</summary>
    public enum SignatureMethod
    {
        /// <summary>RSA с хешем SHA-256.</summary>
        RSAwithSHA256
    }
}

namespace APB.CryptoLib.Xades.Signature.Parameters
{
    /// <summary>Способ размещения подписи XML.</summary>
    public enum SignaturePackaging
    {
        /// <summary>Подпись внутри подписываемого документа.</summary>
        ENVELOPED
    }
}

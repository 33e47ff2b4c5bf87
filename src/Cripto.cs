/*
 * Connects the signing library and the CurrentUser certificate store to the rest of the
 * application. It lists usable signing certificates, signs XML either as a stream or as an
 * XmlDocument, and verifies the signatures in either form. A certificate chosen from
 * GelAllCertificates is looked up again by thumbprint in GetCertificate before each signing call.
 * Signing uses CAdES-BES unless the IsUseTSP setting is on; then it uses CAdES-X Long with the
 * configured timestamp server address. Store errors are logged or shown in message boxes, while
 * signing and verification errors are rethrown with a prefixed message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using APB.CryptoLib.Cades.Upgraders;
using APB.CryptoLib.Xades.Crypto;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Xml;

namespace GarvoLin
{
    public static class Cripto
    {
        /// <summary>
        /// Надстройка над библиотечной функцией получения всех доступных сертификатов
        /// </summary>
        /// <returns>Список всех доступных сертификатов в личном хранилише пользователя</returns>
        public static List<MyCert> GelAllCertificates()
        {

            // The logger is initialised on every call of this method, before anything else is
            // logged here.
            Logger.InitLogger();
            Logger.Log.Info("Запуск логгера");
            List<MyCert> mycert = new List<MyCert>();
            try
            {
                X509Store store = new X509Store(StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                try
                {

                    // Keeps only certificates whose validity period covers the current local time.
                    // The false argument stops Find from also requiring a valid chain; chain
                    // validity is checked per certificate with Verify below.
                    X509Certificate2Collection certificates = store.Certificates.Find(
                    X509FindType.FindByTimeValid, System.DateTime.Now, false);
                    X509Certificate2Enumerator en = certificates.GetEnumerator();
                    while (en.MoveNext())
                    {
                        X509Certificate2 currentCert = en.Current;
                        // A certificate without a private key cannot sign, so it is left out of
                        // the list.
                        if (currentCert.HasPrivateKey)
                        {
                            MyCert cert = new MyCert();
                            cert.Name = CertToFullString(currentCert);
                            cert.Thumbprint = currentCert.Thumbprint;
                            cert.Cert = currentCert;
                            // The root thumbprint comes from a freshly built chain; Get_Thumbprint
                            // returns an empty string when building throws.
                            cert.SetRootThumbprint(Get_Thumbprint(currentCert));
                            // Verify runs a chain check with the default policy. A failed check
                            // only marks the entry invalid; the certificate is still added to the
                            // list.
                            if (currentCert.Verify())
                                cert.IsValid = true;
                            else
                                cert.IsValid = false;
                            cert.ShortName = CertToShotString(currentCert);


                            mycert.Add(cert);
                        }

                    }

                }
                catch (Exception e)
                {
                    // An exception during enumeration ends the loop, but the certificates
                    // collected before it are still returned.
                    Logger.Log.Info("Ошибка при перечислении сертификатов: " + e.Message);
                }
                finally
                {

                    store.Close();
                }

            }
            catch (Exception e)
            {
                // Failing to create or open the store is both logged and shown to the user, and
                // the method then returns an empty list.
                Logger.Log.Info("Возникла ошибка при попытке обращения к хранилишу сертифекатов: " + e.Message);
                System.Windows.MessageBox.Show("Возникла ошибка при попытке обращения к хранилишу сертифекатов: " + e.Message);
            }
            return mycert;
        }
        /// <summary>
        /// Позволяет получить конкретный сертификат с выбранным отпечатком
        /// </summary>
        /// <param name="seleCert">Сертификат</param>
        /// <returns> сертифекат</returns>
        private static X509Certificate2 GetCertificate(MyCert seleCert)
        {
            // Finds the chosen certificate again in the store by its thumbprint. It returns null
            // after showing a message box when seleCert is null, when nothing matches, or when the
            // store throws.
            try
            {
                X509Store store = new X509Store(StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                try
                {
                    if (seleCert != null)
                    {

                        X509Certificate2Collection found = store.Certificates.Find(
                            X509FindType.FindByThumbprint, seleCert.Thumbprint, false);
                        // Because validOnly is false, a match is returned even if the certificate
                        // has expired since it was listed; when there are duplicates, the first
                        // one is used.
                        if (found.Count > 0)
                            return found[0];
                    }
                    System.Windows.MessageBox.Show("Выбранный сертифекат не найден");
                    return null;

                }
                catch (Exception exception1)
                {
                    System.Windows.MessageBox.Show("Возникла ошибка при попытке обращения к хранилишу сертифекатов: " + exception1.Message);
                    return null;
                }
                finally
                {

                    store.Close();
                }
            }
            catch (Exception exception2)
            {
                System.Windows.MessageBox.Show("Возникла ошибка при попытке обращения к хранилишу сертифекатов: " + exception2.Message);
                return null;
            }

        }

        /// <summary>
        /// Вызывает функцию подписания XML документа и возвращает результат в виде xml - документа
        /// </summary>
        /// <param name="xmlDocument">Файл xml - документа</param>
        /// <param name="seleCert">Сертификат которым будет произваться подписание</param>
        /// <param name="isFirst">Является ли подпись первои</param>
        /// <returns>Подписанный документ</returns>
        public static Stream FileSignCadesBes(Stream xmlDocument, MyCert seleCert, bool isFirst = true, bool isParallelSignature = false)
        {
            // GetCertificate has already shown a message to the user if it returns null here.
            X509Certificate2 certificate = GetCertificate(seleCert);
            Stream Result;
            // CAdES-BES is the default. With IsUseTSP on, the format becomes CAdES-X Long and
            // adress holds the configured timestamp server; otherwise adress stays null.
            SignatureFormat format = SignatureFormat.CAdES_BES;
            string adress = null;
            if (Properties.Settings.Default.IsUseTSP)
            {
                format = SignatureFormat.CAdES_X_Long;
                adress = Properties.Settings.Default.AdressTSP;
            }
            try
            {
                // A first signature and any parallel signature both go to SignXml with the
                // parallel flag passed through. Only a non-first, non-parallel signature goes to
                // CoSignXml, so isFirst is ignored whenever isParallelSignature is true.
                if (!isParallelSignature)
                {
                    if (isFirst)
                    {
                        Result = APB.CryptoLib.PELDERIX.PelderixSign.SignXml(xmlDocument, certificate,
                            DigestMethod.SHA256, format, isParallelSignature, adress);
                    }
                    else
                    {
                        Result = APB.CryptoLib.PELDERIX.PelderixSign.CoSignXml(xmlDocument, certificate,
                            DigestMethod.SHA256, format, adress);
                    }
                }
                else
                {
                    Result = APB.CryptoLib.PELDERIX.PelderixSign.SignXml(xmlDocument, certificate,
                            DigestMethod.SHA256, format, isParallelSignature, adress);
                }

            }
            catch (Exception e)
            {
                // The input stream is rewound before rethrowing, so the caller can read the
                // document again from its start.
                xmlDocument.Seek(0, System.IO.SeekOrigin.Begin);
                throw new Exception("Возникла ошибка при попытке осуществить поддписание документа: " + e.Message);
            }


            return Result;

        }

        /// <summary>
        /// Signs an in-memory XmlDocument through the XAdES library as an enveloped signature with
        /// RSA-SHA256. It uses the same IsUseTSP switch as FileSignCadesBes, but passes an empty
        /// string rather than null when no timestamp server is used.
        /// </summary>
        public static XmlDocument FileSignCadesBesX(XmlDocument xmlDocument, MyCert seleCert)
        {
            X509Certificate2 certificate = GetCertificate(seleCert);
            APB.CryptoLib.Xades.Signature.Parameters.SignaturePackaging signFormat = APB.CryptoLib.Xades.Signature.Parameters.SignaturePackaging.ENVELOPED;
            APB.CryptoLib.Xades.Upgraders.SignatureFormat signType = APB.CryptoLib.Xades.Upgraders.SignatureFormat.CAdES_BES;
            APB.CryptoLib.Xades.Crypto.SignatureMethod signMethod = SignatureMethod.RSAwithSHA256;
            string tspAdress = "";

            if (Properties.Settings.Default.IsUseTSP)
            {
                signType = APB.CryptoLib.Xades.Upgraders.SignatureFormat.CAdES_X_Long;
                tspAdress = Properties.Settings.Default.AdressTSP;
            }

            try
            {
                return APB.CryptoLib.Xades.XadesSign.SignXml(xmlDocument, certificate, signFormat,
                    signMethod, signType, tspAdress, "electronic-document", null, null);

            }
            catch (Exception e)
            {
                // The signing library's error is wrapped with a prefix. Unlike FileSignCadesBes,
                // this method has no stream to rewind.
                throw new Exception("Возникла ошибка при попытке осуществить поддписание документа: " + e.Message);
            }


        }

        #region === Файловая проверка электронного документа ===
        /// <summary>
        /// Надстройка над библиотечной функцией проверки подленности электронного документа
        /// </summary>
        /// <param name="xmlDocument"> xml - документ</param>
        /// <returns>список подписей к документу</returns>
        public static List<MyCertificate> FileVerifySignature(Stream xmlDocument)
        {
            // An exception from the library aborts the whole call. Problems with a single
            // signature are instead reported through that entry's isValid and error fields.
            List<MyCertificate> mycerts = new List<MyCertificate>();
            try
            {
                APB.CryptoLib.SignatureValidationResult[] readResult = APB.CryptoLib.PELDERIX.PelderixSign.VerifyXml(xmlDocument);
                // The stream is rewound after verification so the caller can use the document
                // again. It is not rewound if VerifyXml throws.
                xmlDocument.Seek(0, System.IO.SeekOrigin.Begin);
                foreach (var item in readResult)
                {
                    MyCertificate cert = new MyCertificate();
                    cert.Certificate = item.Certificate;
                    // A signature with no signing time gets DateTime's default value,
                    // DateTime.MinValue.
                    cert.date = item.SigningTime.GetValueOrDefault();
                    cert.rootThumbprint = Get_Thumbprint(item.Certificate);
                    // The three checks cover every case exactly once. Both flags true gives a
                    // valid entry. An invalid signature reports the library message. A valid
                    // signature with an invalid certificate reports the first chain status text,
                    // or the library message when the chain status is empty.
                    if (item.IsValid && item.CertificateValid)
                    {
                        cert.isValid = true;

                    }
                    if (!item.IsValid)
                    {
                        cert.isValid = false;
                        cert.error = "Не удалось проверить подпись из-за ошибки: " + item.Message;
                    }
                    if (item.IsValid && !item.CertificateValid)
                    {
                        cert.isValid = false;
                        cert.error = "Не удалось проверить подпись из-за ошибки: " + (item.ChainStatus.Length > 0 ? item.ChainStatus[0].StatusInformation : item.Message);
                    }

                    // The trust-zone flag is independent of isValid: a valid signature can still
                    // carry this warning when its chain root is not one of the thumbprints in
                    // CommonFunctions. An empty thumbprint from a failed chain build always fails
                    // this check.
                    if (!CommonFunctions.CheckRootCertificate(cert.rootThumbprint))
                    {
                        cert.iz_zona = false;
                        cert.waring = "            Cертификат не входит в единую зону доверия ПМР";
                    }
                    else
                        cert.iz_zona = true;

                    // Timestamp details are filled in only when the signature carries a timestamp
                    // token. The generation time is converted to local time, and nonce and serial
                    // number are stored as strings.
                    if (item.TimeStampInfo != null)
                    {
                        cert.ShtamTime = new MyCertificate.MyShtamp();
                        cert.ShtamTime.date = item.TimeStampInfo.GenTime.ToLocalTime();
                        cert.ShtamTime.Certificate = item.TimeStampCertificate;
                        cert.ShtamTime.Nonce = item.TimeStampInfo.Nonce.ToString();
                        cert.ShtamTime.SerialNumber = item.TimeStampInfo.SerialNumber.ToString();
                    }
                    mycerts.Add(cert);
                }

            }
            catch (Exception e)
            {
                throw new Exception("Не удалось проверить подписи документа: " + e.Message);
            }
            return mycerts;
        }

        /// <summary>
        /// Maps results exactly as FileVerifySignature does, but for an XmlDocument verified by the
        /// XAdES library, so there is no stream position to restore.
        /// </summary>
        public static List<MyCertificate> FileVerifySignatureX(XmlDocument xmlDocument)
        {
            List<MyCertificate> mycerts = new List<MyCertificate>();
            try
            {
                APB.CryptoLib.SignatureValidationResult[] readResult = APB.CryptoLib.Xades.XadesSign.VerifyXml(xmlDocument);
                foreach (var item in readResult)
                {
                    MyCertificate cert = new MyCertificate();
                    cert.Certificate = item.Certificate;
                    cert.date = item.SigningTime.GetValueOrDefault();
                    cert.rootThumbprint = Get_Thumbprint(item.Certificate);
                    if (item.IsValid && item.CertificateValid)
                    {
                        cert.isValid = true;

                    }
                    if (!item.IsValid)
                    {
                        cert.isValid = false;
                        cert.error = "Не удалось проверить подпись из-за ошибки: " + item.Message;
                    }
                    if (item.IsValid && !item.CertificateValid)
                    {
                        cert.isValid = false;
                        cert.error = "Не удалось проверить подпись из-за ошибки: " + (item.ChainStatus.Length > 0 ? item.ChainStatus[0].StatusInformation : item.Message);
                    }

                    if (!CommonFunctions.CheckRootCertificate(cert.rootThumbprint))
                    {
                        cert.iz_zona = false;
                        cert.waring = "            Cертификат не входит в единую зону доверия ПМР";
                    }
                    else
                        cert.iz_zona = true;

                    if (item.TimeStampInfo != null)
                    {
                        cert.ShtamTime = new MyCertificate.MyShtamp();
                        cert.ShtamTime.date = item.TimeStampInfo.GenTime.ToLocalTime();
                        cert.ShtamTime.Certificate = item.TimeStampCertificate;
                        cert.ShtamTime.Nonce = item.TimeStampInfo.Nonce.ToString();
                        cert.ShtamTime.SerialNumber = item.TimeStampInfo.SerialNumber.ToString();
                    }

                    mycerts.Add(cert);
                }

            }
            catch (Exception e)
            {
                throw new Exception("Не удалось проверить подписи документа: " + e.Message);
            }
            return mycerts;
        }
        #endregion

        #region === Вспомогательные ===

        /// <summary>
        /// Преобразует данные о сертификате из сложной структуры в короткую отображаемую строку вида
        /// {Имя владельца};{Имя организации} (Сертификат действет до {Дата истечения})
        /// </summary>
        /// <param name="myCert">X.509 сертификат издателя</param>
        /// <returns>Строку с данными по сертификату</returns>
        private static string CertToFullString(X509Certificate2 myCert)
        {
            // Builds "CN; O (Действует до: dd.MM.yyyy HH:mm:ss)" from the subject and the local
            // expiry time, dropping the organisation when O is absent. For example, the subject
            // "CN=User, O=Org" gives "User; Org (Действует до: …)". Any exception produces a fixed
            // error text instead.
            try
            {
                string cert = "";
                string certStr = myCert.SubjectName.Name;
                string org = Get_Value(certStr, "O");
                string CN = Get_Value(certStr, "CN");
                string toTime = myCert.NotAfter.ToString("dd.MM.yyyy HH:mm:ss");
                if (org != null)
                    cert = CN + "; " + org;
                else
                    cert = CN;
                cert = cert + " (Действует до: " + toTime + ")";
                return cert;
            }
            catch
            {
                return "Ошибка получения данных о сертифекате";
            }
        }


        /// <summary>
        /// Преобразует данные о сертификате из сложной структуры в короткую отображаемую строку вида
        /// {Имя владельца}
        /// </summary>
        /// <param name="myCert">X.509 сертификат издателя</param>
        /// <returns>Строку с данными по сертификату</returns>
        private static string CertToShotString(X509Certificate2 myCert)
        {
            try
            {
                // Returns null when the subject has no CN entry.
                string certStr = myCert.SubjectName.Name;
                return Get_Value(certStr, "CN");
            }
            catch
            {
                return "Ошибка получения данных о сертифекате";
            }
        }

        /// <summary>
        /// Получает значение поля из имени субъекта сертификата
        /// </summary>
        /// <param name="allText">Имя субъекта сертификата</param>
        /// <param name="paramName">ключевое слово с именем</param>
        /// <returns>Строку с данными по сертификату</returns>
        internal static string Get_Value(string allText, string paramName)
        {
            try
            {
                // First looks for a quoted value, in which a doubled quote stands for one quote,
                // so commas inside quotes stay part of the value. The key must sit at the start or
                // after a space and be followed directly by '=', so "O" does not match "OU=".
                Regex rx = new Regex("( " + paramName + "|^" + paramName + ")=\"([^\"]|\"\")*\"");
                MatchCollection matches = rx.Matches(allText);
                if (matches.Count > 0)
                    return matches[0].Value.Replace("\"", "").Split('=')[1];
                // An unquoted value runs up to the next comma; for example, in "CN=User, O=Org"
                // the key CN yields "User".
                rx = new Regex("( " + paramName + "|^" + paramName + ")=[^,]+");
                matches = rx.Matches(allText);
                if (matches.Count > 0)
                    return matches[0].Value.Split('=')[1];
            }
            catch
            {
                return "unknown";
            }
            // Null means the key is absent, which CertToFullString uses to leave out the
            // organisation.
            return null;
        }



        /// <summary>
        /// Получает отпечаток корневого сертификата
        /// </summary>
        /// <param name="certificate">Сертификат</param>
        /// <returns>Отпечаток корневого сертификата цепочки</returns>
        private static string Get_Thumbprint(X509Certificate2 certificate)
        {
            // Builds the chain with the default policy and returns the thumbprint of its last
            // element. That element is the root when the chain is complete, or the topmost
            // certificate reached otherwise, because the result of Build is not used. An exception
            // yields an empty string.
            try
            {
                X509Chain x509ch = new X509Chain();
                x509ch.Build(certificate);
                return x509ch.ChainElements[x509ch.ChainElements.Count - 1].Certificate.Thumbprint;
            }
            catch
            {
                return "";
            }
        }
        #endregion
    }
}

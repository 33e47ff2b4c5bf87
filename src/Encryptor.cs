using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace GarvoLin
{
    /// <summary>
    /// Wraps the AES key for one recipient certificate, writes a temp file and then lets the user
    /// copy it to a chosen place.
    /// </summary>
    public class Encryptor
    {
        X509Certificate2 certificate = null; //объект класса X509Certificate2 для получения шифрованного файла на основе всех имеющихся данных
        string encrFile = ""; //имя файла для шифрования
        string tempEncrFile = "Temp_encrypted_file_"; //имя выходного (зашифрованного) файла
        string originName = ""; //с таким именем сохранится файл



        //передаем в класс объект класа X509Certificate2
        public Encryptor(X509Certificate2 certFromStore, string incomingFile, string nameForSave)
        {
            certificate = certFromStore;
            encrFile = incomingFile;
            originName = nameForSave;
        }

        /// <summary>
        /// определяем отправителя, шифрование файла с его открытым ключом
        /// </summary>
        public void Encrypt()
        {
            // The cast succeeds only for a certificate whose public key is RSA; any other key type
            // throws here, outside the try block in EncryptFile.
            EncryptFile(encrFile, (RSACryptoServiceProvider)certificate.PublicKey.Key); // шифруем прочитанный из файла с отрытым ключом			
        }

        /// <summary>
        /// шифрование файла с его открытым ключом
        /// </summary>
        /// <param name="inFile">файл для шифрования</param>
        /// <param name="rsaPublicKey">открытый ключ для шифрования</param>
        void EncryptFile(string inFile, RSACryptoServiceProvider rsaPublicKey)
        {
            try
            {
                // Создаем объект AesManaged
                using (AesManaged aes = new AesManaged())
                {
                    aes.KeySize = 256;
                    aes.BlockSize = 128;
                    aes.Mode = CipherMode.CBC;

                    //Создаем объект шифратора
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    {

                        //создаем трансформер форматирования RSAPKCS1KeyExchangeFormatter, используем его для шифрования ключа AES		
                        RSAPKCS1KeyExchangeFormatter keyFormatter = new RSAPKCS1KeyExchangeFormatter(rsaPublicKey);
                        // The random AES key is wrapped with PKCS#1 v1.5 under the recipient key,
                        // so for a 2048-bit key this array is 256 bytes.
                        byte[] keyEncrypted = keyFormatter.CreateKeyExchange(aes.Key, aes.GetType());

                        //получаем размер ключа и инициализирующего вектора (IV)
                        byte[] LenK = new byte[4];
                        byte[] LenIV = new byte[4];
                        int lKey = keyEncrypted.Length;
                        // BitConverter uses machine byte order, little-endian on usual Windows
                        // hardware; a reader on another platform must match it.
                        LenK = BitConverter.GetBytes(lKey);
                        int lIV = aes.IV.Length;
                        // With a 128-bit block the IV is always 16 bytes, so this writes 16 as
                        // four bytes.
                        LenIV = BitConverter.GetBytes(lIV);

                        //Пишем зашифрованный файл

                        // The temp path is fixed per settings value, so each run overwrites the
                        // previous temp file; the field itself is replaced by the full path.
                        tempEncrFile = Path.GetTempPath() + tempEncrFile + Properties.Settings.Default.Encrypted;

                        using (FileStream outFs = new FileStream(tempEncrFile, FileMode.Create))
                        {
                            //записываем данные сертификата
                            string certInfo = GetCertInfo();
                            // Header layout is: certificate info text, 4-byte key length, 4-byte
                            // IV length, wrapped key, IV, then ciphertext. A reader must parse in
                            // this exact order.
                            outFs.Write(Encoding.UTF8.GetBytes(certInfo), 0, Encoding.UTF8.GetByteCount(certInfo));//информация о сертификате

                            //записываем размер и сам ключ, размер и сам вектор инициализации
                            outFs.Write(LenK, 0, 4);
                            outFs.Write(LenIV, 0, 4);
                            outFs.Write(keyEncrypted, 0, lKey);
                            outFs.Write(aes.IV, 0, lIV);


                            //use cryptostream
                            //трансформер преобразования общего порядка будет читать данные из файла
                            using (CryptoStream outStreamEncrypted = new CryptoStream(outFs, encryptor, CryptoStreamMode.Write))
                            {
                                int count = 0;

                                //устанавливаем процессу буфер байт
                                int blockSizeBytes = aes.BlockSize / 8;
                                byte[] data = new byte[blockSizeBytes];

                                using (FileStream inFs = new FileStream(inFile, FileMode.Open))
                                {
                                    do
                                    {
                                        // Reads 16 bytes at a time; a final Read returning 0 ends
                                        // the loop after a zero-length Write.
                                        count = inFs.Read(data, 0, blockSizeBytes);

                                        outStreamEncrypted.Write(data, 0, count);
                                    }
                                    while (count > 0);
                                    inFs.Close();
                                }
                                // Writes the last padded block; without it the output lacks the
                                // final PKCS7 block and cannot be decrypted.
                                outStreamEncrypted.FlushFinalBlock();
                                
                                outStreamEncrypted.Close();
                            }
                            outFs.Close();
                        }

                    }

                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Ошибка при шифровании документа"+e.ToString());
                return;
            }

            // Reached only when encryption succeeded; the catch above returns without showing the
            // save dialog.
            SaveEncryptedFileDialog();
        }

        /// <summary>
        /// Диалог сохранения шифрованного файла
        /// </summary>
        private void SaveEncryptedFileDialog()
        {
            try
            {
                // Only a ".xml" extension is swapped for the encrypted extension; other names keep
                // their extension.
                originName = originName.Replace(".xml", Properties.Settings.Default.Encrypted);
                Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "Зашифрованный документ|*"+Properties.Settings.Default.Encrypted,
                    Title = "Выберите место сохранения документа",
                    FileName = originName
                };

                //открываем диалог
                bool? result = sfd.ShowDialog();
                // ShowDialog returns null or false on cancel, and then the temp file is left in
                // place.
                if (result == true)
                {
                    SaveFile(sfd.FileName); 
                }
            }
            catch
            {
                MessageBox.Show("Ошибка при сохранении документа");
            }
        }

        /// <summary>
        /// сохраняем файл
        /// </summary>
        /// <param name="pathToFile">полный путь к файлу</param>
        private void SaveFile (string pathToFile)
        {
            try
            {
                //открываем входной поток
                using (FileStream fileStreamIncoming = new FileStream(tempEncrFile, FileMode.Open, FileAccess.Read))
                //открываем выходной поток
                using (FileStream fileStreamInZip = new FileStream(pathToFile, FileMode.Create, FileAccess.Write))
                {
                    // буфер копирования 2 мб.
                    int bufferSize = 2 * 1024 * 1024;
                    int readingBytes;
                    byte[] buffer = new byte[bufferSize];
                    do
                    {
                        //читаем из потока во внутренний буфер
                        readingBytes = fileStreamIncoming.Read(buffer, 0, bufferSize);
                        //отдаем из внутреннего буфера во внешний поток
                        fileStreamInZip.Write(buffer, 0, readingBytes);
                    } while (readingBytes == bufferSize);
                }

                // The temp file is removed only after a successful copy; any exception leaves it
                // in place.
                File.Delete(tempEncrFile);
            }
            catch
            {
                MessageBox.Show("Не удалось сохранить файл");
            }
            
        }



        /// <summary>
        /// Полунчаем информацию о сертификате в строк
        /// </summary>
        /// <returns>информация о получателе в строк</returns>
        private string GetCertInfo()
        {
            // The thumbprint tag comes first so a reader can find the recipient certificate before
            // parsing the rest.
            string borderTag = "<thumbprint>" + certificate.Thumbprint + "</thumbprint>";
            string userSertInfo = "";
            string org = ""; //воинское подразделение
            string ou = ""; //должность
            string allFirstAndLastName = certificate.GetName();
            // Каждое поле ищется в любом месте имени и кончается перед следующей запятой, а в кавычках — на своей закрывающей кавычке
            string sertUserFirstAndLastName = Cripto.Get_Value(allFirstAndLastName, "CN");
            string certOrg = Cripto.Get_Value(allFirstAndLastName, "O");
            string certOu = Cripto.Get_Value(allFirstAndLastName, "OU");
            if (certOrg != null)
                org = "; " + certOrg; //воинское подразделение
            if (certOu != null)
                ou = "; " + certOu; //должность

            // The header ends with a newline so it can be split from the binary data that follows.
            userSertInfo = borderTag + "<info>Информация о получателе: " + sertUserFirstAndLastName + org + ou + ".</info>\n";

            return userSertInfo;
        }
    }
}

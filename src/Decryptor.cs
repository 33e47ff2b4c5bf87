/*
 * Decrypts a file that carries its own AES key, wrapped with RSA. The certificate's private key
 * unwraps the AES key (PKCS#1 v1.5), and the rest of the file is decrypted with AES-CBC into a
 * temporary XML file. Decrypt must run before GetPath. GetPath returns the empty initial path if
 * decryption failed, because pathToXML is set only on success. Errors are shown in a message box
 * and never thrown to the caller.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using Microsoft.Win32;
using System.Windows;
using APB.CryptoLib.Xades;
using APB.CryptoLib.Xades.Crypto;
using System.Printing;
using System.Drawing.Printing;
using APB.CryptoLib.Xades.Upgraders;

namespace GarvoLin
{
    class Decryptor
    {
        X509Certificate2 certificate;
        string decrFile = "";
        /// <summary>
        /// Holds only a base name at first; DecryptFile replaces it with the temp folder path plus
        /// this name plus ".xml".
        /// </summary>
        string tempDecrFile = "Temp_decrypted_file_";
        string originName = "";
        string pathToXML = "";

        public Decryptor(X509Certificate2 certFromStore, string incomingFile, string nameForSave)
        {
            certificate = certFromStore;
            decrFile = incomingFile;
            originName = nameForSave;
        }

        public void Decrypt()
        {
            // GetRSAPrivateKey returns null when the certificate has no RSA private key. The
            // unwrapping step inside DecryptFile then fails, and the message box reports the
            // error.
            DecryptFile(certificate.GetRSAPrivateKey());
        }

        public string GetPath()
        {
            return pathToXML;
        }

        private void DecryptFile(RSA rsaPrivateKey)
        {
            try
            {   // Создание экземпляра класса AES для симметричного ключа
                // The key and IV come from the file; the sizes set here only have to match them.
                // The unwrapped key must be a valid AES key length for CreateDecryptor to accept
                // it.
                using (var aesM = new AesManaged())
                {
                    aesM.KeySize = 256;
                    aesM.BlockSize = 128;
                    aesM.Mode = CipherMode.CBC;

                    byte[] arrLen = new byte[4];
                    byte[] arrLenIV = new byte[4];

                    tempDecrFile = System.IO.Path.GetTempPath() + tempDecrFile + ".xml";
                    using (var inputFileStream = new FileStream(decrFile, FileMode.Open))
                    {   // Получение длины переменной IV
                        inputFileStream.Seek(0, SeekOrigin.Begin);
                        // The header begins with two length fields read with BitConverter in
                        // machine byte order: the wrapped-key length at offset 0 and the IV length
                        // at offset 4.
                        inputFileStream.Read(arrLen, 0, 3);

                        // Получение длины IV
                        inputFileStream.Seek(4, SeekOrigin.Begin);
                        inputFileStream.Read(arrLenIV, 0, 3);

                        // Преобразование длин из 4-х байтового массива в int
                        int LenK = BitConverter.ToInt32(arrLen, 0);
                        int LenIV = BitConverter.ToInt32(arrLenIV, 0);

                        // Определить позиции в потоке и т.д.
                        int startCFB = LenK + LenIV + 8;

                        // Выделить память для ключа и iv
                        byte[] KeyEncrypted = new byte[LenK];
                        // After the 8-byte header come the wrapped key, then the IV, then the
                        // ciphertext. For example, a 256-byte wrapped key and a 16-byte IV put the
                        // key at 8, the IV at 264 and the ciphertext at 280.
                        byte[] IV = new byte[LenIV];

                        // Чтение ключа и IV из файла
                        inputFileStream.Seek(8, SeekOrigin.Begin);
                        inputFileStream.Read(KeyEncrypted, 0, LenK);

                        inputFileStream.Seek((8 + LenK), SeekOrigin.Begin);
                        inputFileStream.Read(IV, 0, LenIV);

                        // Расшифровка симметричного ключа, для последующей дешифровки основной ключевой последовательности 
                        byte[] KeyDecrypted = rsaPrivateKey.Decrypt(KeyEncrypted, RSAEncryptionPadding.Pkcs1);

                        // Создание расшифровывателя. 
                         using (ICryptoTransform transform = aesM.CreateDecryptor(KeyDecrypted, IV))
                        {   // Создание потока для записи открытого текста
                            using (var outputFileStream = new FileStream(tempDecrFile, FileMode.Create))
                            {
                                int count = 0;
                                // Reads the ciphertext in 16-byte pieces (128 / 8). The piece size
                                // only affects I/O, because CryptoStream buffers across writes.
                                int blockSizeBytes = aesM.BlockSize / 8;
                                byte[] data = new byte[blockSizeBytes];

                                inputFileStream.Seek(startCFB, SeekOrigin.Begin);
                                using (var cryptoStream = new CryptoStream(outputFileStream, transform, CryptoStreamMode.Write))
                                {
                                    do
                                    {   // Чтение потока
                                        // The final pass reads 0 bytes and writes nothing, which
                                        // ends the loop.
                                        count = inputFileStream.Read(data, 0, blockSizeBytes);
                                        cryptoStream.Write(data, 0, count);
                                    }
                                    while (count > 0);
                                    // Decrypts the last block and removes its padding. A wrong key
                                    // or damaged data usually fails here with a padding error,
                                    // which the catch reports.
                                    cryptoStream.FlushFinalBlock();
                                    cryptoStream.Close();
                                }
                                outputFileStream.Close();
                            }
                            inputFileStream.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Ошибка при дешифровании документа" + e.ToString());
                // Returning here leaves pathToXML unchanged, so GetPath keeps giving its earlier
                // value.
                return;
            }
            // Set only after every stream has been closed, so the path points to a complete file.
            pathToXML = tempDecrFile;
        }

        private void SaveDecryptedFileDialog()
        {
            try
            {
                originName = originName.Replace(Properties.Settings.Default.Encrypted, ".xml");


                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "Электронный документ|*.xml",
                    Title = "Выберите место сохранения документа",
                    FileName = originName
                };


                if (saveFileDialog.ShowDialog() == true)
                {
                    SaveFile(saveFileDialog.FileName);
                }
                File.Delete(tempDecrFile);
            }
            catch
            {
                MessageBox.Show("Ошибка при сохранении документа");
            }
        }


        private void SaveFile(string pathToFile)
        {
            try
            {
                using (FileStream read = new FileStream(tempDecrFile, FileMode.Open, FileAccess.Read))
                using (FileStream write = new FileStream(pathToFile, FileMode.Create, FileAccess.Write))
                {
                    int bufferLen = 2097152;  // 2 MB
                    byte[] buffer = new byte[bufferLen];
                    int numBytes;

                    // Буффер начинает заполняться считанными байтами 
                    while ((numBytes = read.Read(buffer, 0, bufferLen)) > 0)
                    {
                        write.Write(buffer, 0, numBytes);
                    }
                }
                pathToXML = pathToFile;
                File.Delete(tempDecrFile);
            }
            catch
            {
                MessageBox.Show("Не удалось сохранить файл");
            }
        }
    }
}

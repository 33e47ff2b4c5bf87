using System;
using System.IO;
using System.Windows;
using System.Text;

namespace GarvoLin
{
    public static class Base64
    {
        public static void DecryptBase64(string fileIn, string fileOut, int bufferLen = 4096)
        {
            try
            {
                FileStream read = new FileStream(fileIn, FileMode.Open, FileAccess.Read);
                FileStream write = new FileStream(fileOut, FileMode.OpenOrCreate, FileAccess.Write);
                byte[] buffer = new byte[bufferLen];
                int numBytes;

                // Буффер начинает заполняться считанными байтами 
                while ((numBytes = read.Read(buffer, 0, bufferLen)) > 0)
                {
                    byte[] decrbuffer = (Convert.FromBase64String(Encoding.UTF8.GetString(buffer, 0, numBytes)));
                    write.Write(decrbuffer, 0, decrbuffer.Length);
                }
                write.Close();
                read.Close();
            }
            catch (Exception error)
            {
                MessageBox.Show("Не удалось сконвертировать приложение из Base64 в файл");
            }
        }
        public static void EncryptBase64(string fileIn, string fileOut, int bufferLen = 4095)
        {
            try
            {
                FileStream read = new FileStream(fileIn, FileMode.Open, FileAccess.Read);
                FileStream write = new FileStream(fileOut, FileMode.OpenOrCreate, FileAccess.Write);
                byte[] buffer = new byte[bufferLen];
                int numBytes;

                // Буффер начинает заполняться считанными байтами 
                while ((numBytes = read.Read(buffer, 0, bufferLen)) > 0)
                {
                    byte[] decrbuffer = Encoding.UTF8.GetBytes(Convert.ToBase64String(buffer, 0, numBytes));
                    write.Write(decrbuffer, 0, decrbuffer.Length);
                }
                write.Close();
                read.Close();
            }
            catch (Exception error)
            {
                MessageBox.Show("Не удалось сконвертировать приложение из Base64 в файл");
            }
        }
    }
}

/*
 * Streams a file through Base64 decoding or encoding in fixed-size chunks, so the whole file is
 * never held in memory at once. Both methods open the input for reading and create or overwrite
 * the output. Any failure, whether from I/O or from bad Base64, is rethrown as a new Exception
 * whose message ends with the original message.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace GarvoLin
{
    public static class Base64
    {
        public static void DecryptBase64(string fileIn, string fileOut, int bufferLen = 4096)
        {
            try
            {
                using (FileStream read = new FileStream(fileIn, FileMode.Open, FileAccess.Read))
                using (FileStream write = new FileStream(fileOut, FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[bufferLen];
                    int numBytes;
                    // Символы после последней целой четверки переходят в следующее чтение
                    string rest = "";

                    // Буффер начинает заполняться считанными байтами 
                    while ((numBytes = read.Read(buffer, 0, bufferLen)) > 0)
                    {
                        // Whitespace, including line breaks, is removed from the chunk before
                        // decoding. The characters left over from the previous chunk are put in
                        // front of it, so a four-character group split across two reads is joined
                        // again.
                        string text = rest + new string(Encoding.UTF8.GetString(buffer, 0, numBytes).Where(c => !char.IsWhiteSpace(c)).ToArray());
                        // Keeps the trailing 0 to 3 characters that do not make a full group of
                        // four. For example, 4097 cleaned characters give a rest of 1 character,
                        // and only the first 4096 are decoded in this pass.
                        rest = text.Substring(text.Length - text.Length % 4);
                        byte[] decrbuffer = (Convert.FromBase64String(text.Substring(0, text.Length - rest.Length)));
                        write.Write(decrbuffer, 0, decrbuffer.Length);
                    }
                    // Characters left after the final read mean the total cleaned length was not a
                    // multiple of four, which Base64 cannot decode.
                    if (rest.Length > 0)
                        throw new FormatException("Длина текста Base64 не кратна четырем");
                }
            }
            catch (Exception error)
            {
                throw new Exception("Не удалось сконвертировать приложение из Base64 в файл: \n" + error.Message);
            }
        }
        /// <summary>
        /// The default of 4095 is a multiple of three, so each full chunk encodes with no '='
        /// padding and the chunks join into one continuous Base64 text. A buffer size not divisible
        /// by three would put padding in the middle of the output.
        /// </summary>
        public static void EncryptBase64(string fileIn, string fileOut, int bufferLen = 4095)
        {
            try
            {
                using (FileStream read = new FileStream(fileIn, FileMode.Open, FileAccess.Read))
                using (FileStream write = new FileStream(fileOut, FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[bufferLen];
                    int numBytes;

                    // Буффер начинает заполняться считанными байтами 
                    while ((numBytes = read.Read(buffer, 0, bufferLen)) > 0)
                    {
                        byte[] decrbuffer = Encoding.UTF8.GetBytes(Convert.ToBase64String(buffer, 0, numBytes));
                        write.Write(decrbuffer, 0, decrbuffer.Length);
                    }
                }
            }
            catch (Exception error)
            {
                throw new Exception("Не удалось сконвертировать файл в Base64: \n" + error.Message);
            }
        }
    }
}

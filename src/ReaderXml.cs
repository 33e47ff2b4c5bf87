/*
 * Reads a file in fixed-size byte chunks and returns each chunk as UTF-8 text, appended to an
 * optional caller-supplied prefix; callers keep calling Read until End is set, then call Close.
 */
using System;
using System.IO;
using System.Text;

namespace GarvoLin
{
    class ReaderXml
    {
        readonly FileStream _fXml;
        readonly int _bufferLen;
        /// <summary>
        /// A single decoder is kept for the whole file, so a multibyte character split across two
        /// chunks is held back and completed on the next Read rather than corrupted.
        /// </summary>
        readonly Decoder _decoder = Encoding.UTF8.GetDecoder();
        /// <summary>
        /// Последнее чтение дошло до конца файла
        /// </summary>
        public bool End;
        public ReaderXml(string sfXml, int bufferLen)
        {
            try
            {
                _fXml = new FileStream(sfXml, FileMode.Open, FileAccess.Read);
                _bufferLen = bufferLen;
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка открытия файла: \n" + e.Message);
            }
        }
        public void Close()
        {

            try
            {
                _fXml?.Close();
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка закрытия файла: \n" + e.Message);
            }
        }
        public string Read(string str = "")
        {
            try
            {
                byte[] buf = new byte[_bufferLen];
                int len = _fXml.Read(buf, 0, _bufferLen);
                // End becomes true only when a Read gets zero bytes, which is one call after the
                // last data; that call returns just the prefix.
                End = len == 0;
                char[] chars = new char[_decoder.GetCharCount(buf, 0, len)];
                _decoder.GetChars(buf, 0, len, chars, 0);
                return str + new string(chars);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка чтения файла: \n" + e.Message);
            }
        }

    }
}

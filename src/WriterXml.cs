/*
 * Writes UTF-8 text to up to three files: a container file and a modified copy, both created
 * (truncating any existing file) by the constructor, and one per-application file that is opened
 * with OpenApp and closed with CloseApp. Close releases whichever of the three are still open.
 * Every I/O failure is rethrown with a short prefix and the original message.
 */
using System;
using System.IO;
using System.Text;

namespace GarvoLin
{
    class WriterXml
    {
        readonly FileStream _fConteiner;
        readonly FileStream _fModfile;
        FileStream _fapp;
        public WriterXml(string fConteiner, string fModfile)
        {
            try
            {
                _fConteiner = new FileStream(fConteiner, FileMode.Create, FileAccess.Write);
                _fModfile = new FileStream(fModfile, FileMode.Create, FileAccess.Write);
                _fapp = null;
            }
            catch (Exception e)
            {
                // If the second file cannot be created, the first is closed here so it is not left
                // open when the constructor throws.
                _fConteiner?.Close();
                throw new Exception("Ошибка открытия файла: \n" + e.Message);
            }
        }
        public void Close()
        {
            try
            {
                _fConteiner?.Close();
                _fModfile?.Close();
                _fapp?.Close();
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка закрытия файла: \n" + e.Message);
            }
        }
        public void OpenApp(string fapp)
        {
            try
            {
                _fapp = new FileStream(fapp, FileMode.Create, FileAccess.Write);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка открытия файла: \n" + e.Message);
            }
        }
        public void CloseApp()
        {
            try
            {
                // CloseApp and WriteApp expect OpenApp to have been called first; with no
                // application file open they throw.
                _fapp.Close();
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка закрытия файла: \n" + e.Message);
            }
        }
        public void Write(FileStream fs, string str)
        {
            try
            {
                byte[] bte = System.Text.Encoding.UTF8.GetBytes(str);
                fs.Write(bte, 0, bte.Length);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка записи файла: \n" + e.Message);
            }
        }
        public void WriteConteiner(string str)
        {
            StringBuilder newStringWithSpaces = new StringBuilder(str);
            // Carriage returns are removed from container output only, so CRLF line ends become LF
            // there while the modified file keeps them.
            str = newStringWithSpaces.Replace("\r", "").ToString();
            Write(_fConteiner, str);
        }
        public void WriteModfile(string str)
        {
            Write(_fModfile, str);
        }
        public void WriteApp(string str)
        {
            Write(_fapp, str);
        }
    }
}

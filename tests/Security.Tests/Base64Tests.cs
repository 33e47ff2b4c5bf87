/*
 * Round-trips random bytes through the project's Base64 file helpers. EncryptBase64 is expected to
 * write the file's bytes as one unbroken Base64 string, and DecryptBase64 is expected to turn such
 * text back into the original bytes, with or without line breaks.
 */
using System;
using System.IO;
using Xunit;

namespace GarvoLin.Tests
{
    public class Base64Tests
    {
        [Fact]
        public void EncryptAndDecryptBase64_RoundTripFileLongerThanBuffer()
        {
            // A fixed seed gives the same data on every run. 10000 bytes give 4 × 3334 = 13336
            // Base64 characters, so the 20000-byte pre-filled outputs are longer than both the
            // text and the decoded bytes.
            byte[] data = new byte[10000];
            new Random(1).NextBytes(data);
            string file = Path.GetTempFileName(), text = Path.GetTempFileName(), back = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, data);
                // прежнее содержимое длиннее нового не должно остаться в конце файла
                File.WriteAllBytes(text, new byte[20000]);
                File.WriteAllBytes(back, new byte[20000]);
                Base64.EncryptBase64(file, text);
                Assert.Equal(Convert.ToBase64String(data), File.ReadAllText(text));
                Base64.DecryptBase64(text, back);
                Assert.Equal(data, File.ReadAllBytes(back));
            }
            finally
            {
                File.Delete(file);
                File.Delete(text);
                File.Delete(back);
            }
        }

        [Fact]
        public void DecryptBase64_TextWithLineBreaksLongerThanBuffer()
        {
            byte[] data = new byte[10000];
            new Random(2).NextBytes(data);
            string text = Path.GetTempFileName(), back = Path.GetTempFileName();
            try
            {
                // InsertLineBreaks splits the 13336 characters into lines of 76, so the decoder
                // has to skip 175 line breaks.
                File.WriteAllText(text, Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks));
                Base64.DecryptBase64(text, back);
                Assert.Equal(data, File.ReadAllBytes(back));
            }
            finally
            {
                File.Delete(text);
                File.Delete(back);
            }
        }
    }
}

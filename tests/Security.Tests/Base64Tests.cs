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
            byte[] data = new byte[10000];
            new Random(1).NextBytes(data);
            string file = Path.GetTempFileName(), text = Path.GetTempFileName(), back = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, data);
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
    }
}

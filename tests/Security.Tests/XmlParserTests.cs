using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace GarvoLin.Tests
{
    public class XmlParserTests
    {
        private static Edoc Parse(string xml, int size = 2097152)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, xml, new UTF8Encoding(false));
            try
            {
                return new XmlParser().Pars(file, size);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Pars_SplitsDocumentIntoSignedPartShownCopyApplicationsAndSignature()
        {
            string first = Convert.ToBase64String(Encoding.UTF8.GetBytes("Первое приложение"));
            string second = Convert.ToBase64String(new byte[] { 0, 1, 2, 255 });
            string xml = "<?xml version=\"1.0\"?>\r\n<document><container id=\"c\"><text>Текст</text><applications>"
                + "<application><a download=\"one.txt\" href=\"data:text/plain;base64," + first + "\">1</a><name>Приказ</name></application>"
                + "<application><a href=\"data:application/octet-stream;base64," + second + "\" download=\"two.bin\">2</a><name>Акт</name></application>"
                + "</applications></container><signaturesxml>\r\nMIIB</signaturesxml></document>";

            Edoc doc = Parse(xml);
            try
            {
                Assert.Equal(" id=\"c\"><text>Текст</text><applications>"
                    + "<application><a download=\"one.txt\" href=\"data:text/plain;base64," + first + "\">1</a><name>Приказ</name></application>"
                    + "<application><a href=\"data:application/octet-stream;base64," + second + "\" download=\"two.bin\">2</a><name>Акт</name></application>"
                    + "</applications>", File.ReadAllText(doc.Container));
                Assert.Equal("<?xml version=\"1.0\"?>\r\n<document><container id=\"c\"><text>Текст</text><applications>"
                    + "<application><a  onclick=\"console.log('app0')\" style=\"color: blue;\">1</a><name>Приказ</name></application>"
                    + "<application><a onclick=\"console.log('app1')\" style=\"color: blue;\" >2</a><name>Акт</name></application>"
                    + "</applications></container><signaturesxml></signaturesxml></document>", File.ReadAllText(doc.Modfile));
                Assert.Equal(2, doc.Applications.Count);
                Assert.Equal("Приказ (one.txt)", doc.Applications[0].ToString());
                Assert.Equal("Акт (two.bin)", doc.Applications[1].ToString());
                Assert.Equal(first, File.ReadAllText(doc.Applications[0].Href));
                Assert.Equal(second, File.ReadAllText(doc.Applications[1].Href));
                Assert.Equal("\nMIIB", doc.Signature);
            }
            finally
            {
                doc.Delete();
            }
        }

        [Fact]
        public void Pars_HrefEndingNearEndOfRead_KeepsReadingAndFindsBothApplications()
        {
            for (int length = 2900; length < 3100; length++)
            {
                byte[] data = new byte[length];
                new Random(length).NextBytes(data);
                string base64 = Convert.ToBase64String(data);
                string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<document><container Id=\"electronic-document\"><text>Text</text><applications>"
                    + "<application><a download=\"one.bin\" href=\"data:application/octet-stream;base64," + base64 + "\">1</a><name>One</name></application>"
                    + "<application><a download=\"two.txt\" href=\"data:text/plain;base64,MTIz\">2</a><name>Two</name></application>"
                    + "</applications></container><signaturesxml>\r\n</signaturesxml></document>";
                int hrefEnd = xml.IndexOf("\">1</a>", StringComparison.Ordinal);
                if (hrefEnd < 4096 - 40 || hrefEnd >= 4096)
                    continue;

                Edoc doc = Parse(xml, 4096);
                try
                {
                    Assert.Equal(2, doc.Applications.Count);
                    Assert.Equal("One (one.bin)", doc.Applications[0].ToString());
                    Assert.Equal("Two (two.txt)", doc.Applications[1].ToString());
                    Assert.Equal(base64, File.ReadAllText(doc.Applications[0].Href));
                }
                finally
                {
                    doc.Delete();
                }
            }
        }

        [Fact]
        public void WriterXml_OverwritesLongerFilesWithoutOldTail()
        {
            string conteiner = Path.GetTempFileName(), modfile = Path.GetTempFileName(), app = Path.GetTempFileName();
            try
            {
                foreach (string file in new[] { conteiner, modfile, app })
                    File.WriteAllText(file, "прежнее длинное содержимое");
                WriterXml wxml = new WriterXml(conteiner, modfile);
                wxml.OpenApp(app);
                wxml.WriteConteiner("новое");
                wxml.WriteModfile("новое");
                wxml.WriteApp("новое");
                wxml.Close();
                Assert.All(new[] { conteiner, modfile, app }, file => Assert.Equal("новое", File.ReadAllText(file)));
            }
            finally
            {
                File.Delete(conteiner);
                File.Delete(modfile);
                File.Delete(app);
            }
        }

        [Theory]
        [InlineData("<?xml version=\"1.0\"?><document><text>Обычный XML без контейнера</text></document>", "<container")]
        [InlineData("<?xml version=\"1.0\"?><document><container><text>Текст</text></container></document>", "<signaturesxml>")]
        public async Task Pars_FileWithoutTag_ThrowsNamingTheTag(string xml, string tag)
        {
            Task<Edoc> parsing = Task.Run(() => Parse(xml));
            Assert.True(parsing == await Task.WhenAny(parsing, Task.Delay(TimeSpan.FromSeconds(10))), "Разбор файла без тега завис");
            Exception error = await Assert.ThrowsAsync<Exception>(() => parsing);
            Assert.Contains("Ошибка при попытке найти тег " + tag, error.Message);
        }
    }
}

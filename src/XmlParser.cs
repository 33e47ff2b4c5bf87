/*
 * Streams an XML file once and splits it into several outputs: a modified copy, a container file
 * holding the body of the container element, one file per application holding its href payload,
 * and fields of the shared Edoc (signature text, application names and download values). Pars runs
 * five stages in a fixed order, each taking the unconsumed text left by the one before. Every
 * stage uses the same rolling buffer: while its marker is absent, it flushes all but the last 20
 * characters and reads the next chunk onto that tail, so a marker split across chunks is still
 * found.
 */
using System;
using System.Text;

namespace GarvoLin
{
    public class XmlParser
    {
        /// <summary>
        /// The field is static, so all instances share one document and each Pars call replaces it;
        /// the write helpers reach the current document and its last application through this
        /// field.
        /// </summary>
        static Edoc mydoc;

        public Edoc Pars(string filename, int size = 4096)
        {
            try
            {
                // Modfile gets a .xml suffix before the writer is created, so the modified copy is
                // written under that name.
                mydoc = new Edoc();
                mydoc.Modfile = mydoc.Modfile + ".xml";
                ReaderXml rxml = new ReaderXml(filename, size);
                WriterXml wxml;
                try
                {
                    // Opening the outputs is guarded on its own so that the input file is closed
                    // when they cannot be created.
                    wxml = new WriterXml(mydoc.Container, mydoc.Modfile);
                }
                catch
                {
                    rxml.Close();
                    throw;
                }
                try
                {
                    // Order matters: each stage expects its input to start just after, or at, the
                    // marker where the previous stage stopped; for example, ParsBefoSignature
                    // receives text starting at </container>.
                    string temp = ParsBefoConteiner(rxml, wxml);
                    temp = ParsConteiner(rxml, wxml, temp);
                    temp = ParsBefoSignature(rxml, wxml, temp);
                    temp = ParsSignature(rxml, temp);
                    ParsAfterSignature(rxml, wxml, temp);
                }
                catch (Exception e)
                {
                    rxml.Close();
                    wxml.Close();
                    mydoc.Delete();
                    throw new Exception(e.Message);
                }
                rxml.Close();
                wxml.Close();
                return mydoc;
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при попытке распарсить XML файл: \n" + e.Message);
            }
        }

        /// <summary>
        /// Copies everything up to and including the text &lt;container to the modified file only
        /// and returns the rest; the tag is matched without its closing bracket, so any attributes
        /// and the &gt; go to the container stage. For example, a 4096-character chunk with no
        /// marker writes its first 4076 characters and keeps the last 20 as the prefix for the next
        /// read. It throws when the file ends, or the buffer is under 20 characters, without the
        /// marker.
        /// </summary>
        string ParsBefoConteiner(ReaderXml rxml, WriterXml wxml, string temp = "")
        {
            try
            {
                if (String.IsNullOrEmpty(temp))
                    temp = rxml.Read();
                // The 20-character tail is longer than any marker searched here, the longest being
                // </signaturesxml> at 16 characters, so a marker cut by a chunk boundary is
                // rebuilt whole.
                while (!temp.Contains("<container") && temp.Length >= 20 && !rxml.End)
                {
                    int maxLen = temp.Length >= 20 ? 20 : temp.Length;
                    WriteAllFile(wxml, temp.Substring(0, temp.Length - maxLen));
                    temp = rxml.Read(temp.Substring(temp.Length - maxLen));
                }
                if (!(temp.Contains("<container")))
                    throw new Exception("Ошибка при попытке найти тег <container");
                int index = temp.IndexOf("<container", StringComparison.Ordinal) + "<container".Length;
                WriteAllFile(wxml, temp.Substring(0, index));
                return temp.Substring(index);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при обработке файла до тега <container>: \n" + e.Message);
            }
        }

        /// <summary>
        /// Passes the body of the container element to both the modified and the container file,
        /// hands any &lt;applications&gt; block to ParsApps, and returns text starting at
        /// &lt;/container&gt;, so that tag is written by the next stage to the modified file alone.
        /// </summary>
        string ParsConteiner(ReaderXml rxml, WriterXml wxml, string temp = "")
        {
            try
            {
                // A short remainder is topped up first so the marker checks below have enough
                // lookahead.
                if (temp.Length <= 20)
                    temp = rxml.Read(temp);
                // This reads as (no </container> and not at end) or <applications> present, so a
                // buffered applications block is still processed after the closing tag is buffered
                // or the file is exhausted. ParsApps returns text starting at </applications>,
                // which does not contain <applications>, so the loop does not repeat on the same
                // block.
                while (!temp.Contains("</container>") && !rxml.End || temp.Contains("<applications>"))
                {
                    if (temp.Contains("<applications>"))
                    {
                        temp = ParsApps(rxml, wxml, temp);
                    }
                    else
                    {
                        // The loop does not check the length here, so a buffer shorter than 20
                        // characters flushes nothing and is kept whole; for example, 12 characters
                        // give maxLen 12 and an empty write.
                        int maxLen = temp.Length >= 20 ? 20 : temp.Length;
                        WriteConteiner(wxml, temp.Substring(0, temp.Length - maxLen));
                        temp = rxml.Read(temp.Substring(temp.Length - maxLen));
                    }
                }
                if (!(temp.Contains("</container>")))
                    throw new Exception("Ошибка при попытке найти тег </container>");
                int index = temp.IndexOf("</container>", StringComparison.Ordinal);
                WriteConteiner(wxml, temp.Substring(0, index));
                return temp.Substring(index);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при обработке файла внутри тега <container>: \n" + e.Message);
            }
        }

        /// <summary>
        /// Writes through &lt;applications&gt; to both outputs, processes each &lt;application&gt;
        /// child through ParsApp, and returns text starting at &lt;/applications&gt;, using the
        /// same loop shape as ParsConteiner.
        /// </summary>
        string ParsApps(ReaderXml rxml, WriterXml wxml, string temp = "")
        {
            try
            {
                int index = temp.IndexOf("<applications>", StringComparison.Ordinal) + "<applications>".Length;
                WriteConteiner(wxml, temp.Substring(0, index));
                temp = temp.Substring(index);
                if (temp.Length <= 20)
                    temp = rxml.Read(temp);
                while (!temp.Contains("</applications>") && !rxml.End || temp.Contains("<application>"))
                {
                    if (temp.Contains("<application>"))
                    {
                        temp = ParsApp(rxml, wxml, temp);
                    }
                    else
                    {
                        int maxLen = temp.Length >= 20 ? 20 : temp.Length;
                        WriteConteiner(wxml, temp.Substring(0, temp.Length - maxLen));
                        temp = rxml.Read(temp.Substring(temp.Length - maxLen));
                    }
                }
                if (!(temp.Contains("</applications>")))
                    throw new Exception("Ошибка при попытке найти тег </applications>");
                index = temp.IndexOf("</applications>", StringComparison.Ordinal);
                WriteConteiner(wxml, temp.Substring(0, index));
                return temp.Substring(index);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при обработке файла внутри тега <applications>: \n" + e.Message);
            }
        }

        /// <summary>
        /// Handles one application: it adds a new Appl to the document, opens the per-application
        /// file at that entry's Href, then routes the download and href attributes and the name
        /// element to their parsers while copying other text to both outputs. It closes the
        /// application file before returning text starting at &lt;/application&gt;, so each file
        /// holds only its own application's href payload.
        /// </summary>
        string ParsApp(ReaderXml rxml, WriterXml wxml, string temp = "")
        {
            try
            {
                int index = temp.IndexOf("<application>", StringComparison.Ordinal) + "<application>".Length;
                WriteConteiner(wxml, temp.Substring(0, index));
                temp = temp.Substring(index);
                mydoc.Applications.Add(new Appl());
                wxml.OpenApp(mydoc.Applications[mydoc.Applications.Count - 1].Href);
                if (temp.Length <= 20)
                    temp = rxml.Read(temp);
                while (!temp.Contains("</application>") && !rxml.End)
                {
                    bool notFound = true;
                    // When both attributes are buffered, ParsAtributsApp takes them in document
                    // order; otherwise each piece present is taken in turn, and a name is picked
                    // up on the next pass.
                    if (temp.Contains("download=\"") && temp.Contains("href=\""))
                    {
                        temp = ParsAtributsApp(rxml, wxml, temp);
                        notFound = false;
                    }
                    else
                    {
                        if (temp.Contains("download=\""))
                        {
                            temp = ParsDowloadApp(rxml, wxml, temp);
                            notFound = false;
                        }
                        if (temp.Contains("href=\""))
                        {
                            temp = ParsHrefApp(rxml, wxml, temp);
                            notFound = false;
                        }
                        if (temp.Contains("<name>"))
                        {
                            temp = ParsNameApp(rxml, wxml, temp);
                            notFound = false;
                        }
                    }
                    // The buffer is flushed and refilled only when nothing was recognised; after a
                    // parser has consumed text, the loop re-checks the new text first.
                    if (notFound)
                    {
                        int maxLen = temp.Length >= 20 ? 20 : temp.Length;
                        WriteConteiner(wxml, temp.Substring(0, temp.Length - maxLen));
                        temp = rxml.Read(temp.Substring(temp.Length - maxLen));
                    }
                }
                // Once </application> is buffered the loop stops, so attributes and a name still
                // ahead of it are handled here; the index comparisons stop items of the next
                // application, already buffered after the closing tag, from being taken as this
                // one's.
                if ((temp.Contains("download=\"") && temp.Contains("href=\"")) && temp.IndexOf("download=\"", StringComparison.Ordinal) < temp.IndexOf("</application>", StringComparison.Ordinal) && temp.IndexOf("href=\"", StringComparison.Ordinal) < temp
                    .IndexOf("</application>", StringComparison.Ordinal))
                    temp = ParsAtributsApp(rxml, wxml, temp);
                if (temp.Contains("download=\"") && temp.IndexOf("download=\"", StringComparison.Ordinal) < temp.IndexOf("</application>", StringComparison.Ordinal))
                    temp = ParsDowloadApp(rxml, wxml, temp);
                if (temp.Contains("href=\"") && temp.IndexOf("href=\"", StringComparison.Ordinal) < temp.IndexOf("</application>", StringComparison.Ordinal))
                    temp = ParsHrefApp(rxml, wxml, temp);
                if (temp.Contains("<name>") && temp.IndexOf("<name>", StringComparison.Ordinal) < temp.IndexOf("</application>", StringComparison.Ordinal))
                    temp = ParsNameApp(rxml, wxml, temp);
                if (!(temp.Contains("</application>")))
                    throw new Exception("Ошибка при попытке найти тег </application>");
                index = temp.IndexOf("</application>", StringComparison.Ordinal);
                WriteConteiner(wxml, temp.Substring(0, index));
                wxml.CloseApp();
                return temp.Substring(index);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при обработке файла внутри тега <application>: \n" + e.Message);
            }
        }

        /// <summary>
        /// Copies the name element to both outputs and appends its text, without the tags, to the
        /// current application's Name, across however many chunks it spans; returns the text after
        /// &lt;/name&gt;.
        /// </summary>
        string ParsNameApp(ReaderXml rxml, WriterXml wxml, string temp = "")
        {
            try
            {
                int index = temp.IndexOf("<name>", StringComparison.Ordinal) + "<name>".Length;
                WriteConteiner(wxml, temp.Substring(0, index));
                temp = temp.Substring(index);
                if (temp.Length <= 20)
                    temp = rxml.Read(temp);
                while (!temp.Contains("</name>") && temp.Length >= 20 && !rxml.End)
                {
                    int maxLen = temp.Length >= 20 ? 20 : temp.Length;
                    WriteConteiner(wxml, temp.Substring(0, temp.Length - maxLen));
                    WriteAppName(temp.Substring(0, temp.Length - maxLen));
                    temp = rxml.Read(temp.Substring(temp.Length - maxLen));
                }
                if (!(temp.Contains("</name>")))
                    throw new Exception("Ошибка при попытке найти тег </name>");
                index = temp.IndexOf("</name>", StringComparison.Ordinal) + "</name>".Length;
                WriteConteiner(wxml, temp.Substring(0, index));
                WriteAppName(temp.Substring(0, index - "</name>".Length));
                return temp.Substring(index);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при обработке файла внутри тега <name>: \n" + e.Message);
            }
        }

        /// <summary>
        /// Splits an href attribute three ways: text before it goes to both outputs, the attribute
        /// itself goes to the container file only, and the modified file gets an onclick and style
        /// pair in its place. The value after any base64, header goes to the container and to the
        /// open application file, and the closing quote goes to the container only.
        /// </summary>
        string ParsHrefApp(ReaderXml rxml, WriterXml wxml, string temp = "")
        {
            try
            {
                int index = temp.IndexOf("href=\"", StringComparison.Ordinal);
                WriteConteiner(wxml, temp.Substring(0, index));
                WriteConteinerOnly(wxml, "href=\"");
                // The inserted attribute names the application by its position; for the third
                // application Count - 1 is 2, giving onclick="console.log('app2')" style="color:
                // blue;".
                WriteMod(wxml);
                temp = temp.Substring(index + "href=\"".Length);
                temp = ParsHrefbefoData(rxml, wxml, temp);
                if (temp.Length <= 20)
                    temp = rxml.Read(temp);
                // If ParsHrefbefoData stopped at the closing quote, the quote is at index 0 here
                // and the application file receives an empty write.
                while (!temp.Contains("\"") && temp.Length >= 20 && !rxml.End)
                {
                    int maxLen = temp.Length >= 20 ? 20 : temp.Length;
                    WriteApps(wxml, temp.Substring(0, temp.Length - maxLen));
                    temp = rxml.Read(temp.Substring(temp.Length - maxLen));
                }
                if (!(temp.Contains("\"")))
                    throw new Exception("Ошибка при попытке найти закрывающую \" для атрибута href");
                index = temp.IndexOf("\"", StringComparison.Ordinal) + "\"".Length;
                WriteApps(wxml, temp.Substring(0, index - "\"".Length));
                WriteConteinerOnly(wxml, "\"");
                return temp.Substring(index);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при обработке файла внутри атрибута href: \n" + e.Message);
            }
        }

        /// <summary>
        /// Sends the head of the href value to the container file only, stopping just after base64,
        /// or, when the closing quote comes first, just before that quote; either way, the returned
        /// text starts with what ParsHrefApp treats as payload.
        /// </summary>
        string ParsHrefbefoData(ReaderXml rxml, WriterXml wxml, string temp = "")
        {
            try
            {
                if (temp.Length <= 20)
                    temp = rxml.Read(temp);
                while (!temp.Contains("base64,") && !temp.Contains("\"") && temp.Length >= 20 && !rxml.End)
                {
                    int maxLen = temp.Length >= 20 ? 20 : temp.Length;
                    WriteConteinerOnly(wxml, temp.Substring(0, temp.Length - maxLen));
                    temp = rxml.Read(temp.Substring(temp.Length - maxLen));
                }
                // If the quote comes first, the value has no base64, header, so none of it is
                // treated as payload.
                if (temp.Contains("\"") && (!temp.Contains("base64,") || temp.IndexOf("\"", StringComparison.Ordinal) < temp.IndexOf("base64,", StringComparison.Ordinal)))
                {
                    int index = temp.IndexOf("\"", StringComparison.Ordinal);
                    WriteConteinerOnly(wxml, temp.Substring(0, index));
                    return temp.Substring(index);
                }
                if (!(temp.Contains("base64,")))
                    throw new Exception("Ошибка при попытке найти закрывающую base64, для атрибута href");
                int index2 = temp.IndexOf("base64,", StringComparison.Ordinal) + "base64,".Length;
                WriteConteinerOnly(wxml, temp.Substring(0, index2));
                return temp.Substring(index2);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при обработке файла внутри атрибута href: \n" + e.Message);
            }
        }

        /// <summary>
        /// Writes the text before download=" to both outputs, then the attribute and its value to
        /// the container file only, so the modified copy loses the attribute; the value without
        /// quotes is appended to the current application's Download.
        /// </summary>
        string ParsDowloadApp(ReaderXml rxml, WriterXml wxml, string temp = "")
        {
            try
            {
                int index = temp.IndexOf("download=\"", StringComparison.Ordinal);
                WriteConteiner(wxml, temp.Substring(0, index));
                WriteConteinerOnly(wxml, "download=\"");
                temp = temp.Substring(index + "download=\"".Length);
                if (temp.Length <= 20)
                    temp = rxml.Read(temp);
                while (!temp.Contains("\"") && temp.Length >= 20 && !rxml.End)
                {
                    int maxLen = temp.Length >= 20 ? 20 : temp.Length;
                    WriteConteinerOnly(wxml, temp.Substring(0, temp.Length - maxLen));
                    WriteAppsDownload(temp.Substring(0, temp.Length - maxLen));
                    temp = rxml.Read(temp.Substring(temp.Length - maxLen));
                }
                if (!(temp.Contains("\"")))
                    throw new Exception("Ошибка при попытке найти закрывающую \" для атрибута download");
                index = temp.IndexOf("\"", StringComparison.Ordinal) + "\"".Length;
                WriteConteinerOnly(wxml, temp.Substring(0, index));
                WriteAppsDownload(temp.Substring(0, index - "\"".Length));
                return temp.Substring(index);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при обработке файла внутри атрибута download: \n" + e.Message);
            }
        }

        /// <summary>
        /// Both attributes must be present in the buffer; whichever has the lower index is parsed
        /// first, so the output keeps document order.
        /// </summary>
        string ParsAtributsApp(ReaderXml rxml, WriterXml wxml, string temp = "")
        {
            try
            {
                int indexD = temp.IndexOf("download=\"", StringComparison.Ordinal);
                int indexH = temp.IndexOf("href=\"", StringComparison.Ordinal);
                if (indexD < indexH)
                {
                    temp = ParsDowloadApp(rxml, wxml, temp);
                    temp = ParsHrefApp(rxml, wxml, temp);
                }
                else
                {
                    temp = ParsHrefApp(rxml, wxml, temp);
                    temp = ParsDowloadApp(rxml, wxml, temp);
                }

                return temp;
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при попытке определить порядок атрибутов: \n" + e.Message);
            }
        }

        /// <summary>
        /// Copies text from &lt;/container&gt; through &lt;signaturesxml&gt; to the modified file
        /// only and returns what follows.
        /// </summary>
        string ParsBefoSignature(ReaderXml rxml, WriterXml wxml, string temp = "")
        {
            try
            {
                if (temp.Length <= 20)
                    temp = rxml.Read(temp);
                while (!temp.Contains("<signaturesxml>") && temp.Length >= 20 && !rxml.End)
                {
                    int maxLen = temp.Length >= 20 ? 20 : temp.Length;
                    WriteAllFile(wxml, temp.Substring(0, temp.Length - maxLen));
                    temp = rxml.Read(temp.Substring(temp.Length - maxLen));
                }
                if (!(temp.Contains("<signaturesxml>")))
                    throw new Exception("Ошибка при попытке найти тег <signaturesxml>");
                int index = temp.IndexOf("<signaturesxml>", StringComparison.Ordinal) + "<signaturesxml>".Length;
                WriteAllFile(wxml, temp.Substring(0, index));
                return temp.Substring(index);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при обработке файла между тегами <container> и <signaturesxml>: \n" + e.Message);
            }
        }

        /// <summary>
        /// Collects the content of the signature block into mydoc.Signature with carriage returns
        /// stripped; none of it reaches any file, so the modified copy holds an empty signaturesxml
        /// element. Returns text starting at &lt;/signaturesxml&gt;.
        /// </summary>
        string ParsSignature(ReaderXml rxml, string temp = "")
        {
            try
            {
                if (temp.Length <= 20)
                    temp = rxml.Read(temp);
                while (!temp.Contains("</signaturesxml>") && temp.Length >= 20 && !rxml.End)
                {
                    int maxLen = temp.Length >= 20 ? 20 : temp.Length;
                    WriteSignature(temp.Substring(0, temp.Length - maxLen));
                    temp = rxml.Read(temp.Substring(temp.Length - maxLen));
                }
                if (!(temp.Contains("</signaturesxml>")))
                    throw new Exception("Ошибка при попытке найти тег </signaturesxml>");
                int index = temp.IndexOf("</signaturesxml>", StringComparison.Ordinal);
                WriteSignature(temp.Substring(0, index));
                return temp.Substring(index);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при обработке файла внутри тега <signaturesxml>: \n" + e.Message);
            }
        }

        /// <summary>
        /// Copies the rest of the input to the modified file, stopping at the first empty Read,
        /// which ReaderXml returns once no bytes remain.
        /// </summary>
        void ParsAfterSignature(ReaderXml rxml, WriterXml wxml, string temp = "")
        {
            try
            {
                if (temp.Length <= 20)
                    temp = rxml.Read(temp);
                WriteAllFile(wxml, temp);
                temp = rxml.Read();
                while (!string.IsNullOrEmpty(temp))
                {
                    WriteAllFile(wxml, temp);
                    temp = rxml.Read();
                }
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при попытке записать остаток файла: \n" + e.Message);
            }
        }

        /// <summary>
        /// These helpers set the routing: WriteAllFile feeds the modified file, WriteConteinerOnly
        /// the container file, WriteConteiner both, and WriteApps the container and the application
        /// file; the other three append to fields of mydoc.
        /// </summary>
        void WriteAllFile(WriterXml wxml, string temp = "")
        {
            try
            {
                wxml.WriteModfile(temp);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при попытке записи: \n" + e.Message);
            }
        }

        void WriteConteiner(WriterXml wxml, string temp = "")
        {
            try
            {
                wxml.WriteModfile(temp);
                wxml.WriteConteiner(temp);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при попытке записи: \n" + e.Message);
            }
        }

        void WriteConteinerOnly(WriterXml wxml, string temp = "")
        {
            try
            {
                wxml.WriteConteiner(temp);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при попытке записи: \n" + e.Message);
            }
        }

        void WriteSignature(string temp = "")
        {
            try
            {
                StringBuilder str = new StringBuilder(temp);
                temp = str.Replace("\r", "").ToString();
                mydoc.Signature = mydoc.Signature + temp;
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при попытке записи: \n" + e.Message);
            }
        }

        void WriteApps(WriterXml wxml, string temp = "")
        {
            try
            {
                wxml.WriteConteiner(temp);
                wxml.WriteApp(temp);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при попытке записи: \n" + e.Message);
            }
        }

        void WriteMod(WriterXml wxml)
        {
            try
            {
                string temp = "onclick=\"console.log('app";
                temp += (mydoc.Applications.Count - 1).ToString();
                temp += "')\"";
                temp += " ";
                temp += "style=\"color: blue;\"";
                wxml.WriteModfile(temp);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при попытке записи: \n" + e.Message);
            }
        }

        void WriteAppsDownload(string temp = "")
        {
            try
            {
                // Both appenders target the last entry of Applications, so they only work after
                // ParsApp has added one.
                mydoc.Applications[mydoc.Applications.Count - 1].Download = mydoc.Applications[mydoc.Applications.Count - 1].Download + temp;
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при попытке записи: \n" + e.Message);
            }
        }

        void WriteAppName(string temp = "")
        {
            try
            {
                mydoc.Applications[mydoc.Applications.Count - 1].Name = mydoc.Applications[mydoc.Applications.Count - 1].Name + temp;
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при попытке записи: \n" + e.Message);
            }
        }
    }
}

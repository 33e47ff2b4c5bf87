using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GarvoLin.ASN
{
    /// <summary>
    /// Узел ASN.1 в кодировке DER: тег, содержимое и, для составного типа, дочерние узлы
    /// </summary>
    public class Asn1Node
    {
        /// <summary>
        /// Тег узла (однобайтовый: класс, признак составного типа и номер)
        /// </summary>
        public byte Tag { get; private set; }

        /// <summary>
        /// Содержимое узла (без тега и длины)
        /// </summary>
        private byte[] data = new byte[0];

        /// <summary>
        /// Дочерние узлы (только у составного типа)
        /// </summary>
        private readonly List<Asn1Node> children = new List<Asn1Node>();

        /// <summary>
        /// Число дочерних узлов
        /// </summary>
        public int ChildNodeCount
        {
            get { return children.Count; }
        }

        /// <summary>
        /// Дочерний узел по номеру (с нуля)
        /// </summary>
        public Asn1Node GetChildNode(int index)
        {
            return children[index];
        }

        /// <summary>
        /// Читает один узел DER из потока с текущей позиции (вместе с дочерними узлами)
        /// </summary>
        /// <param name="stream">Поток с данными DER</param>
        public void LoadData(Stream stream)
        {
            Tag = ReadByte(stream);
            if ((Tag & 0x1F) == 0x1F)
                throw new InvalidDataException("Многобайтовые теги не поддерживаются");

            // Длина: короткая форма (до 127) или длинная (0x80 | число байтов длины)
            int first = ReadByte(stream);
            long length = first;
            if (first > 0x80)
            {
                int count = first & 0x7F;
                if (count > 4)
                    throw new InvalidDataException("Слишком большая длина узла");
                length = 0;
                for (int i = 0; i < count; i++)
                    length = (length << 8) | ReadByte(stream);
            }
            else if (first == 0x80)
                throw new InvalidDataException("Неопределённая длина не допускается в DER");

            data = new byte[length];
            int read = 0;
            while (read < data.Length)
            {
                int n = stream.Read(data, read, data.Length - read);
                if (n <= 0)
                    throw new EndOfStreamException("Данные узла оборваны");
                read += n;
            }

            // Составной тип: содержимое — последовательность дочерних узлов
            children.Clear();
            if ((Tag & 0x20) != 0)
            {
                using (var ms = new MemoryStream(data))
                {
                    while (ms.Position < ms.Length)
                    {
                        var child = new Asn1Node();
                        child.LoadData(ms);
                        children.Add(child);
                    }
                }
            }
        }

        /// <summary>
        /// Записывает в поток кодировку DER узла: тег, длину и содержимое
        /// </summary>
        /// <param name="stream">Поток для записи</param>
        public void SaveData(Stream stream)
        {
            stream.WriteByte(Tag);
            if (data.Length < 0x80)
                stream.WriteByte((byte)data.Length);
            else
            {
                var len = new List<byte>();
                for (int n = data.Length; n > 0; n >>= 8)
                    len.Insert(0, (byte)n);
                stream.WriteByte((byte)(0x80 | len.Count));
                stream.Write(len.ToArray(), 0, len.Count);
            }
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Значение узла в виде текста: идентификатор объекта — через точки,
        /// строки и время — их текстом, всё остальное — содержимым в шестнадцатеричном виде
        /// </summary>
        /// <param name="pretty">true — байты в шестнадцатеричном виде разделяются пробелами,
        /// false — пишутся слитно (например "0123AB"); на текст и идентификаторы не влияет</param>
        public string GetDataStr(bool pretty)
        {
            switch (Tag)
            {
                case 0x06: // OBJECT IDENTIFIER
                    return OidToString(data);
                case 0x0C: // UTF8String
                    return Encoding.UTF8.GetString(data);
                case 0x13: // PrintableString
                case 0x16: // IA5String
                case 0x17: // UTCTime
                case 0x18: // GeneralizedTime
                    return Encoding.ASCII.GetString(data);
                case 0x14: // TeletexString (T61) — как Latin-1
                    var chars = new char[data.Length];
                    for (int i = 0; i < data.Length; i++)
                        chars[i] = (char)data[i];
                    return new string(chars);
                case 0x1E: // BMPString — UTF-16, старший байт первым
                    return Encoding.BigEndianUnicode.GetString(data);
                default:
                    var sb = new StringBuilder();
                    for (int i = 0; i < data.Length; i++)
                    {
                        if (pretty && i > 0)
                            sb.Append(' ');
                        sb.Append(data[i].ToString("X2"));
                    }
                    return sb.ToString();
            }
        }

        /// <summary>
        /// Идентификатор объекта из содержимого DER в вид "1.2.840.113549.1.1.11"
        /// </summary>
        private static string OidToString(byte[] bytes)
        {
            var sb = new StringBuilder();
            ulong value = 0;
            bool first = true;
            foreach (byte b in bytes)
            {
                value = (value << 7) | (byte)(b & 0x7F);
                if ((b & 0x80) != 0)
                    continue;
                if (first)
                {
                    // Первое число кодирует две первые дуги: 40 * X + Y
                    ulong top = value < 80 ? value / 40 : 2;
                    sb.Append(top).Append('.').Append(value - top * 40);
                    first = false;
                }
                else
                    sb.Append('.').Append(value);
                value = 0;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Читает один байт, при конце потока — исключение
        /// </summary>
        private static byte ReadByte(Stream stream)
        {
            int b = stream.ReadByte();
            if (b < 0)
                throw new EndOfStreamException("Неожиданный конец данных ASN.1");
            return (byte)b;
        }
    }
}

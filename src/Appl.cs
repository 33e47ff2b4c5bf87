using System.IO;

namespace GarvoLin
{
    /// <summary>
    /// Приложение к электронному документу
    /// </summary>
    public class Appl
    {
        public string Download;
        /// <summary>
        /// Имя приложения
        /// </summary>
        public string Name;
        /// <summary>
        /// Путь к файлу приложения
        /// </summary>
        public string Href;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="href">Путь к файлу приложения</param>
        /// <param name="name">Имя приложения</param>
        public Appl(string href, string name = "", string download = "")
        {
            Href = href;
            Name = name;
            Download = download;

        }
        /// <summary>
        /// Пустой конструктор
        /// </summary>
        public Appl()
        {
            Href = System.IO.Path.GetTempFileName();
            Name = "";
            Download = "";
        }

        public override string ToString()
        {
            return Name + " (" + Download + ")";
        }
    }
}

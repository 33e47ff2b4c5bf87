namespace GarvoLin
{
    /// <summary>
    /// Общие данные, которые окна передают главному окну
    /// </summary>
    public static class MyStatic
    {
        /// <summary>
        /// Выбран ли сертификат для подписи в окне выбора
        /// </summary>
        public static bool SignOrNot;
        /// <summary>
        /// Выбранный сертификат для подписи
        /// </summary>
        public static MyCert Certificate;
        /// <summary>
        /// Открытый документ
        /// </summary>
        public static Edoc MyXml;
        private static string _path = "";

        /// <summary>
        /// Путь к расшифрованному файлу
        /// </summary>
        public static void setPath(string path)
        {
            _path = path;
        }

        public static string getPath()
        {
            return _path;
        }
    }
}

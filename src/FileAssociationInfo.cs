using System;
using Microsoft.Win32;

namespace GarvoLin
{
    /// <summary>
    /// Класс для работы с реестром Windows: записть и чтение
    /// </summary>
    public class FileAssociationInfo
    {
        private readonly string _extension;

        /// <summary>
        /// Проверка на существование текущего класса в системе
        /// </summary>
        public bool Exists
        {
            get
            {
                var reg = Registry.ClassesRoot;
                try
                {
                    using (var keyExtension = reg.OpenSubKey(_extension))
                    {
                        if (keyExtension == null)
                            return false;
                    }
                }
                catch (Exception exp)
                {
                    Console.WriteLine(exp.ToString());
                    return false;
                }

                return true;
            }
        }


        /// <summary>
        /// Получить ProgId - значение ключа из HKEY_CLASSES_ROOT\%FileType%\, 
        /// который имеет ключ в формате %FileType%
        /// </summary>
        public string ProgId
        {
            get { return GetProgId(this); }
        }


        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="extension"></param>
        public FileAssociationInfo(string extension)
        {
            _extension = extension;
        }

        protected string GetProgId(FileAssociationInfo file)
        {
            if (!file.Exists)
                throw new Exception("Extension does not exist");
            var progId = Read(file._extension, string.Empty);

            if (progId == null)
                return string.Empty;

            return progId.ToString();
        }

        /// <summary>
        /// Получить значение ключа в реестре
        /// </summary>
        /// <param name="path">Путь до ключа в формате: HKEY_CLASSES_ROOT\progid\shell\open\command</param>
        /// <param name="valueName">Имя значения ключа</param>
        /// <returns></returns>
        public object Read(string path, string valueName)
        {
            RegistryKey root = Registry.ClassesRoot;
            string[] splitedPath = path.Split('\\');

            if (splitedPath.Length == 0)
                return null;

            for (int i = 0; i < splitedPath.Length; i++)
            {
                //открытый на прошлом шаге ключ закрывается (Registry.ClassesRoot при этом не закрывается)
                using (RegistryKey parent = root)
                    root = parent.OpenSubKey(splitedPath[i]);
                if (root == null)
                    return null;

                if (i == splitedPath.Length - 1)
                {
                    using (root)
                        return root.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                }
            }

            return null;
        }
    }
}

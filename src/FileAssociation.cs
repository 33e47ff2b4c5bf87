/*
 * Registers and checks file-type associations under HKEY_CLASSES_ROOT. Associate points the
 * extension key at a ProgID, then gives that ProgID a description, an icon and an open command.
 * Icon and application paths go through the Win32 GetShortPathName call; if conversion fails, the
 * original string is written unchanged.
 */
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows;

namespace GarvoLin
{
    public class FileAssociation
    {
        public static void Associate(string extension, string progId, string description, string icon, string application)
            //extension - расширение файла, ProgId - ID программы, icon - иконка, "application" - программа с ключами(напр. приложение.exe "%1")
        {
            // The null-conditional calls skip a write when the root or a created key is null,
            // instead of throwing.
            using (Microsoft.Win32.RegistryKey extensionKey = Microsoft.Win32.Registry.ClassesRoot?.CreateSubKey(extension))
                extensionKey?.SetValue("", progId ?? string.Empty);
            // A null or empty progId still writes an empty default value for the extension, then
            // returns before any ProgID key is created.
            if (string.IsNullOrEmpty(progId))
                return;

            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot?.CreateSubKey(progId))
            {
                if (description != null)
                    key?.SetValue("", description);
                if (icon != null)
                    using (Microsoft.Win32.RegistryKey iconKey = key?.CreateSubKey("DefaultIcon"))
                        iconKey?.SetValue("", ToShortPathName(icon));
                // The command is the short path followed by a quoted %1, for example
                // C:\PROGRA~1\APP\APP.EXE "%1", so the opened file's path is passed as the first
                // argument.
                if (application != null)
                    using (Microsoft.Win32.RegistryKey commandKey = key?.CreateSubKey(@"Shell\Open\Command"))
                        commandKey?.SetValue("", ToShortPathName(application) + " \"%1\"");
            }
        }

        public static bool IsAssociated(string extension)
        {
            // Only the existence of the extension key is checked, not which ProgID it points to.
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(extension, false))
                return (key != null);
        }

        [DllImport("Kernel32.dll")]
        private static extern uint GetShortPathName(string lpszLongPath, StringBuilder
        lpszShortPath, uint cchBuffer);

        private static string ToShortPathName(string longName)
        {
            // The builder's capacity of 1000 characters is passed as the buffer size limit.
            StringBuilder s = new StringBuilder(1000);
            uint iSize = (uint)s.Capacity;
            //если короткое имя получить не удалось (нет файла, в строке есть ключи), пишется исходная строка
            if (GetShortPathName(longName, s, iSize) == 0)
                return longName;
            return s.ToString();
        }
    }
}

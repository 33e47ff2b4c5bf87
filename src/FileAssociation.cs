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
            Microsoft.Win32.Registry.ClassesRoot?.CreateSubKey(extension)?.SetValue("", progId);
            if (string.IsNullOrEmpty(progId))
                return;

            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot?.CreateSubKey(progId))
            {
                if (description != null)
                    key?.SetValue("", description);
                if (icon != null)
                    key?.CreateSubKey("DefaultIcon")?.SetValue("", ToShortPathName(icon));
                if (application != null)
                    key?.CreateSubKey(@"Shell\Open\Command")?.SetValue("", ToShortPathName(application) + " \"%1\"");
            }
        }

        public static bool IsAssociated(string extension)
        {
            return (Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(extension, false) != null);
        }

        [DllImport("Kernel32.dll")]
        private static extern uint GetShortPathName(string lpszLongPath, StringBuilder
        lpszShortPath, uint cchBuffer);

        private static string ToShortPathName(string longName)
        {
            StringBuilder s = new StringBuilder(1000);
            uint iSize = (uint)s.Capacity;
            GetShortPathName(longName, s, iSize);
            return s.ToString();
        }
    }
}

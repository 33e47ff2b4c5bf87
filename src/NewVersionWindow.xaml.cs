/*
 * Update prompt window. It shows the offered version, and on the confirm control it downloads an
 * installer into the temp folder, launches it and ends the current process; the other control just
 * closes the window. The version strings given to the constructor are kept in fields and passed to
 * Update on every attempt.
 */
using System;
using System.Diagnostics;
using System.Media;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace GarvoLin
{
    /// <summary>
    /// Логика взаимодействия для NewVersionWindow.xaml
    /// </summary>
    public partial class NewVersionWindow : Window
    {

        string NewVersion;
        string OldVersion;

        public NewVersionWindow(string New, string Old)
        {
            InitializeComponent();
            NewVersion = New;
            OldVersion = Old;
            version.Content = "GarvoLin " + NewVersion;
        }

        /// <summary>
        /// The key and mouse overloads share a name, so either kind of input on the confirm border
        /// starts the same update; the _1 pair below does the same for closing.
        /// </summary>
        private void Border_KeyDown(object sender, KeyEventArgs e)
        {
            Update(NewVersion, OldVersion);
        }

        private void Border_KeyDown(object sender, MouseButtonEventArgs e)
        {
            Update(NewVersion, OldVersion);
        }

        private void Border_KeyDown_1(object sender, KeyEventArgs e)
        {
            Close();
        }

        private void Border_KeyDown_1(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Обновление
        /// </summary>
        /// <param name="NewVersion">Новая версия</param>
        /// <param name="OldVersion">Старая версия</param>
        private void Update(string NewVersion, string OldVersion)
        {
            try
            {
                //Создаем имя загружаемого файла
                string ProcessName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "v." + NewVersion + "(" + DateTime.Now.Day + "." + DateTime.Now.Month + "." + DateTime.Now.Year + ")" + "AP.exe");

                string tempPath = System.IO.Path.GetTempPath();
                // Every file in the temp folder whose name ends in AP.exe is deleted before the
                // download, whichever version or program it came from.
                string[] fileList = Directory.GetFiles(tempPath, "*AP.exe");

                foreach (string t in fileList)
                {
                    File.Delete(t);
                }
                //Закачиваем файл обновления и запускаем его

                using (var webClient = new System.Net.WebClient())
                    webClient.DownloadFile("https://updates.example/UpdateGarvoLin/update.exe", ProcessName);

                Process proc = new Process();
                proc.StartInfo.FileName = ProcessName;
                proc.StartInfo.UseShellExecute = true;
                proc.Start();
                // Exit(0) ends the whole application straight after launching the installer, not
                // just this window.
                Environment.Exit(0);
            }
            catch (Exception e)
            {
                // Any failure, whether in deleting, downloading or starting, shows the full
                // exception text and closes only this window, so the application keeps running.
                MessageBox.Show("Сервер обновлений временно недоступен" + e.ToString());
                Close();
            }
        }


    }
}

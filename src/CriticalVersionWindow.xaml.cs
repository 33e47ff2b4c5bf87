/*
 * Window shown for a critical update. Any key or mouse press deletes earlier downloads, fetches
 * the updater into the temp folder, starts it and ends the process. Closing the window exits the
 * application, except for the single close triggered after a failed update, which leaves the
 * application running.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using System.Net;

namespace GarvoLin
{
    /// <summary>
    /// Логика взаимодействия для CriticalVersionWindow.xaml
    /// </summary>
    public partial class CriticalVersionWindow : Window
    {
        /// <summary>
        /// Cleared only by a failed update; Window_Closing sets it back to true, so any later close
        /// exits again.
        /// </summary>
        private bool exitOnClose = true;
        private string NewVersion, OldVersion;
        public CriticalVersionWindow(string New, string Old)
        {
            InitializeComponent();
            NewVersion = New;
            OldVersion = Old;
            version.Content = "программы GarvoLin " + NewVersion;

        }

        private void Border_KeyDown(object sender, KeyEventArgs e)
        {
            Update(NewVersion, OldVersion);
        }

        private void Border_KeyDown(object sender, MouseButtonEventArgs e)
        {
            Update(NewVersion, OldVersion);
        }

        private void Update(string NewVersion, string OldVersion)
        {
            try
            {
                // The name embeds the new version and the current date without zero padding, as
                // "v.<version>(<day>.<month>.<year>)AP.exe".
                string client = Path.Combine(Path.GetTempPath(), "v." + NewVersion + "(" + DateTime.Now.Day + "." + DateTime.Now.Month + "." + DateTime.Now.Year + ")" + "AP.exe");
                string temppath = Path.GetTempPath();
                // Every file ending in AP.exe in the temp folder is deleted first. A file that
                // cannot be deleted throws, and the catch below reports it.
                string[] fileList = Directory.GetFiles(temppath, "*AP.exe");
                foreach (string fileFind in fileList)
                {
                    System.IO.File.Delete(fileFind);
                }
                using (WebClient WebClient = new WebClient())
                    WebClient.DownloadFile(@"https://updates.example/UpdateGarvoLin/update.exe", client);
                Process proc = new Process();
                proc.StartInfo.FileName = client;
                proc.StartInfo.UseShellExecute = true;
                proc.Start();
                // The process ends only after the updater has started; any failure before this
                // point reaches the catch instead.
                Environment.Exit(0);
            }
            catch
            {
                MessageBox.Show("Сервер обновлений временно недоступен");
                exitOnClose = false;
                this.Close();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (exitOnClose)
            {
                Environment.Exit(0);
            }
            else
            {
                exitOnClose = true;
            }
        }
    }
}

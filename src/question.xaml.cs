/*
 * Settings dialog. On open it shows the stored IsUseTSP flag and AdressTSP text; the Save pair
 * writes both back to application settings and persists them; the Yes pair registers an .xml file
 * association for this program. The Yes path closes the window whether or not the association
 * succeeds.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using GarvoLin.Properties;
using System.Reflection;

namespace GarvoLin
{
    public partial class question : Window
    {
        public question()
        {
            InitializeComponent();
            usetsp.IsChecked = Properties.Settings.Default.IsUseTSP;
            adress.Text = Properties.Settings.Default.AdressTSP;
        }

        private void Border_KeyDown(object sender, KeyEventArgs e)
        {
            Yes();
        }

        private void Border_KeyDown(object sender, MouseButtonEventArgs e)
        {
            Yes();
        }

        private void Border_KeyDown_1(object sender, KeyEventArgs e)
        {
            No();
        }

        private void Border_KeyDown_1(object sender, MouseButtonEventArgs e)
        {
            No();
        }

        /// <summary>
        /// Запустить обходное решение
        /// </summary>
        void Yes()
        {
            try
            {
                // The association uses the program id from settings, the 1.ico file in the
                // application's base folder and this assembly's own path; any exception is
                // reported to the user as a need for administrator rights.
                FileAssociation.Associate(".xml", Settings.Default.idprog, null, System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "1.ico"), Assembly.GetExecutingAssembly().Location);
                this.Close();
                return;
            }
            catch (Exception e)
            {
                Logger.Log.Info("Для активации ассоциации файлов требуются права администратора" + e.ToString());
                MessageBox.Show("Для активации ассоциации файлов требуются права администратора" + e.ToString());
                this.Close();
            }
        }
        void No()
        {
            this.Close();
        }
        /// <summary>
        /// Both values are assigned before Settings.Save is called, and the window closes only
        /// after that call returns.
        /// </summary>
        void Save()
        {
            Properties.Settings.Default.IsUseTSP = usetsp.IsChecked.Value;
            Properties.Settings.Default.AdressTSP = adress.Text;

            Properties.Settings.Default.Save();
            this.Close();
        }
        private void Border_no_KeyDown(object sender, KeyEventArgs e)
        {
            No();
        }

        private void Border_no_MouseDown(object sender, MouseButtonEventArgs e)
        {
            No();
        }

        private void border_ok_KeyDown(object sender, KeyEventArgs e)
        {
            Save();
        }

        private void border_ok_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Save();
        }
    }
}

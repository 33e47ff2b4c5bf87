/*
 * Lists certificates and, on Choose, builds an Encryptor or a Decryptor from the chosen
 * certificate and the stored file path and save name, according to the mode. The window then
 * closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace GarvoLin
{
    /// <summary>
    /// Логика взаимодействия для ListOfCertificatesForEnc.xaml
    /// </summary>
    public partial class ListOfCertificatesForEnc : Window
    {
        private string pathToXML;
        private string nameForSave;
        /// <summary>
        /// A mode other than 0 or 1 makes Choose close the window without doing anything.
        /// </summary>
        private int operationMode; //0-encryt 1-decrypt

        public ListOfCertificatesForEnc(List<MyCert> CertList, string incomingFile, string originalName, int mode)
        {
            InitializeComponent();
            FillListOfCert(CertList);
            pathToXML = incomingFile;
            nameForSave = originalName;
            operationMode = mode;
        }

        private void FillListOfCert(List<MyCert> CertList)
        {
            foreach (MyCert cert in CertList)
            {
                List_Certificates.Items.Add(cert);
            }
        }

        private void Border_KeyDown(object sender, KeyEventArgs e)
        {
            Choose();
        }

        private void Border_KeyDown(object sender, MouseButtonEventArgs e)
        {
            Choose();
        }

        private void Border_KeyDown_1(object sender, KeyEventArgs e)
        {
            Cancel();
        }

        private void Border_KeyDown_1(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }
        private void Cancel()
        {
            this.Close();
        }

        private void Choose()
        {
            // SelectedIndex is -1 when no row is chosen.
            if (List_Certificates.SelectedIndex >= 0)
            {
                MyCert cert = List_Certificates.SelectedItem as MyCert;

                if (operationMode == 0)
                {
                    Encryptor encryptor = new Encryptor(cert.CertForCrypt, pathToXML, nameForSave);
                    // Encrypt runs its own error message and save dialog, so this window closes
                    // only after they finish.
                    encryptor.Encrypt();
                }

                if (operationMode == 1)
                {
                    Decryptor decryptor = new Decryptor(cert.CertForCrypt, pathToXML, nameForSave);
                    decryptor.Decrypt();
                    // The path produced by decryption is handed to MyStatic for use after this
                    // window closes.
                    MyStatic.setPath(decryptor.GetPath());
                }
                this.Cancel();
            }
            else
            {
                MessageBox.Show("Выберите сертификат для дальнейшей работы");
            }
        }
    }
}

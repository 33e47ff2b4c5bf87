/*
 * Shows the caller's certificates in one list, grouped as trusted first, then the yellow group and
 * then the red group, where each yellow or red certificate is followed by its own warning row.
 * Keyboard and mouse handlers on two borders lead either to Sign, which records the chosen
 * certificate in MyStatic and closes the window, or to Cancel, which only closes it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GarvoLin
{
    /// <summary>
    /// Логика взаимодействия для ListOfCertificates.xaml
    /// </summary>
    public partial class ListOfCertificates : Window
    {
        public ListOfCertificates(List<MyCert> Certificates, List<MyCert> CertificatesRed, List<MyCert> CertificatesYellow)
        {
            InitializeComponent();
            // The flag is reset here rather than in Cancel, because Sign sets it to true and then
            // closes the window through Cancel.
            MyStatic.SignOrNot = false;
            FillListOfCert(Certificates, CertificatesRed, CertificatesYellow);
        }

        /// <summary>
        /// The rows are added in a fixed order, so when the trusted list is empty but a yellow
        /// group exists, the first row selected by default is a separator, and Sign will ask for a
        /// choice.
        /// </summary>
        private void FillListOfCert(List<MyCert> Certificates, List<MyCert> CertificatesRed, List<MyCert> CertificatesYellow)
        {
            try
            {
                //сначала добавляем сертификаты единой зоны доверия

                foreach (MyCert cert in Certificates)
                {
                    List_Certificates.Items.Add(cert);
                }

                //затем небезопасные (не указываем причин небезопасности, она может внезапно измениться, если браузер проверит сертификат)

                if (CertificatesYellow.Count > 0)
                {
                    // A separator is added only when the yellow group has members, so the trusted
                    // rows run straight into the red group's separator when there are no yellow
                    // certificates.
                    ListBoxItem separator = new ListBoxItem()
                    {
                        Content = "-------------------------------------------------------------------",
                        Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"))
                    };
                    List_Certificates.Items.Add(separator);

                    foreach (MyCert cert in CertificatesYellow)
                        {
                            List_Certificates.Items.Add(cert);
                            // The warning row follows each certificate: two yellow certificates
                            // give one separator plus four rows.
                            ListBoxItem newItem = new ListBoxItem()
                            {
                                Content = "            Cертификат не входит в единую зону доверия ПМР",
                                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D48B00"))
                            };
                            List_Certificates.Items.Add(newItem);
                        }
                }

                //и в конце - с критическими ошибками
                if (CertificatesRed.Count > 0)
                {
                    ListBoxItem separator = new ListBoxItem()
                    {
                        Content = "-------------------------------------------------------------------",
                        Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"))
                    };
                    List_Certificates.Items.Add(separator);

                    
                    foreach (MyCert cert in CertificatesRed)
                    {
                        List_Certificates.Items.Add(cert);
                        // The error row names the certificate through ShortName, so the message
                        // stays readable even if the row is separated from its certificate.
                        ListBoxItem newItem = new ListBoxItem()
                        {
                            Content = "            Возникла ошибка при проверке цепочки сретификатов сертификата на имя " + cert.ShortName,
                            Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#772121"))
                        };
                        List_Certificates.Items.Add(newItem);
                    }
                }

                //выбираем первый пункт в списке
                if (List_Certificates.Items.Count > 0) List_Certificates.SelectedIndex = 0;
            }
            catch (Exception e)
            {
                // Rows added before the exception stay in the list, so the window can open with a
                // partial list.
                MessageBox.Show("Возникла ошибка отображения списка сертифекатов: " + e);
            }
        }

        /// <summary>
        /// The keyboard and mouse overloads share one name, and neither checks which key or button
        /// was used, so any key press on this border signs.
        /// </summary>
        private void Border_KeyDown(object sender, KeyEventArgs e)
        {
            Sign();
        }

        private void Border_KeyDown(object sender, MouseButtonEventArgs e)
        {
            Sign();
        }

        /// <summary>
        /// Any key or click on this border closes the window without setting the flag.
        /// </summary>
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

        private void Sign()
        {
            // Separator and warning rows can be selected too; they are not a MyCert and do not sign.
            if (List_Certificates.SelectedItem is MyCert)
            {
                // Callers read SignOrNot and Certificate after the window closes; SignOrNot is
                // cleared when the window opens, so Cancel leaves it false.
                MyStatic.SignOrNot = true;
                // The cast cannot give null here, because the is check above has passed.
                MyStatic.Certificate = List_Certificates.SelectedItem as MyCert;
                Cancel();
            }
            else
            {
                MessageBox.Show("Выберите сертификат для подписи");
            }
        }
    }
}

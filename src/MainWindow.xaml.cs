/*
 * Main window of a WPF viewer for XML electronic documents. It opens an XML file, or an encrypted
 * one that it decrypts first, shows the rendered form in an Awesomium web view, verifies the
 * signatures inside it, and can add a signature, save, print, encrypt or open attached files.
 * Window_Loaded fixes the start-up order: window bounds, the association prompt, the encryption
 * certificates, the signing certificates, then AvtoLoad, which can open, sign, save and close from
 * command-line arguments alone. A document goes LoadFile → DecryptXML or LoadXmlToForm → one of
 * two verifiers, and the parsed Edoc is kept in _thisXml and shared through MyStatic.MyXml.
 * Signing replaces _thisXml.xmlDocument, calls AvtoSave and verifies again, which refills
 * Signatures and listBoxSig.
 */
using BaseSources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net;
using Bitmap = System.Drawing.Bitmap;
using Awesomium.Core;
using Microsoft.Win32;
using GarvoLin.Properties;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;
using APB.CryptoLib.Core;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using Awesomium.Core.Data;
using Awesomium.Windows.Controls;

namespace GarvoLin
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>

    public partial class MainWindow : Window
    {

        /// <summary>
        /// Results of the latest verification, in the same order as they were added to listBoxSig.
        /// Both verifiers clear this list first, and Print_button_MouseDown passes it to
        /// ChooseApplication.
        /// </summary>
        List<MyCertificate> Signatures = new List<MyCertificate>();
        /// <summary>
        /// Holds only the signing certificates that FillCertList accepts: IsValid is true and
        /// CommonFunctions.CheckRootCertificate accepts the root thumbprint. It is passed to the
        /// ListOfCertificates chooser together with the two helping lists.
        /// </summary>
        List<MyCert> Certificates = new List<MyCert>();
        /// <summary>
        /// FillCertList adds every certificate whose IsValid is false here.
        /// </summary>
        List<MyCert> HelpingList_red = new List<MyCert>(); //красные сертификаты (ошибка создания иерархии для него)
        /// <summary>
        /// FillCertList adds certificates here that are valid but whose root thumbprint fails
        /// CommonFunctions.CheckRootCertificate.
        /// </summary>
        List<MyCert> HelpingList_yellow = new List<MyCert>(); //желтые сертификаты (не входят в єзд)
        /// <summary>
        /// Filled once by FillCertListForCrypt. GetInfo searches it for the recipient when
        /// decrypting, and the encryption dialog receives it.
        /// </summary>
        List<MyCert> CertificatesForCrypt = new List<MyCert>();

        /// <summary>
        /// One-shot flag. A mouse-down on Select_file sets it, and the next left press on the
        /// header clears it instead of calling DragMove.
        /// </summary>
        private bool _noShapka = false;
        /// <summary>
        /// True between a left press and the release on the resize border. While it is true, every
        /// mouse move sets tabControl.Height.
        /// </summary>
        private bool _isWiden = false;
        /// <summary>
        /// The loaded document, or null when none is loaded. Most commands check it first.
        /// ClearForm and Window_Closing call Delete on it before it is dropped.
        /// </summary>
        private Edoc _thisXml;
        /// <summary>
        /// Full path of the last opened file. It is the default name in the save dialog and is
        /// passed to the encryption dialog. It becomes "" when a dialog is cancelled and no
        /// document is loaded.
        /// </summary>
        private string _openFileDialog1FileName;
        /// <summary>
        /// Set only from the third command-line argument in AvtoLoad. While it is non-null,
        /// AvtoSave writes each newly signed document to this path.
        /// </summary>
        private string _pathToAvtoSave = null;
        public MainWindow()
        {
            // Any start-up exception is shown in a message box and does not leave the constructor.
            try
            {
                InitializeComponent();
                // The label shows the same assembly version that CheckUpdate compares with the
                // server's version.
                version.Content = "version " + Assembly.GetExecutingAssembly().GetName().Version;
                ActTab1();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any tab other than tab1 counts as the second tab. Selecting it re-reads the
            // container file through Viewconteiner every time.
            if (tabControl.SelectedItem.Equals(tab1))
            {
                ActTab1();
            }
            else
            {
                ActTab2();
                Viewconteiner();
            }
        }


        private void B_close_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // Removes the temporary certificate file written by ListBoxItem_MouseDoubleClick.
            // Close then raises Window_Closing, which saves the settings and deletes the document
            // data.
            File.Delete(Path.Combine(Path.GetTempPath(), "XFileName50900X.cer"));
            Close();


        }

        private void B_min_MouseDown(object sender, MouseButtonEventArgs e)
        {

            WindowState = WindowState.Minimized;

        }

        private void B_max_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The normal size is stored before switching, so that leaving maximized state can
            // restore it. SaveSettingForm persists Settings later.
            if(WindowState==WindowState.Normal)
            {

                Settings.Default.heightOfMainWin = this.Height;
                Settings.Default.widthOfMainWin = this.Width;
            }

                WindowState = (WindowState == WindowState.Normal) ? WindowState.Maximized : WindowState.Normal;


            // After the toggle the tab control gets a fixed height for each state: 280 when
            // normal; when maximized, 130 with the expander open and 430 with it closed.
            if (WindowState == WindowState.Normal)
            {
                this.Height = Settings.Default.heightOfMainWin;
                this.Width = Settings.Default.widthOfMainWin;
                tabControl.Height = 280;
       
            }
            if (WindowState == WindowState.Maximized)
            {
  
                if (Exp.IsExpanded) tabControl.Height = 130; else tabControl.Height = 430;
            }

        }

        private void B_min_MouseLeave(object sender, MouseEventArgs e)
        {

            B_min.Background = new ImageBrush(new BitmapImage(new Uri(BaseUriHelper.GetBaseUri(this), "Resources/min.png")));

        }

        private void B_min_MouseEnter(object sender, MouseEventArgs e)
        {

            B_min.Background = new ImageBrush(new BitmapImage(new Uri(BaseUriHelper.GetBaseUri(this), "Resources/min+.png")));

        }

        private void B_max_MouseEnter(object sender, MouseEventArgs e)
        {

            B_max.Background = new ImageBrush(new BitmapImage(new Uri(BaseUriHelper.GetBaseUri(this), "Resources/max+.png")));

        }

        private void B_max_MouseLeave(object sender, MouseEventArgs e)
        {

            B_max.Background = new ImageBrush(new BitmapImage(new Uri(BaseUriHelper.GetBaseUri(this), "Resources/max.png")));

        }

        private void B_close_MouseEnter(object sender, MouseEventArgs e)
        {

            B_close.Background = new ImageBrush(new BitmapImage(new Uri(BaseUriHelper.GetBaseUri(this), "Resources/cloce+.png")));

        }

        private void B_close_MouseLeave(object sender, MouseEventArgs e)
        {

            B_close.Background = new ImageBrush(new BitmapImage(new Uri(BaseUriHelper.GetBaseUri(this), "Resources/cloce.png")));

        }

        private void Shapka_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // The flag is consumed here, so only one header press is skipped after Select_file was
            // pressed.
            if (_noShapka) _noShapka = false; else DragMove();

        }

        private void Shapka_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // A left double-click toggles the state like the maximize button. The one difference:
            // maximized with the expander open gives a height of 100 rather than 130.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left && e.ClickCount == 2)
            {
                if (WindowState == WindowState.Normal)
                {

                    Settings.Default.heightOfMainWin = this.Height;
                    Settings.Default.widthOfMainWin = this.Width;
                }
                WindowState = (WindowState == WindowState.Normal) ? WindowState.Maximized : WindowState.Normal;


                if (WindowState == WindowState.Normal)
                {
                    this.Height = Settings.Default.heightOfMainWin;
                    this.Width = Settings.Default.widthOfMainWin;
                    tabControl.Height = 280;
                }
                if (WindowState == WindowState.Maximized)
                {
                    if (Exp.IsExpanded) tabControl.Height = 100; else tabControl.Height = 430;
                }

            }

        }

        private void BordtrResize_MouseMove(object sender, MouseEventArgs e)
        {
            // Capturing the mouse keeps moves arriving after the cursor leaves the thin border.
            // The new height is the cursor's Y relative to the tab control plus 5, so Y = 300
            // gives 305. Non-positive values are ignored.
            var senderBorder = (Border)sender;
            if (_isWiden == true)
            {
                senderBorder.CaptureMouse();
                var y = e.GetPosition(tabControl).Y + 5;
                try
                {
                    if (y > 0) tabControl.Height = y;
                }
                catch
                {
                }

            }
        }

        private void BordtrResize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isWiden = true;
        }

        private void BordtrResize_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends resizing and releases the capture taken in BordtrResize_MouseMove.
            _isWiden = false;
            var senderBorder = (Border)sender;
            senderBorder.ReleaseMouseCapture();
        }

        private void Select_file_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            _noShapka = true;

        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Window state is saved and the current document's data deleted, whichever way the
            // window is closed.
            SaveSettingForm();
            _thisXml?.Delete();
        }

        private void ActTab1()
        {
            // The active tab gets white text and a bottom margin of -4 instead of -3, so it sits
            // one pixel lower than the inactive tab. ActTab2 mirrors this.
            tab1.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            tab2.Foreground = new SolidColorBrush(Color.FromRgb(50, 50, 50));
            tab1.Margin = new Thickness(217, 0, 0, -4);
            tab2.Margin = new Thickness(0, 0, 0, -3);
        }

        private void ActTab2()
        {
            tab1.Foreground = new SolidColorBrush(Color.FromRgb(50, 50, 50));
            tab2.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            tab1.Margin = new Thickness(217, 0, 0, -3);
            tab2.Margin = new Thickness(0, 0, 0, -4);
        }

        private void B_Res_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ResizeWeb();
        }

        private void B_Up_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ScrollContentPresenter.ScrollToTop();
        }

        private void B_Down_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ScrollContentPresenter.ScrollToEnd();
        }

        private void B_Info_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the About window as a modal dialog owned by this window.
            new About { Owner = this }.ShowDialog();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The order matters. Both certificate lists are filled before AvtoLoad, because
            // opening an encrypted argument needs CertificatesForCrypt in GetInfo, and signing
            // from the command line needs a loaded document. The update check runs last with
            // search false, so it only changes the update icon and shows no messages.
            LoadSettingForm();
            Associate();
            FillCertListForCrypt();
            FillCertList();
            AvtoLoad();
            CheckUpdate(false);
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            // Only file-drop data is handled. DropLoad opens the first acceptable file in the
            // array.
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) DropLoad(e.Data.GetData(DataFormats.FileDrop) as string[]);
        }

        private void Select_file_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectFile();
        }

        private void Signature_button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The button turns dark grey while signing. SignCadesBes runs on the UI thread, and
            // the last line restores the normal blue.
            Signature_button.Background = new SolidColorBrush(Color.FromRgb(50, 50, 50));
            //даем кнопке перерисоваться до начала подписывания
            Signature_button.Dispatcher.Invoke(new Action(() => { }), System.Windows.Threading.DispatcherPriority.Render);
            SignCadesBes();
            Signature_button.Background = (Brush)new BrushConverter().ConvertFrom("#FF01538D");
        }

        private void Save_button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectSaveFile();
        }

        private void WebBrouser_ConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            ConsoleMessageHandler(e.Message);
        }

        //открытие сертификата подписанта или штампа времени
        private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // rawData stays null when the selected row is neither a signature nor a timestamp,
            // such as the dashed separator string, and then nothing is opened.
            byte[] rawData = null;
            try
            {
                if (listBoxSig.SelectedItem is MyCertificate)
                {
                    var signature = listBoxSig.SelectedItem as MyCertificate;
                    rawData = signature.Certificate.GetRawCertData();
                }
                if (listBoxSig.SelectedItem is MyCertificate.MyShtamp)
                {
                    var stamp = listBoxSig.SelectedItem as MyCertificate.MyShtamp;
                    rawData = stamp.Certificate.GetRawCertData();
                }
                if (rawData != null)
                {
                    // A fixed name in the temp folder, so every double-click overwrites the same
                    // file. Process.Start on a .cer path opens it with the shell's certificate
                    // viewer.
                    string certFile = Path.Combine(Path.GetTempPath(), "XFileName50900X.cer");
                    using (var writer = new BinaryWriter(File.Open(certFile, FileMode.Create)))
                    {
                        writer.Write(rawData);
                    }
                    System.Diagnostics.Process.Start(certFile);
                }
            }
            catch
            {
            }
        }

        private void List_Certificates_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Green rows are MyCert objects, while yellow and red rows are ListBoxItems that carry
            // the certificate in Tag. A separator row has no Tag, so cert is null there and the
            // call ends in the empty catch.
            var cert = List_Certificates.SelectedItem as MyCert;
            if (cert != null)
            {
                try
                {
                    cert.DisplayCert();
                }
                catch (Exception)
                {
                }
            }
            else
            {
                cert = (List_Certificates.SelectedItem as ListBoxItem)?.Tag as MyCert;
                try
                {
                    cert.DisplayCert();
                }
                catch (Exception)
                {
                }
            }
        }

        private void Print_button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The snapshot, the page height and the signatures go to ChooseApplication. Any
                // failure, including having no document loaded, ends in the prompt to choose a
                // document.
                Bitmap bitmap = WebBr_to_Bitmap();
                int height = Convert.ToInt32(WebBrouser.ExecuteJavascriptWithResult("document.documentElement.scrollHeight").ToString());
                new ChooseApplication(_thisXml, bitmap, height, Signatures) { Owner = this }.ShowDialog();
            }
            catch (Exception)
            {
                MessageBox.Show("Пожалуйста, выберите электронный документ для печати");
            }
        }

        private void B_NewVersion_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Resets the stored check date to the DateTime default before the forced check that
            // shows results.
            Settings.Default.ischeked = default(DateTime);
            Settings.Default.Save();
            CheckUpdate(true);
        }

        public void AssociationButton_click(object sender, MouseButtonEventArgs e)
        {
            new question { Owner = this }.ShowDialog();
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                // When maximized, the height shrinks by 300 from its current value; when normal,
                // it is set to a fixed 100. Expander_Collapsed reverses this, so 430 becomes 130
                // and then 430 again.
                if (WindowState == WindowState.Maximized) tabControl.Height = tabControl.Height - 300;
                if (WindowState == WindowState.Normal) tabControl.Height = 100;
            }
            catch
            {
            }
        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized) tabControl.Height = tabControl.Height + 300;
            if (WindowState == WindowState.Normal) tabControl.Height = 280;
        }

        private void Signature_icon_MouseDown(object sender, RoutedEventArgs e)
        {
            // Items.Count also counts separator and coloured rows. One green certificate plus any
            // yellow or red ones therefore still opens the chooser dialog.
            if (List_Certificates.Items.Count != 0)
            {
                if (_thisXml != null)
                {
                    if (List_Certificates.Items.Count > 1)
                    {
                        new ListOfCertificates(Certificates, HelpingList_red, HelpingList_yellow) { Owner = this }.ShowDialog();
                        // The chooser reports through MyStatic. Signing happens only when
                        // SignOrNot is true after the dialog closes.
                        if (MyStatic.SignOrNot) SignCadesBes(MyStatic.Certificate);
                    }
                    else SignCadesBes();
                }
                else MessageBox.Show("Выберите файл для подписи");
            }
            else MessageBox.Show("У вас нет сертификатов для подписи документа");
        }
    }


    #region Работа с сертификатами и подписями
    public partial class MainWindow : Window
        {

        /// <summary>
        /// Добавляем сертификаты в комбобокс
        /// </summary>
        public void FillCertList()
        {
            try
            {
                // Each certificate lands in exactly one group: IsValid false goes to red; valid
                // with an accepted root goes to the list and to Certificates (green); valid with a
                // rejected root goes to yellow.
                foreach (MyCert item in Cripto.GelAllCertificates())
                {
                    // Sets the whole list's default text colour. The yellow and red ListBoxItems
                    // added below override it with their own Foreground.
                    List_Certificates.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#008000"));
                    if (item.IsValid) //проверка, истек ли срок действия сертификата
                    {
                       
                        if (CommonFunctions.CheckRootCertificate(item.GetRootThumbprint()))
                        {
                            List_Certificates.Items.Add(item);
                            Certificates.Add(item);
                        }
                        else
                        {
                          
                            HelpingList_yellow.Add(item);
                        }
                    }
                    else
                    {
                        HelpingList_red.Add(item);
                    }
                }
                //цвета покрасивее
                if (HelpingList_yellow.Count > 0)
                {

                    // An untagged separator row goes before the yellow group. Rows after it carry
                    // their certificate in Tag, so the selection handlers can still reach it.
                    ListBoxItem LstItemYellow = new ListBoxItem
                    {
                        Content = "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------",
                        Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"))
                    };
                    List_Certificates.Items.Add(LstItemYellow);

                    foreach (var YellowCertificate in HelpingList_yellow)
                    {
                        ListBoxItem LstItemPanel = new ListBoxItem
                        {
                            Tag = YellowCertificate,
                            Content = YellowCertificate + "\n            Cертификат не входит в единую зону доверия ПМР",
                            Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D48B00"))
                        };
                        List_Certificates.Items.Add(LstItemPanel);
                    }
                    
                }

                if (HelpingList_red.Count > 0)
                {
                    // Same layout for the red group: separator first, then one tagged row for each
                    // certificate with the certificate's ShortName in the text.
                    ListBoxItem LstItemRed = new ListBoxItem
                    {
                        Content = "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------",
                        Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"))
                    };
                    List_Certificates.Items.Add(LstItemRed);
                    foreach (var RedCertificate in HelpingList_red)
                    {
                        ListBoxItem LstItemPanel = new ListBoxItem
                        {
                            Tag = RedCertificate,
                            Content = RedCertificate + "\n            Возникла ошибка при проверке цепочки сретификатов сертификата на имя " + RedCertificate.ShortName,
                            Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#772121"))
                        };
                        List_Certificates.Items.Add(LstItemPanel);
                    }
                }
                // Selects the first row. With no green certificate this is a separator, so signing
                // without a choice shows the "choose a certificate" message.
                if (List_Certificates.Items.Count > 0) List_Certificates.SelectedIndex = 0;
            }
            catch (Exception error)
            {
                MessageBox.Show("Возникла ошибка отображения списка сертифекатов: " + error);
            }
        }
        #region Подписывание и ассоциация с файлом

        /// <summary>
        /// Resolves the selected row to a certificate in both row forms. Separator rows give null.
        /// </summary>
        public void SignCadesBes() //подписывание cades bes
        {

            //строки желтых и красных сертификатов хранят сертификат в Tag, разделители - ничего
            var certificate = List_Certificates.SelectedItem as MyCert ?? (List_Certificates.SelectedItem as ListBoxItem)?.Tag as MyCert;
            if (certificate != null)
            {
                SignCadesBes(certificate);
            }
            else MessageBox.Show("Выберите сертификат для подписи");
        }

        public void SignCadesBes(string thumbprint) //подписывание cades bes
        {
            // Wraps a bare thumbprint in a MyCert named "Default". AvtoLoad uses this overload
            // with the fourth command-line argument.
            SignCadesBes(new MyCert("Default", thumbprint));
        }

        public void SignCadesBes(MyCert Cert) //подписывание cades bes
        {

            if (_thisXml != null)
            {
                
                try
                {
                    // Cripto returns the signed document, and it replaces the held one. AvtoSave
                    // runs only when signing succeeded.
                    _thisXml.xmlDocument = Cripto.FileSignCadesBesX(_thisXml.xmlDocument, Cert);

                    AvtoSave();
                }
                catch (Exception e)
                {
                    MessageBox.Show("Возникла ошибка добавления подписи: " + e);
                }

                // Verification runs even after a failed signing, so the list always reflects the
                // document currently held.
                VerifySignatureX();
               
               
            }
            else MessageBox.Show("Выберите файл для подписи");
        }
        //старая роверка подписи
        #region Старая проверка подписи
        public void VerifySignature() //проверка подписи (старая реализация, основана на файловом потоке)
        {
            //удаление списка сертификатов, которые подписали XML
            Signatures.Clear();

            // This older path reads _thisXml.xmlStream, which LoadXmlToForm fills only for
            // documents whose Signature field is set, rather than xmlDocument.
            if (_thisXml != null)
            {

                listBoxSig.Items.Clear();

                try
                {
                    List<MyCertificate> info = Cripto.FileVerifySignature(_thisXml.xmlStream);
                    // Sorted by date in ascending order, so the earliest signature is listed
                    // first.
                    info = info.OrderBy(x=>x.date).ToList();
                    foreach (MyCertificate item in info)
                    {
                        AddInfoSignature(item);
                        Signatures.Add(item);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Не удалось отобразить результат проверки подписи: " + ex);
                }

            }
            else
            {
                MessageBox.Show("Нечего проверять, выберите файл для");
            }

        }
        #endregion
        public bool VerifySignatureX() //проверка подписи cryptolib
        {
            // The list is cleared before reading. Returns false only when Cripto returns null,
            // leaving the list empty. A thrown exception is reported, and the method still returns
            // true.
            Signatures.Clear();
            listBoxSig.Items.Clear();
            try
            {
                var info = Cripto.FileVerifySignatureX(_thisXml.xmlDocument);
                if (info == null)
                {
                    return false;
                }
               
                foreach (var item in info)
                {

                    AddInfoSignature(item);
                    Signatures.Add(item);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Не удалось отобразить результат проверки подписи: " + e);
            }

            return true;
        }

        private void AddInfoSignature(MyCertificate info)
        {
            // The colour applies to the whole list box, so the signature added last decides it.
            // For example, an invalid signature followed by a valid one inside the zone leaves
            // every row green.
            if (!info.isValid)
            {
                listBoxSig.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#772121"));
            }
            else if (info.iz_zona == false)
            {
                listBoxSig.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D48B00"));
            }
            else if (info.isValid == true && info.iz_zona)
            {
                listBoxSig.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#008000"));
            }
            listBoxSig.Items.Add(info);
            // The timestamp row follows its signature, and a dashed string separates one
            // signature's rows from the next.
            if(info.ShtamTime!=null)listBoxSig.Items.Add(info.ShtamTime);
            listBoxSig.Items.Add("-----------------------------------");
        }

        #endregion

        #region Шифрование
        private void B_encrypt_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // With no document loaded, the user first picks an XML file. Encryption runs only if
            // that load produced a document.
            if (_thisXml != null)
            {
                LoadFileToEncypt();
            }
            else
            {
                SelectXMLFile();
                if (_thisXml != null) LoadFileToEncypt();
            }
        }

        /// <summary>
        /// Заполняем список сертифкатов, которые можно использовать при шифровании
        /// </summary>
        /// 
        private void ShowCertInfo()
        {
            // Shows one message box with the name of each certificate available for encryption.
            foreach (var item in CertificatesForCrypt)
            {
                MessageBox.Show(item.CertForCrypt.GetName());
            }
        }

        private void LoadFileToEncypt()
        {
            // GetTempFileName creates an empty file. SaveFile then writes the current document,
            // including any signature added in this session, and that path goes to the encryption
            // dialog.
            string pathToTempFile = Path.GetTempFileName();
            SaveFile(pathToTempFile);
            new ListOfCertificatesForEnc(CertificatesForCrypt, pathToTempFile, _openFileDialog1FileName, 0) { Owner = this }.ShowDialog();
        }
        #endregion

        #region Кнопки
       
        
        #region Выбор файла    
        private void SelectFile()
        {
            // The second filter uses the encrypted-file extension from Settings, so LoadFile can
            // route such files to DecryptXML.
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Электронный документ|*.xml|Зашифрованный документ|*" + Settings.Default.Encrypted,
                Title = "Выберите электронный документ"
            };

            // Показывает диалоговое окно
            if (openFileDialog.ShowDialog() == true)
            {
                // LoadFile chooses decrypting or direct loading from the file's extension.
                LoadFile(openFileDialog.FileName);
            }
            else if (_thisXml == null) _openFileDialog1FileName = "";      
        }

        private void SelectXMLFile()
        {
            // Offers only XML files. Cancelling always clears the remembered path, unlike
            // SelectFile.
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Электронный документ|*.xml",
                Title = "Выберите электронный документ"
            };

            // Показывает диалоговое окно
            if (openFileDialog.ShowDialog() == true)
            {
                LoadFile(openFileDialog.FileName);
            }
            else _openFileDialog1FileName = "";
        }
        #endregion
        #region Сохранение файла
        private void SelectSaveFile()
        {
            //конечный файл(если требуется)
            var saveFileDialog = new SaveFileDialog
            {
                Filter = "Электронный документ|*.xml",
                Title = "Выберите место сохранения документа",
                FileName = _openFileDialog1FileName,
            };

            //если имеется документ
            if (_thisXml != null)
            {
                if (saveFileDialog.ShowDialog() == true)
                {
                    SaveFile(saveFileDialog.FileName);
                }
            }
            else MessageBox.Show("Нечего сохранять, документ не был загружен!");

        }

        

        private void SaveFile(string pathToFile)
        {
            // Documents with the "YES" marker are saved byte for byte from the memory stream. Any
            // other document is serialised from xmlDocument.
            if (_thisXml.Signature == "YES")
            {
                try
                {
                    // Reads the first three bytes, assuming the stream is at position 0. If they
                    // are the UTF-8 byte order mark (EF BB BF), the stream stays after them and
                    // the copy leaves the mark out; otherwise it rewinds.
                    byte[] bytearr = new byte[3];
                    _thisXml.xmlStream.Read(bytearr, 0, 3);

                    if ((bytearr[0] != 239) || (bytearr[1] != 187) || (bytearr[2] != 191))
                        _thisXml.xmlStream.Seek(0, SeekOrigin.Begin);


                    using (FileStream saveStream = new FileStream(pathToFile, FileMode.Create, FileAccess.Write))
                        _thisXml.xmlStream.CopyTo(saveStream);

                    // Rewinding lets later saves and encryption read the stream from the start
                    // again.
                    _thisXml.xmlStream.Seek(0, SeekOrigin.Begin);
                }

                catch (Exception)
                {
                    MessageBox.Show("Не удалось сохранить файл");
                }
            }
            else
            {
                //сохраняет цельный xml
                
                try
                {
                    
                   
                    // UTF8Encoding(false) writes no byte order mark, so neither branch produces a
                    // file that starts with one.
                    using (XmlTextWriter writer = new XmlTextWriter(pathToFile, new UTF8Encoding(false)))
                        _thisXml.xmlDocument.WriteTo(writer);
                }

                catch (Exception)
                {
                    MessageBox.Show("Не удалось сохранить файл");
                }
               
            }

        }

        #endregion

        #region Загрузка/Отображение файла
        private void LoadFile(string filePath)
        {
            // The name box and the remembered path are updated before the extension check, even
            // when the extension is not recognised.
            tB_FileName.Text = Path.GetFileName(filePath);
            _openFileDialog1FileName = filePath;
            // EndsWith with a string argument is case-sensitive here, so "doc.XML" matches neither
            // branch and nothing is loaded.
            if (filePath.EndsWith(Settings.Default.Encrypted)) DecryptXML(filePath);
            if (filePath.EndsWith(".xml")) LoadXmlToForm(filePath);
        }

        private void DecryptXML(string path)
        {
            // The part after the header line is copied to a fixed temp file, the header picks the
            // recipient certificate, and the Decryptor writes the plain XML, whose path comes back
            // through MyStatic.
            string temp = Path.GetTempPath();
            string pathNew = temp + "draftencNMKL" + Settings.Default.Encrypted;
            MyCert cert = GetInfo(RecordingENC(path, pathNew));
            if (cert != null)
            {
                Decryptor decryptor = new Decryptor(cert.CertForCrypt, pathNew, Path.GetFileName(path)); //Декодер, т.к. "шапка" зашифрованного документа оказалась зашифрованной

                decryptor.Decrypt();
                MyStatic.setPath(decryptor.GetPath());

                // An empty path from the Decryptor means no output, and then nothing is loaded.
                if (!MyStatic.getPath().Equals(""))
                    LoadXmlToForm(MyStatic.getPath());
            }
            // The temp copy is deleted whether or not a matching certificate was found.
            File.Delete(pathNew);
        }

        /// <summary>
        /// ИЗВЛЕЧЕНИЕ ИНФОРМАЦИИ ИЗ XML
        /// </summary>
        /// <param name="s">Строка с info и Отпечатком сертификата</param>
        private MyCert GetInfo(String s)
        {
            // The input is the header line of an encrypted file. It must contain a thumbprint
            // element and an info element; the info text is used only in the "not installed"
            // message.
            MyCert result = null;
            int indf1 = s.IndexOf("<thumbprint>");
            int indf2 = s.IndexOf("</thumbprint>");
            int indi1 = s.IndexOf("<info>");
            int indi2 = s.IndexOf("</info>");
            // "<thumbprint>" is 12 characters long, so the closing tag must start exactly 40
            // characters later, the length of a hex SHA-1 thumbprint. For example, an opening tag
            // at 0 needs the closing tag at 52.
            if (indf1 < 0 || indf2 != indf1 + 12 + 40 || indi1 < 0 || indi2 < indi1)
            {
                MessageBox.Show("Не удалось прочитать сведения о получателе зашифрованного документа");
                return null;
            }

            string thumb = s.Substring(indf1 + 12, 40);
            // The offset 6 skips "<info>". The length runs up to the closing tag.
            string info = s.Substring(indi1 + 6, (indi2 - indi1 - 6));

            // Requires a private key, and the thumbprint text is compared case-sensitively with
            // X509Certificate2.Thumbprint. When several certificates match, the last one wins.
            foreach (MyCert item in CertificatesForCrypt)
            {
                if (item.CertForCrypt.Thumbprint.Equals(thumb) && item.CertForCrypt.HasPrivateKey)
                    result = item;
            }

            if (result == null)
            {
                MessageBox.Show("На вашем компьютере не установлен сертификат необходимый для расшифровки документа. \r" + info);
            }


            return result;
        }

        private string RecordingENC(String path, String pathNew)
        {
            // Copies everything after the first line to pathNew and returns that first line as the
            // header.
            using (FileStream filestr = new FileStream(path, FileMode.Open))
            using (StreamReader streader = new StreamReader(filestr))
            using (FileStream nfilestr = new FileStream(pathNew, FileMode.Create))
            {
                string FirstLine = streader.ReadLine(); //Построчное чтение файла.

                byte[] fBytes = Encoding.UTF8.GetBytes(FirstLine);
                // The FileStream is repositioned directly, so the StreamReader's buffered read
                // ahead does not matter. A 100-byte header line makes the copy start at offset
                // 101, which skips one line-break byte.
                filestr.Seek(fBytes.Length + 1, SeekOrigin.Begin);


                filestr.CopyTo(nfilestr);

                return FirstLine;
            }

        }

        private void DropLoad(string[] files) //когда перетаскиваем файл в программы
        {
            if (files != null)
            {
                // Only the first dropped file with the ".xml" or encrypted extension is opened;
                // the loop stops at once.
                foreach (string filepath in from item in files where Path.GetExtension(item) == ".xml" || Path.GetExtension(item) == Settings.Default.Encrypted select item)
                {
                    LoadFile(filepath);

                    break;
                }
            }
        }
        /// <summary>
        /// Отображение xml файла
        /// </summary>
        /// <param name="filename">путь к открываемому файлу</param>
        public void LoadXmlToForm(string filename)
        {
           
            try
            {
                // ClearForm deletes the previous document first, so _thisXml stays null if parsing
                // throws.
                ClearForm();
                _thisXml = new XmlParser().Pars(filename, 2097152);
                // The mirror is set before the stream assignment below, so
                // MyStatic.MyXml.xmlStream writes into this same object.
                MyStatic.MyXml = _thisXml;
                // A Signature value longer than two characters marks the older signed format. It
                // is replaced with "YES", the marker SaveFile checks.
                if ((_thisXml.Signature != null) && (_thisXml.Signature.Length > 2))
                {
                    _thisXml.Signature = "YES";
                    // The whole file is copied into memory and the file stream disposed, so the
                    // file is not kept open. The copy is rewound before the verifier reads it.
                    FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    MemoryStream memoryStream = new MemoryStream();
                    fs.CopyTo(memoryStream);
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    MyStatic.MyXml.xmlStream = memoryStream;
                    fs.Dispose();
                    VerifySignature();


                    // Signing controls are disabled for documents in this format.
                    is_xsades(false);
                }
                else {
                    _thisXml.xmlDocument = new XmlDocument();
                    // PreserveWhitespace keeps whitespace nodes, so the document that is signed,
                    // verified and saved keeps the text as loaded.
                    _thisXml.xmlDocument.PreserveWhitespace = true;
                    _thisXml.xmlDocument.Load(filename);
                    VerifySignatureX();
                    is_xsades(true);
                }
                // The mirror is set again after both branches, so other users of MyStatic see the
                // final object.
                MyStatic.MyXml = _thisXml;
                Otobragenie();
               

            }
            catch (Exception e)
            {
                //если подписан
                if ((_thisXml?.Signature != null) && (_thisXml.Signature.Length > 2))
                {
                    // For a signed document a load failure is only reported.
                    MessageBox.Show("Не удалось загрузить документ" + e.Message );
                }
                else  //не подписан
                {
                    // A file that is unsigned or could not be parsed is shown as is through a file
                    // URI, with no signature check.
                    Otobragenie(filename); 
                }
            }
        }

        private void ClearForm() //очистка полей
        {
            // Blanks the browser, resets the tab height and resize icon, clears the container
            // text, and deletes the old document before a new one is loaded.
            WebBrouser.LoadHTML("<html></html>");
            if (WindowState == WindowState.Maximized) tabControl.Height = 430;
            if (WindowState == WindowState.Normal) tabControl.Height = 280;
            B_Res.Background = new ImageBrush(new BitmapImage(new Uri(BaseUriHelper.GetBaseUri(this), "Resources/expand.png")));
            richTextBox.Document.Blocks.Clear();
           _thisXml?.Delete();
            _thisXml = null;
        }

        private void is_xsades(bool f)
        {
            // True enables and shows the sign controls; false disables them, hides SignButton and
            // greys Signature_button.
            if (f)
            {
                SignButton.IsEnabled = true;
                SignButton.Visibility = Visibility.Visible;
                Signature_button.IsEnabled = true;
                Signature_button.Background = (Brush)new BrushConverter().ConvertFrom("#FF01538D");
            }
            else {

                SignButton.IsEnabled = false;
                SignButton.Visibility = Visibility.Hidden;
                Signature_button.IsEnabled = false;
                Signature_button.Background = new SolidColorBrush(Color.FromRgb(50, 50, 50));
            }

        }
        private async void Otobragenie()
        {
            try
            {
                // Shows the transformed file that the parser produced, not the original XML.
                WebBrouser.Source = new Uri(@"file:///" + _thisXml.Modfile);
            }
            catch
            {
                MessageBox.Show("Не удалось отобразить документ");
            }
            //вроде ждет пока загрузится
            await WaitForLoadingComplete(CancellationToken.None);
            //запрет контекстного меню
            try
            {
                // The await above makes this script run on the newly loaded page, not on the blank
                // page ClearForm loaded.
                WebBrouser.ExecuteJavascriptWithResult("document.oncontextmenu = function (){return false};");
            }
            catch
            {
                MessageBox.Show("Не удалось отключить контекстное меню");
            }
           
        }
        /// <summary>
        /// Открытие файла в браузере
        /// </summary>
        /// <param name="filename"></param>
        private void Otobragenie(string filename)
        {
            
            try
            {
                // Used only by the LoadXmlToForm fallback, so the raw file is shown directly.
                WebBrouser.Source = new Uri(@"file:///" + filename);
            }
            catch
            {
                MessageBox.Show("Не удалось отобразить документ");
            }
        }
        private void ConsoleMessageHandler(string mess)
        {
            try
            {
                // Messages of the form "app<number>" open an attachment: "app2" gives OpenApp(2).
                // Shorter or non-numeric messages are ignored through the empty catch.
                if (mess.Length > 3 && mess.Substring(0, 3) == "app") OpenApp(Convert.ToInt32(mess.Substring(3)));

            }
            catch
            {
            }
        }
        private void OpenApp(int nomer) //открывает файл в приложении
        {
            try
            {
                //сообщение консоли может послать и скрипт документа: приложение открывается только с согласия пользователя
                if (MessageBox.Show("Открыть приложение " + _thisXml.Applications[nomer] + "?", "Открытие приложения", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;
                // The attachment at that index is written to a temp file and opened with the
                // shell's association for its extension.
                System.Diagnostics.Process.Start(SaveApp(_thisXml.Applications[nomer]));
            }
            catch
            {
                MessageBox.Show("Не удалось открыть приложение");
            }
        }

        /// <summary>
        /// Декодирует приложение из Base64 во временный файл с его именем для скачивания
        /// </summary>
        /// <returns>путь к файлу приложения</returns>
        internal static string SaveApp(Appl app)
        {
            //берем временную папку
            string path = Path.GetTempPath();

            // A random subfolder per call, so two attachments with the same Download name do not
            // overwrite each other.
            string tempDirectoryName = Path.GetRandomFileName();

            DirectoryInfo directory = new DirectoryInfo(path);
            DirectoryInfo subDirectory = directory.CreateSubdirectory(tempDirectoryName);
            string puthToFile = Path.Combine(Path.GetTempPath() + "\\" + tempDirectoryName, app.Download);
            string baseDir = subDirectory.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The combined path is normalised, and the check below requires it to stay inside the
            // new subfolder. A Download of "..\x.exe" resolves to the temp folder itself and
            // throws an IOException, which OpenApp reports.
            puthToFile = Path.GetFullPath(puthToFile);
            // baseDir ends with a separator, so a sibling folder whose name only starts with the
            // same text does not pass.
            if (!puthToFile.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Недопустимое имя файла приложения");
            // The Href content is decoded from Base64 into the target file.
            Base64.DecryptBase64(app.Href, puthToFile, 2097152);
            return puthToFile;
        }
        #endregion
        #region Сохранение данных

        private void SaveSettingForm()
        {
            // Bounds are stored only when the window is not maximized, so a maximized close keeps
            // the last normal bounds for the next start.
            if (WindowState != WindowState.Maximized)
            {
                Settings.Default.isMaximized = false;
                Settings.Default.WinPosition = RestoreBounds;
            }
            else Settings.Default.isMaximized = true;

            Settings.Default.Save();
        }

        private void LoadSettingForm()
        {
            if (Settings.Default.isMaximized)
                WindowState = WindowState.Maximized;
            else
            {
                Rect r = Settings.Default.WinPosition;
                Top = r.Top;
                Left = r.Left;
                // Width and height are applied only when SizeToContent is Manual; otherwise the
                // window keeps its computed size and only the position is restored.
                if (SizeToContent == SizeToContent.Manual)
                {
                    Width = r.Width;
                    Height = r.Height;
                }
            }
        }
        #endregion

        #region Авторизация для других приложений
        private void AvtoLoad()
        {

            // args[0] is the program path. args[1] is the file to open, args[2] an XML save path,
            // and args[3] a signing thumbprint.
            string[] args = Environment.GetCommandLineArgs();

            //ассоциация открытия с приложением
            if (args.Length > 1)
            {
                // A missing file is skipped, but the save path and thumbprint arguments are still
                // processed.
                if (File.Exists(args[1]))
                {
                    if (Path.GetExtension(args[1]) == ".xml")
                    {
                        LoadFile(args[1]);
                    }
                    if (Path.GetExtension(args[1]) == Settings.Default.Encrypted)
                    {
                        LoadFile(args[1]);
                    }
                }
                if (args.Length > 2)
                {
                    //куда сохранять документ если требуется
                    if (Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(args[2]))))
                    {
                        if (Path.GetExtension(args[2]) == ".xml")
                        {
                            _pathToAvtoSave = args[2];
                            Select_file.Visibility = Visibility.Hidden;
                        }
                    }

                    if (args.Length > 3)
                    {
                        //подписанный документ сохраняет сам SignCadesBes, неподписанный не сохраняется
                        SignCadesBes(args[3]);
                        // With four or more arguments the window closes right after signing, and
                        // Close runs the same Window_Closing cleanup.
                        Close();
                    }
                }
            }
        }

        private void AvtoSave()
        {
            // Disables the main sign button and gives it a lighter blue, then writes the signed
            // document to the command-line path.
            if (_pathToAvtoSave != null)
            {
                Signature_button.IsEnabled = false;
                Signature_button.Background = new SolidColorBrush(
                                (Color)ColorConverter.ConvertFromString("#FF4090C9"));
                SaveFile(_pathToAvtoSave);
            }
        }
        #endregion
        /// <summary>
        /// Ассоциация
        /// </summary>
        private void Associate()
        {
            if (Settings.Default.isasociated)
            {
                // Only when the association option is on: if the program ID registered for ".xml"
                // differs from the stored one, the question dialog is shown.
                FileAssociationInfo fai = new FileAssociationInfo(".xml");
                if (fai.ProgId != Settings.Default.idprog)
                {
                    new question { Owner = this }.ShowDialog();
                }

            }
        }
        #region Дополнительная информация и изменения
        private void Viewconteiner() //отображения подписываемой части в СобытияXML
        {
            try
            {
                richTextBox.Document.Blocks.Clear();
                if (_thisXml != null)

                {
                    // Container is a file path. Its size decides whether to load the text without
                    // asking.
                    FileInfo fileInf = new FileInfo(_thisXml.Container);


                    // The limit is 4 × 1024 × 1024 = 4,194,304 bytes. A 5,000,000-byte container
                    // goes to the confirmation box.
                    if (fileInf.Length < 4 * 1024 * 1024)
                    {
                        richTextBox.Document.Blocks.Add(
                               new System.Windows.Documents.Paragraph(
                              new System.Windows.Documents.Run(System.IO.File.ReadAllText(_thisXml.Container))));
    
                    }
                    else
                    {
                        if (MessageBox.Show("Размер подписываемой части превышает 4 мегабайта.\nОтображение подписываемой части может сильно замедлить работу компьютера или привести к аварийному выключению программы\n\nОтобразить подписываемую часть?", "Размер подписываемой части слишком велик", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            richTextBox.Document.Blocks.Add(
                                 new System.Windows.Documents.Paragraph(
                                new System.Windows.Documents.Run(System.IO.File.ReadAllText(_thisXml.Container))));
                        }
                    }
                }
            }
            catch
            {
                MessageBox.Show("Не удалось отобразить подписываемую часть", "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Подгон размера окна в браузере
        /// </summary>
        private void AvtoResizeWeb()
        {
             try
             {
                //http://qaru.site/questions/23644/how-to-get-the-height-of-the-page
                int height =Convert.ToInt32( WebBrouser.ExecuteJavascriptWithResult("document.documentElement.scrollHeight").ToString());

                tabControl.Height = height + 120;
            }
            catch
            {
            }
           
           
               
        }

        /// <summary>
        /// Изменяет размер окна в браузере
        /// </summary>
        private void ResizeWeb()
        {
            // Acts as a toggle: above 400 it shrinks to 400 with the expand icon; otherwise it
            // grows to the page height with the collapse icon.
            if (tabControl.Height > 400)
            {
                tabControl.Height = 400;
                B_Res.Background = new ImageBrush(new BitmapImage(new Uri(BaseUriHelper.GetBaseUri(this), "Resources/expand.png")));
            }
            else
            {

                AvtoResizeWeb();
                
                B_Res.Background = new ImageBrush(new BitmapImage(new Uri(BaseUriHelper.GetBaseUri(this), "Resources/collapse.png")));
            }
        }
        private void AddError(MyCertificate info)
        {
            // Adds the error text as a plain row and turns the whole list dark red.
            listBoxSig.Items.Add(info.error);
            listBoxSig.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#772121"));
        }

        private Bitmap WebBr_to_Bitmap()
        {
            string outfile = System.IO.Path.GetTempFileName();
            Bitmap im;

            // An offscreen view 820 pixels wide and as tall as the live page's scroll height, so
            // the whole page fits on one surface.
            int height = Convert.ToInt32(WebBrouser.ExecuteJavascriptWithResult("document.documentElement.scrollHeight").ToString());
            using (var webView = WebCore.CreateWebView(820, height))
            {
                webView.Source = new Uri(@"file:///" + _thisXml.Modfile);
                // Pumps WebCore on the UI thread until the view reports it has finished loading;
                // the window does not respond meanwhile.
                while (webView.IsLoading)
                {
                    WebCore.Update();
                }
                webView.ExecuteJavascriptWithResult("document.documentElement.setAttribute('style', 'overflow-x:hidden');");
                // The do-while runs Update at least once after the style script, so the change is
                // rendered before the surface is saved.
                do
                {

                    WebCore.Update();
                }
                while (webView.IsLoading);
                ((BitmapSurface)webView.Surface).SaveToPNG(outfile);
            }

            //копия в памяти, чтобы файл снимка не оставался занятым
            using (Bitmap png = new Bitmap(outfile))
                im = new Bitmap(png);
            // The copy in memory no longer needs the PNG file.
            File.Delete(outfile);

            return im;
        }
        #endregion
        #region Связь с сайтом
        //поиск обновлений...
        public static string GET(string url)
        {
            try
            {
                // A synchronous request on the calling thread. Any failure returns the text "Error
                // zapros" instead of throwing.
                var request = WebRequest.Create(url);
                var resp = request.GetResponse();
                var stream = resp.GetResponseStream();
                var sr = new StreamReader(stream);
                string result = sr.ReadToEnd();
                sr.Close();
                return result;
            }
            catch
            {
                return "Error zapros";
            }

        }

        private void CheckUpdate(bool search)
        {
            try
            {
                string check = GET("http://updates.example/UpdateGarvoLin/criticalornot.txt");
                string lastVersion = GET("http://updates.example/UpdateGarvoLin/version.txt");
                // A failed request returns "Error zapros", which Version cannot parse. That throws
                // into the catch, which only speaks when search is true.
                Version currentVersion = new Version(lastVersion);
                Version now = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                if (currentVersion > now)
                {
                    // With search true, "false" shows the normal update window and "true" the
                    // critical one. With search false, or any other flag text, only the update
                    // icon changes.
                    if (check.Equals("false") & search) new NewVersionWindow(lastVersion, currentVersion.ToString()) { Owner = this }.ShowDialog();
                    else
                        if (check.Equals("true") & search) new CriticalVersionWindow(lastVersion, currentVersion.ToString()) { Owner = this }.ShowDialog();
                    else ChangeNewImage();

                }
                else
                {

                    // Only a user-started check reports that the version is current.
                    if (search) MessageBox.Show("Новая версия не найдена");
                }
            }
            catch {
                if (search) MessageBox.Show("Сервер обновлений временно недоступен");
            }
        }
        #endregion
        private void ChangeNewImage()
        {

            B_update.ToolTip = "Доступна новая версия программы!";
            ImageBrush imageBrush = new ImageBrush();
            // This image is read from a file beside the executable, not from the application
            // resources like the other icons.
            imageBrush.ImageSource = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "new_updates.png"));
            B_update.Background = imageBrush;
            version.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b30000"));
        }
        #endregion
        #region Для шифровальШифрования
        //берем для шифрования сертифкаты
        private void FillCertListForCrypt()
        {
            // Reads the current user's personal store, opens it read-only, and always closes it in
            // the finally block.
            X509Store store = new X509Store(StoreLocation.CurrentUser);
            try
            {              
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection certs = store.Certificates;
                foreach (X509Certificate2 cert in certs)
                {
                    X509Chain ch = new X509Chain();
                    ch.Build(cert);
                    // The last chain element is the topmost certificate the chain reached. Its
                    // thumbprint goes through the same root check as the signing list.
                    string RootThumbprint = ch.ChainElements[ch.ChainElements.Count - 1].Certificate.Thumbprint;
                    if (CommonFunctions.CheckRootCertificate(RootThumbprint))
                    {
                        MyCert item = new MyCert { CertForCrypt = cert };
                        CertificatesForCrypt.Add(item);
                    }
                }
              
            }
            finally
            {
                store.Close();
            }
            
        }
        #endregion
        #region Остальное
        //Масштабирование окна при изменении размера
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {


            // Below 1200 pixels wide the grid is left-aligned instead of stretched.
            if (this.Width < 1200)
            {
                BaseGrid.HorizontalAlignment = HorizontalAlignment.Left;
            }
            else
            {
                BaseGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            }


            // Below 1120 pixels the side buttons move about 15 pixels closer to the right edge.
            // Their top offsets stay the same.
            if (this.Width < 1120)
            {
                B_Up.Margin = new Thickness(0, 127, 5, 0);
                B_Res.Margin = new Thickness(0, 177, 5, 0);
                B_Down.Margin = new Thickness(0, 237, 5, 0);
                SignButton.Margin = new Thickness(0, 295, 1, 0);
                SignButton_Copy.Margin = new Thickness(0, 295, 1, 0);
                B_Copy.Margin = new Thickness(0, 355, 2, 0);
                PrinterButton.Margin = new Thickness(0, 425, 9, 0);
                SaveButton.Margin = new Thickness(0, 495, 9, 0);
                Encrypt.Margin = new Thickness(0, 565, 2, 0);
                AssociationButton.Margin = new Thickness(0, 635, 1, 0);
                B_Info.Margin = new Thickness(0, 705, 1, 0);
            }
            else
            {
                B_Up.Margin = new Thickness(0, 127, 20, 0);
                B_Res.Margin = new Thickness(0, 177, 20, 0);
                B_Down.Margin = new Thickness(0, 237, 20, 0);
                SignButton.Margin = new Thickness(0, 295, 16, 0);
                SignButton_Copy.Margin = new Thickness(0, 295, 16, 0);
                B_Copy.Margin = new Thickness(0, 355, 18, 0);
                PrinterButton.Margin = new Thickness(0, 425, 24, 0);
                SaveButton.Margin = new Thickness(0, 495, 24, 0);
                Encrypt.Margin = new Thickness(0, 565, 18, 0);
                AssociationButton.Margin = new Thickness(0, 635, 16, 0);
                B_Info.Margin = new Thickness(0, 705, 16, 0);
            }
        }
        
        //копирование текста
        private void B_Up_Copy_MouseDown(object sender, MouseButtonEventArgs e)
        {



            try
            {

                // getSelection() turned into a string gives the selected text of the page. Any
                // failure leaves the clipboard unchanged.
                string selectstr = WebBrouser.ExecuteJavascriptWithResult(@"getSelection()").ToString();
                Clipboard.SetText(selectstr);

            }
            catch
            {

            }
        }
        /// <summary>
        /// Ждет загрузку браузера
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public Task<EventArgs> WaitForLoadingComplete(CancellationToken token)
        {
            // Completes when the web view finishes loading. Cancellation through the token cancels
            // the task instead.
            var tcs = new TaskCompletionSource<EventArgs>();
            var handler = new FrameEventHandler(
                (sender, e) =>
                {
                    // LoadingFrameComplete fires once per frame, so the task completes only when
                    // the whole view no longer reports loading.
                    if (!WebBrouser.IsLoading)
                    {
                        tcs.TrySetResult(e);
                    }
                });
            var registration = token.Register(
                () =>
                {
                    tcs.TrySetCanceled();
                });
            WebBrouser.LoadingFrameComplete += handler;
            // Runs on completion or cancellation. It detaches the handler and disposes the token
            // registration; ExecuteSynchronously runs it on the completing thread.
            tcs.Task.ContinueWith(_ =>
                {
                    WebBrouser.LoadingFrameComplete -= handler;
                    registration.Dispose();
                }, TaskContinuationOptions.ExecuteSynchronously);
            return tcs.Task;
        }
        #endregion


    }
    #endregion
}

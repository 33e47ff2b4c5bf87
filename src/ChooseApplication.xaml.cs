/*
 * Prints an electronic document together with its signatures and the attachments the user checks.
 * The constructor flattens every signature into text lines (signer line, any error or warning, the
 * timestamp line, a separator) and lists each of the document's applications as a checkbox. Print
 * asks for a printer and runs a PrintDocument. Its PrintPage handler first cuts the page bitmap
 * into sheet-sized strips, then prints the signature lines; _top and _line carry progress between
 * sheets. Checked applications are then sent to the shell "printto" verb on the same printer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GarvoLin;

namespace BaseSources
{
    /// <summary>
    /// Логика взаимодействия для ChooseApplication.xaml: печать документа, его подписей и выбранных приложений
    /// </summary>
    public partial class ChooseApplication : Window
    {
        private readonly Edoc _doc;
        private readonly Bitmap _bitmap;
        private readonly int _height;
        private readonly List<string> _lines = new List<string>();
        private int _top;
        private int _line;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <param name="bitmap">Изображение страницы документа</param>
        /// <param name="height">Высота страницы документа в точках</param>
        /// <param name="signatures">Подписи документа</param>
        public ChooseApplication(Edoc doc, Bitmap bitmap, int height, List<MyCertificate> signatures)
        {
            InitializeComponent();
            _doc = doc;
            _bitmap = bitmap;
            // Clamping to the bitmap height keeps every source rectangle in PrintPage inside the
            // bitmap.
            _height = Math.Min(height, bitmap.Height);
            foreach (MyCertificate signature in signatures)
            {
                // Splitting on "\n" puts the error or warning that MyCertificate.ToString appends
                // on its own printed line.
                _lines.AddRange(signature.ToString().Split('\n'));
                if (signature.ShtamTime != null)
                    _lines.Add(signature.ShtamTime.ToString());
                _lines.Add("-----------------------------------");
            }
            foreach (Appl app in doc.Applications)
            {
                List_Applications.Items.Add(new CheckBox { Content = app.ToString(), Tag = app });
            }
        }

        /// <summary>
        /// Any key or mouse button on this border starts printing.
        /// </summary>
        private void Border_KeyDown(object sender, KeyEventArgs e)
        {
            Print();
        }

        private void Border_KeyDown(object sender, MouseButtonEventArgs e)
        {
            Print();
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

        /// <summary>
        /// Печатает страницу документа по листам, затем список подписей, затем отмеченные приложения
        /// </summary>
        private void Print()
        {
            PrintDialog dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
                return;
            // The printer chosen in the WPF dialog is reused for the System.Drawing print job and
            // for the shell "printto" calls.
            string printer = dialog.PrintQueue.FullName;
            try
            {
                PrintDocument document = new PrintDocument();
                document.PrinterSettings.PrinterName = printer;
                document.PrintPage += PrintPage;
                // Resetting both counters makes a repeated Print start again from the top of the
                // image and the first line.
                _top = 0;
                _line = 0;
                // Raises PrintPage once per sheet until a handler sets HasMorePages to false.
                document.Print();

                foreach (CheckBox item in List_Applications.Items)
                {
                    if (item.IsChecked == true)
                    {
                        // SaveApp's return value serves as the file to print; "printto" takes the
                        // printer name as a quoted argument.
                        Process.Start(new ProcessStartInfo(MainWindow.SaveApp((Appl)item.Tag))
                        {
                            Verb = "printto",
                            Arguments = "\"" + printer + "\"",
                            UseShellExecute = true
                        });
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Не удалось напечатать документ: " + e.Message);
            }
            // Reached after success and after a shown error, so the window always closes once a
            // printer was chosen.
            this.Close();
        }

        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            Rectangle bounds = e.MarginBounds;
            if (_top < _height)
            {
                //очередной лист изображения страницы во всю ширину листа
                float scale = (float)bounds.Width / _bitmap.Width;
                // Example: a margin 650 wide and 900 high with a bitmap 1300 wide gives scale 0.5,
                // so each sheet takes 1800 source rows, or fewer for the last strip.
                int part = Math.Min((int)(bounds.Height / scale), _height - _top);
                e.Graphics.DrawImage(_bitmap, new RectangleF(bounds.Left, bounds.Top, bounds.Width, part * scale),
                    new RectangleF(0, _top, _bitmap.Width, part), GraphicsUnit.Pixel);
                _top += part;
                // Signature lines start on a fresh sheet after the last image strip, and only if
                // there are any.
                e.HasMorePages = _top < _height || _lines.Count > 0;
                return;
            }
            using (Font font = new Font("Arial", 10))
            {
                float y = bounds.Top;
                float lineHeight = font.GetHeight(e.Graphics);
                // Lines that do not fit stay in _lines and continue on the next sheet from _line.
                while (_line < _lines.Count && y + lineHeight <= bounds.Bottom)
                {
                    e.Graphics.DrawString(_lines[_line], font, Brushes.Black, bounds.Left, y);
                    y += lineHeight;
                    _line++;
                }
            }
            e.HasMorePages = _line < _lines.Count;
        }
    }
}

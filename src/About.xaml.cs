/*
 * Shows the About window and closes it on any key press or mouse press on its border.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Input;

namespace GarvoLin {
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window {
        public About() {
            InitializeComponent();
        }

        /// <summary>
        /// The XAML wires MouseDown to this name, and the event args type picks this overload.
        /// </summary>
        private void Border_KeyDown(object sender, MouseButtonEventArgs e) {
            Close();
        }

        private void Border_KeyDown(object sender, KeyEventArgs e) {
            Close();
        }
    }
}

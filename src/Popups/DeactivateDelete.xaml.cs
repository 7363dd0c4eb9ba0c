/*
 * Modal dialog offering cancel, deactivate or delete. The static ShowDialog builds it centred with
 * the given message and title, blocks until it closes, and returns which button closed it.
 */
using System.Windows;

namespace SupervisorDashboards.Popups {
    /// <summary>
    /// Interaction logic for DeactivateDelete.xaml
    /// </summary>
    public partial class DeactivateDelete : Window {
        public DeactivateDeleteResult Result { get; set; }
        /// <summary>
        /// Reads and writes the text block directly, with no backing field.
        /// </summary>
        public string MessageText { get { return this.txt_message.Text; } set { this.txt_message.Text = value; } }

        public DeactivateDelete() {
            InitializeComponent();
        }

        private void OtkaziClick(object sender, RoutedEventArgs e) {
            this.Result = DeactivateDeleteResult.Cancel;
            this.Close();
        }

        private void DeaktivirajClick(object sender, RoutedEventArgs e) {
            this.Result = DeactivateDeleteResult.Deactivate;
            this.Close();
        }

        private void UkloniClick(object sender, RoutedEventArgs e) {
            this.Result = DeactivateDeleteResult.Delete;
            this.Close();
        }

        internal static DeactivateDeleteResult ShowDialog(string poruka, string naslov = null, bool showDeact = false) {
            // Without showDeact the deactivate button is Hidden rather than Collapsed, so it still
            // takes up its space in the layout.
            DeactivateDelete dialog = new DeactivateDelete() { btn_deact = { Visibility=showDeact?Visibility.Visible:Visibility.Hidden }, WindowStartupLocation = WindowStartupLocation.CenterScreen, MessageText = poruka, Title = naslov };
            dialog.ShowDialog();
            // Stays Undefined when the window is closed without any of the three buttons.
            return dialog.Result;
        }

        /// <summary>
        /// Values run from 0 to 3 in the order listed.
        /// </summary>
        public enum DeactivateDeleteResult { Undefined, Cancel, Deactivate, Delete }
    }
}

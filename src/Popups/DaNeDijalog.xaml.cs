/*
 * Modal yes/no dialog. The static ShowDialog builds it centred with the given message and title,
 * blocks until it closes, and returns the button chosen.
 */
using System.Windows;

namespace SupervisorDashboards.Popups {
    /// <summary>
    /// Interaction logic for DaNeDijalog.xaml
    /// </summary>
    public partial class DaNeDijalog : Window {
        public DaNeRezultat Result { get; set; }
        /// <summary>
        /// Reads and writes the text block directly, with no backing field.
        /// </summary>
        public string MessageText { get { return this.txt_message.Text; } set { this.txt_message.Text = value; } }

        public DaNeDijalog() {
            InitializeComponent();
        }

        private void NeClick(object sender, RoutedEventArgs e) {
            this.Result = DaNeRezultat.Ne;
            this.Close();
        }

        private void DaClick(object sender, RoutedEventArgs e) {
            this.Result = DaNeRezultat.Da;
            this.Close();
        }

        internal static DaNeRezultat ShowDialog(string poruka, string naslov=null) {
            DaNeDijalog dialog = new DaNeDijalog() { WindowStartupLocation = WindowStartupLocation.CenterScreen, MessageText=poruka, Title=naslov };
            dialog.ShowDialog();
            // Stays Undefined when the window is closed without either button.
            return dialog.Result;
        }

        /// <summary>
        /// Values are Undefined = 0, Da = 2 and Ne = 3.
        /// </summary>
        public enum DaNeRezultat { Undefined, Da = 2, Ne }
    }
}

/*
 * Wraps each screen opened from Prijem's events in a new owned, non-modal window, and OtvoriProzor
 * ties the content's close request and disposal to that window's lifetime. Pikeri_OnClick opens
 * its window the same way but without that wiring.
 */
using System;
using System.Windows;
using BasicUtils.Interfaces;
using SupervisorDashboards.Prijem;

namespace SupervisorDashboards
{
    /// <summary>
    /// Tabs with the screens; Prijem's events open the pallets and the direct assignment import
    /// of the chosen delivery in windows of their own.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            ctl_prijem.PokreniPalete += (s, priDobID) => OtvoriProzor("Palete", new Palete(priDobID));
            ctl_prijem.PokreniDirektnoOdvajanje += (s, priDobID) =>
                OtvoriProzor("Direktno odvajanje", new DirektnoOdvajanjeImport(priDobID));
        }

        private void OtvoriProzor(string naslov, FrameworkElement sadrzaj)
        {
            var prozor = new Window { Title = naslov, Content = sadrzaj, Owner = this, Width = 1000, Height = 700 };
            if (sadrzaj is ISignalClosing signal)
            {
                // A content that asks to close gets its whole host window closed.
                signal.ClosingSignal += (s, e) => prozor.Close();
            }
            if (sadrzaj is IDisposable disposable)
            {
                // Disposal waits for Closed, so the content is released only after its window is
                // gone, whether the user closed it or the content signalled.
                prozor.Closed += (s, e) => disposable.Dispose();
            }

            prozor.Show();
        }

        private void Pikeri_OnClick(object sender, RoutedEventArgs e)
        {
            new Pikeri.Pikeri { Owner = this }.Show();
        }
    }
}

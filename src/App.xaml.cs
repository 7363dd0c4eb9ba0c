/*
 * At startup, reads without tracking the user whose login the settings give, stores that user as
 * the session user, and only then opens the main window. A missing user or any database error
 * shows a message and ends the application with exit code 1. The return after Shutdown is needed
 * because Shutdown does not stop the handler.
 */
using System;
using System.Linq;
using System.Windows;
using BasicUtils;
using MSWData;
using MSWData.DataFactories;

namespace SupervisorDashboards
{
    /// <summary>
    /// Sets the session of the user App.config names, then opens the main window.
    /// </summary>
    public partial class App : Application
    {
        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            try
            {
                using (var ent = ModelFactory.getMSWModel())
                {
                    var korisnik = ent.Korisnici.AsNoTracking().FirstOrDefault(k => k.login == Preferences.login);
                    if (korisnik == null)
                    {
                        MessageBox.Show($"Korisnik \"{Preferences.login}\" iz podešavanja nije pronađen u bazi podataka.");
                        Shutdown(1);
                        return;
                    }

                    DataProvider.Session = new Session { User = korisnik };
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Nije moguće povezati se sa bazom podataka. " + ex.ExtractMessage());
                Shutdown(1);
                return;
            }

            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}

/*
 * Navigation window that hosts a PikerActivityPage for one user, covering the month up to the
 * current time.
 */
using System;
using System.Windows.Navigation;

namespace SupervisorDashboards.Pikeri.PrikaziPodataka
{
    /// <summary>
    /// Interaction logic for PrikazPodataka.xaml
    /// </summary>
    public partial class PrikazPodataka : NavigationWindow
    {
        public PrikazPodataka()
        {
            InitializeComponent();
        }

        public void LoadPikere(short uID)
        {
            // The range runs from the same moment one month back up to now, read on each call;
            // each call navigates to a new page.
            var pikStrana = new PikerActivityPage(uID,DateTime.Now.AddMonths(-1),DateTime.Now);

            this.Navigate(pikStrana);
        }

        private void registerPage()
        {            
            var sd = this.NavigationService.Content;
        }

        private void pikctl_loadUserDetail(object sender, SupervisorDashboards.EventHandlers.NavigationEventArgs e)
        {
            // Reading e.Id.Value throws InvalidOperationException when e.Id has no value.
            LoadPikere((short)e.Id.Value);
        }

        private void NavigationWindow_Navigated(object sender, NavigationEventArgs e)
        {
            registerPage();
        }
    }
}

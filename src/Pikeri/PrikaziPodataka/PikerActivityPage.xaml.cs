/*
 * Shows a PikerActivitySummary for one user and date range, and reloads it when the user changes
 * the module combo box or either date picker. The three-argument constructor stores the filters on
 * the summary. It also wires focus and mouse events that set dp_act or cb_act. The change handlers
 * reload only while the matching flag is true, so selection changes that arrive while the flag is
 * false are ignored. Page_Loaded performs the first load.
 */
using MSWData.LogStateReports;
using SupervisorDashboards.EventHandlers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SupervisorDashboards.Pikeri.PrikaziPodataka
{
    /// <summary>
    /// Interaction logic for PikerActivityPage.xaml
    /// </summary>
    public partial class PikerActivityPage : Page
    {
        /// <summary>
        /// One summary object is reused for every reload; its filter properties carry the UID and
        /// the date range.
        /// </summary>
        private PikerActivitySummary ps=new PikerActivitySummary();

        /// <summary>
        /// Wires no handlers and sets no filters, so later control changes on a page built this way
        /// never reload.
        /// </summary>
        public PikerActivityPage()
        {
            InitializeComponent();
        }

        public PikerActivityPage(short? uID, DateTime? startDate, DateTime? endDate)
        {
            InitializeComponent();

            ps.Filter_UID = uID;
            ps.Filter_StartDate = startDate;
            ps.Filter_EndDate = endDate;

            this.cb_vrstaModula.MouseEnter += cb_vrstaModula_MouseEnter;
            this.cb_vrstaModula.MouseLeave += cb_vrstaModula_MouseLeave;

            this.cb_vrstaModula.GotFocus += cb_vrstaModula_GotFocus;
            this.cb_vrstaModula.LostFocus += cb_vrstaModula_LostFocus;
            this.cb_vrstaModula.SelectionChanged += cb_vrstaModula_SelectionChanged;

            dp_startniDatum.MouseEnter += dp_xDatum_MouseEnter;
            dp_startniDatum.MouseLeave += dp_xDatum_MouseLeave;
            dp_startniDatum.GotFocus += dp_xDatum_GotFocus;
            dp_startniDatum.LostFocus += dp_xDatum_LostFocus;
            dp_startniDatum.SelectedDateChanged += dp_xDatum_SelectedDateChanged;

            dp_zavrsniDatum.MouseEnter += dp_xDatum_MouseEnter;
            dp_zavrsniDatum.MouseLeave += dp_xDatum_MouseLeave;
            dp_zavrsniDatum.GotFocus += dp_xDatum_GotFocus;
            dp_zavrsniDatum.LostFocus += dp_xDatum_LostFocus;
            dp_zavrsniDatum.SelectedDateChanged += dp_xDatum_SelectedDateChanged;
        }

        /// <summary>
        /// Shared by both date pickers. It holds the result of the last of the four events, so the
        /// mouse leaving clears it even while the picker keeps focus.
        /// </summary>
        private bool dp_act = false;
        private void dp_xDatum_LostFocus(object sender, RoutedEventArgs e)
        {
            dp_act = false;
        }

        private void dp_xDatum_GotFocus(object sender, RoutedEventArgs e)
        {
            dp_act = true;
        }

        private void dp_xDatum_MouseLeave(object sender, MouseEventArgs e)
        {
            dp_act = false;
        }

        private void dp_xDatum_MouseEnter(object sender, MouseEventArgs e)
        {
            dp_act = true;
        }        

        private void dp_xDatum_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dp_act)
                delayedRefresh();
        }

        /// <summary>
        /// Same rule as dp_act, applied to the module combo box.
        /// </summary>
        private bool cb_act = false;
        private void cb_vrstaModula_MouseEnter(object sender, MouseEventArgs e)
        {
            cb_act = true;
        }

        private void cb_vrstaModula_MouseLeave(object sender, MouseEventArgs e)
        {
            cb_act = false;
        }

        private void cb_vrstaModula_LostFocus(object sender, RoutedEventArgs e)
        {
            cb_act = false;
        }

        private void cb_vrstaModula_GotFocus(object sender, RoutedEventArgs e)
        {
            cb_act = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            loadData();
        }

        private void cb_vrstaModula_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cb_act)
                delayedRefresh();
        }

        private void loadData()
        {
            ps.LoadData();
            DataContext = ps;
            // The user column shows only with two or more users. With null, zero or one user it
            // collapses; for example, a single-user summary hides it.
            col_korisnik.Visibility = ps.Korisnici != null && ps.Korisnici.Length > 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void delayedRefresh()
        {
            // Reloads at once and synchronously; nothing here defers the call.
            loadData();
        }
    }
}

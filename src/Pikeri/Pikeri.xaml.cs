/*
 * Shows a live list of workers from a PikerStanjeManager and opens a detail window for a chosen
 * worker. On load, the manager loads its data and ListaRadnika becomes the DataContext. The window
 * keeps the default collection view over that list, sets summing to include workers, and starts
 * periodic refresh. Each noviPodaci event then refreshes that view on the UI thread. Clicking a
 * worker's label or detail button opens a PrikazPodataka window for the row's UID. Every such
 * window is kept in _prozori, so closing this window stops the manager and closes them too.
 */
using MSWData.LogStateReports;
using SupervisorDashboards.Pikeri.PrikaziPodataka;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SupervisorDashboards.Pikeri
{
    /// <summary>
    /// Interaction logic for Pikeri.xaml
    /// </summary>
    public partial class Pikeri : Window
    {
        /// <summary>
        /// Null until Window_Loaded runs and again after Window_Closed; the null check in
        /// Window_Closed depends on this.
        /// </summary>
        private PikerStanjeManager _pikerState = null;
        /// <summary>
        /// Default view over ListaRadnika, kept so new data is shown by refreshing the view instead
        /// of rebinding the list.
        /// </summary>
        private ListCollectionView _view;
        /// <summary>
        /// Detail windows opened from this window, closed together in Window_Closed.
        /// </summary>
        private List<Window> _prozori;

        public Pikeri()
        {            
            InitializeComponent();
            _prozori = new List<Window>();
        }

        private delegate void refreshViewDelg();

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _pikerState = new PikerStanjeManager();
            _pikerState.LoadData();
            this.DataContext = _pikerState.ListaRadnika;

            try
            {
                // The cast throws InvalidCastException if the default view of ListaRadnika is not
                // a ListCollectionView.
                _view = (ListCollectionView)CollectionViewSource.GetDefaultView(_pikerState.ListaRadnika);

                _pikerState.MetodSumiranja = PikerStanjeManager.MODUS_SUMIRANJA.DA_SUMIRA_I_RADNIKE;
                _pikerState.startRefresh();
                _pikerState.noviPodaci += _pikerState_noviPodaci;
            }
            catch (Exception x)
            {
                throw x;
            }
        }

        private void _pikerState_noviPodaci(object sender, EventArgs e)
        {
            try
            {
                // noviPodaci may be raised off the UI thread; Invoke runs refreshView on this
                // window's dispatcher and blocks the caller until it finishes.
                Dispatcher.Invoke(new refreshViewDelg(refreshView));
            }
            catch (Exception x)
            {

                MessageBox.Show(x.Message);
            }
            
        }

        private void refreshView()
        {
            // Refresh rebuilds the view from the current list contents, so items changed in place
            // appear in the display.
            _view.Refresh();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Guards against the window closing before Window_Loaded created the manager.
            if (_pikerState != null)
            {
                // Unsubscribing before stopping the refresh means no further view refresh is sent
                // to a window that is closing.
                _pikerState.noviPodaci -= _pikerState_noviPodaci;
                _pikerState.stopRefresh();
                _pikerState.Dispose();
                _pikerState = null;
            }

            foreach (var item in _prozori)
                item.Close();

            _prozori.Clear();
            _prozori = null;
        }

        /// <summary>
        /// Rows with no UID open nothing, and a failure in this handler is shown in a message box.
        /// </summary>
        private void ctl_korisnik_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try            
            {
                Label sndr = ((Label)sender);
                if (sndr.DataContext != null)
                {
                    RadnikData dataContext = (RadnikData)sndr.DataContext;
                    if (dataContext.UID != null)
                    {
                        ShowUserDetail(dataContext.UID.Value);
                    }
                }

            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }

        /// <summary>
        /// Each call opens a new window, even for a UID that is already shown; the list lets
        /// Window_Closed close them all.
        /// </summary>
        private void ShowUserDetail(short uID)
        {
            PrikazPodataka prozor = new PrikazPodataka();
            _prozori.Add(prozor);
            // The window is shown first, then LoadPikere navigates it to the activity page for the
            // UID.
            prozor.Show();
            prozor.LoadPikere(uID);
        }

        private void btn_detalji_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same path as the label handler, taken from the detail button in a row.
                Button sndr = ((Button)sender);
                if (sndr.DataContext != null)
                {
                    RadnikData dataContext = (RadnikData)sndr.DataContext;
                    if (dataContext.UID != null)
                    {
                        ShowUserDetail(dataContext.UID.Value);
                    }
                }

            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }
    }
}

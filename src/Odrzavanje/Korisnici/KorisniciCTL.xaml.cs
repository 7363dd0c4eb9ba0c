/*
 * Hosts a DataGrid of Korisnici records held in a KorisniciData instance, and routes button clicks
 * and MenuCommand parameters to add, edit, delete, barcode and copy actions. The add, edit and
 * barcode views open one at a time inside the pop_ctl popup. Each of them must implement
 * ISignalClosing. Its ClosingSignal closes the popup and detaches and disposes the view, and the
 * popup's Closed handler then reloads the list. Selection changes recompute MultiCommandAllowed
 * and SingleCommandAllowed. Errors from data calls are shown in StatusMessage instead of being
 * thrown; CopyTable is the exception and still rethrows clipboard errors it does not suppress.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Net.Mime;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using BasicUtils.Interfaces;
using MSWBasicUtils;
using MSWData;
using MSWReports.Prijem;
using ZXing;
using ZXing.QrCode;
using ZXing.QrCode.Internal;
using ZXing.Rendering;

namespace SupervisorDashboards.Odrzavanje.Korisnici
{
    /// <summary>
    /// Interaction logic for KorisniciCTL.xaml
    /// </summary>
    public partial class KorisniciCTL : UserControl
    {

        #region Properties 

        /// <summary>
        /// Captured once in the constructor from KData.Lista, so later loads show up here only as
        /// changes to that same collection instance.
        /// </summary>
        public ObservableCollection<MSWData.Korisnici> ListaKorisnika { get; }

        public bool MultiCommandAllowed
        {
            get => (bool)this.GetValue(MultiCommandAllowedProperty);
            private set => this.SetValue(MultiCommandAllowedProperty, value);
        }

        public bool SingleCommandAllowed
        {
            get => (bool)this.GetValue(SingleCommandAllowedProperty);
            private set => this.SetValue(SingleCommandAllowedProperty, value);
        }

        public string StatusMessage
        {
            get => (string)this.GetValue(StatusMessageProperty);
            set => this.SetValue(StatusMessageProperty, value);
        }



        #endregion Properties

        public static readonly DependencyProperty MultiCommandAllowedProperty =
            DependencyProperty.Register("MultiCommandAllowed", typeof(bool), typeof(KorisniciCTL));

        public static readonly DependencyProperty SingleCommandAllowedProperty =
            DependencyProperty.Register("SingleCommandAllowed", typeof(bool), typeof(KorisniciCTL));

        public static readonly DependencyProperty StatusMessageProperty = 
           DependencyProperty.Register("StatusMessage", typeof(string), typeof(KorisniciCTL));

        public static RoutedCommand CopyCommand = new RoutedCommand();
        public static RoutedCommand CopyWhCommand = new RoutedCommand();
        public static RoutedCommand CopyCellCommand = new RoutedCommand();
        public static RoutedCommand CopyRowWhCommand = new RoutedCommand();
        public static RoutedCommand MenuCommand = new RoutedCommand();

        /// <summary>
        /// The popup editors create their own KorisniciData, so records they save reach this grid
        /// only through the reload that runs after the popup closes.
        /// </summary>
        private KorisniciData KData;

        public KorisniciCTL()
        {
            // KData must exist before ListaKorisnika is read from it, and both are set before
            // InitializeComponent so XAML bindings find a non-null list.
            KData = new KorisniciData();
            this.ListaKorisnika = KData.Lista;
            InitializeComponent();
        }

        /// <summary>
        /// Data is read when the control loads rather than in the constructor, so creating the
        /// control does no data access.
        /// </summary>
        private void KorisniciCTL_OnLoaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        /// <summary>
        /// Used both for the first load and for the reload after a popup closes; failures are
        /// reported in StatusMessage instead of propagating.
        /// </summary>
        private void LoadData()
        {
            try
            {
                KData.LoadKorisnici();
            }
            catch (Exception exc)
            {
                StatusMessage = $"Došlo je do problema prilikom učitavanja liste korisnika. \n\r{exc.Message}";
            }
        }


        /// <summary>
        /// Example: selecting 3 rows gives cnt 3, so MultiCommandAllowed is true and
        /// SingleCommandAllowed is false; 1 row sets both true; no rows clears both.
        /// </summary>
        private void ProcessSelectionChange(DataGrid sender)
        {
            int cnt = sender.SelectedItems.Count;
            MultiCommandAllowed = cnt > 0;
            SingleCommandAllowed = cnt == 1;
        }

        /// <summary>
        /// Acts on SelectedItem alone even when several rows are selected, and deletes nothing
        /// unless the user answers Yes.
        /// </summary>
        private void UkloniKorisnika()
        {
            if (dg_korisnici.SelectedItem != null)
            {
                MSWData.Korisnici k = (MSWData.Korisnici)dg_korisnici.SelectedItem;

                if (MessageBox.Show($"Da li zaista želite da obrišete korisnika {k.ime} ?", "Brisanje korisnika.",
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // The reload is inside the same try, so a failed delete skips the reload
                        // and only reports the error.
                        KData.ObrisiKorisnika(k);
                        KData.LoadKorisnici();
                    }
                    catch (Exception exc)
                    {
                        StatusMessage = $"Došlo je do problema prilikom brisanja korisnika. \n\r{exc.Message}";
                    }
                }
            }
        }


        /// <summary>
        /// The cast throws for a control that does not implement ISignalClosing; every caller
        /// catches that into StatusMessage. The handler is attached before the popup opens, so the
        /// control can ask to close at any time.
        /// </summary>
        private void OpenPopup(UIElement control)
        {
            ((ISignalClosing)control).ClosingSignal += OnClosingSignal;
            pop_ctl.Child = control;
            pop_ctl.IsOpen = true;

        }

        /// <summary>
        /// Fires however the popup closes, including when OnClosingSignal sets IsOpen to false, so
        /// every editor session ends with a reload.
        /// </summary>
        private void Pop_ctl_OnClosed(object sender, EventArgs e)
        {
            LoadData();
        }

        /// <summary>
        /// The popup is closed before the child is detached and disposed, so a disposed control is
        /// never on screen.
        /// </summary>
        private void OnClosingSignal(object sender, EventArgs e)
        {
            pop_ctl.IsOpen = false;
            UIElement el = pop_ctl.Child;
            pop_ctl.Child = null;
             if (el is IDisposable)
                ((IDisposable)el).Dispose();
        }

        /// <summary>
        /// Only the uID is passed; KorisniciDetail loads its own copy of the record, so its edits
        /// do not touch rows in this grid until the reload.
        /// </summary>
        private void IzmeniKorisnika()
        {
            try
            {
                if (dg_korisnici.SelectedItem != null)
                {
                    KorisniciDetail kd = new KorisniciDetail(((MSWData.Korisnici)dg_korisnici.SelectedItem).uID);
                    OpenPopup(kd);
                }
            }
            catch (Exception exc)
            {
                StatusMessage = $"Došlo je do problema prilikom učitavanja korisnika. \n\r{exc.Message}";
            }
        }

        /// <summary>
        /// The parameterless KorisniciDetail starts a new record with password entry already
        /// active.
        /// </summary>
        private void DodajKorisnika()
        {
            try
            {
                KorisniciDetail kDetail = new KorisniciDetail();
                OpenPopup(kDetail);
            }
            catch (Exception exc)
            {
                StatusMessage = $"Došlo je do problema prilikom učitavanja korisnika. \n\r{exc.Message}";
            }
        }


        /// <summary>
        /// KorisnikBarkod gets only the uID and renders the code itself when it loads; closing it
        /// still triggers the usual reload.
        /// </summary>
        private void GenerisiBarkod()
        {
            try { 

            if (dg_korisnici.SelectedItem != null)
            {
                KorisnikBarkod kb = new KorisnikBarkod(((MSWData.Korisnici)dg_korisnici.SelectedItem).uID);
                OpenPopup(kb);
            }
            }
            catch (Exception exc)
            {
                StatusMessage = "Nije uspelo generisanje barkoda. \n\r " + exc.Message;
            }
        }

        /// <summary>
        /// Copying goes through the grid's own Copy command, so the ClipboardCopyMode set here
        /// decides whether header text comes first; the mode stays set after the call.
        /// </summary>
        private void CopyTable(bool copyHeader)
        {
            if (copyHeader)
                dg_korisnici.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            else
                dg_korisnici.ClipboardCopyMode = DataGridClipboardCopyMode.ExcludeHeader;

            try
            {
                // This will copy all cells
                Clipboard.Clear();
                ApplicationCommands.Copy.Execute(null, dg_korisnici);
                // Flush keeps the copied data on the clipboard even after this application exits.
                Clipboard.Flush();
            }
            catch (COMException comex)
            {
                // Suppress the CLIPBRD_E_CANT_OPEN (0x800401D0) exception raised when the clipboard cannot be opened.
                // This code does not suppress other types of COMException.
                if (comex.ErrorCode != -2147221040)
                    throw comex;
            }
            catch (Exception ex)
            {
                // Re-throw other exceptions
                throw ex;
            }
        }

        /// <summary>
        /// CopyCommand copies without column headers, and CopyWhCommand copies with them.
        /// </summary>
        private void CopyCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            CopyTable(false);
        }

        private void CopyWHCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            CopyTable(true);
        }

        private void Dg_korisnici_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProcessSelectionChange((DataGrid) sender);
        }

        private void dodaj_OnClick(object sender, RoutedEventArgs e)
        {
            DodajKorisnika();
        }

        private void izmeni_OnClick(object sender, RoutedEventArgs e)
        {
            IzmeniKorisnika();
        }

        /// <summary>
        /// e.Parameter as string gives null for a non-string parameter, which matches no case and
        /// falls to default, where only a trace warning is written.
        /// </summary>
        private void MenuCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string param = e.Parameter as string;

            switch (param)
            {
                case "Izadji":

                    break;
                case "Dodaj":
                    DodajKorisnika();
                    break;
                case "Izmeni":
                    IzmeniKorisnika();
                    break;
                case "Ukloni":
                    UkloniKorisnika();
                    break;
                case "Generisi":
                    GenerisiBarkod();
                    break;
                default:
                    Trace.TraceWarning("U formularu za pregled korisnika ");
                    break;
            }
        }
    }
}

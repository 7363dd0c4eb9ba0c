/*
 * Maintains stations through a StaniceData object whose list the grid shows as SpStanica. Every
 * selection change recomputes which actions are enabled. Removal needs exactly one selected row,
 * and so does activation, which is also limited to an inactive station; merging needs exactly two
 * rows of the same type. Merging, removal, activation and in-grid renaming each ask for
 * confirmation, call the matching StaniceData method and then reload the stations. Errors appear
 * in message boxes and are not rethrown, and two copy commands put the grid on the clipboard with
 * or without a header row.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;

using MSWData.StaniceData;
using SupervisorDashboards.Popups;


namespace SupervisorDashboards.Odrzavanje.Stanice
{
    /// <summary>
    /// Interaction logic for StaniceCTL.xaml
    /// </summary>
    public partial class StaniceCTL : UserControl
    {
        /// <summary>
        /// These three properties have private setters and only ProcessSelectionChange changes
        /// them, so the XAML can bind button states to them.
        /// </summary>
        public static readonly DependencyProperty RemovalAllowedProperty =
            DependencyProperty.Register("RemovalAllowed", typeof(Boolean), typeof(StaniceCTL));

        public static readonly DependencyProperty MergingAllowedProperty =
            DependencyProperty.Register("MergingAllowed", typeof(Boolean), typeof(StaniceCTL));

        public static readonly DependencyProperty ActivationVisibilityProperty =
            DependencyProperty.Register("ActivationVisibility", typeof(Visibility), typeof(StaniceCTL));

        private Boolean _removalAllowed;
        private Boolean _mergingAllowed;

        /// <summary>
        /// Assigned once in the constructor from STData.lista and never reassigned, so the grid
        /// stays bound to that list instance across reloads.
        /// </summary>
        public ObservableCollection<StanicaModel> SpStanica { get; }

        public Boolean RemovalAllowed
        {
            get { return (Boolean)GetValue(RemovalAllowedProperty); }
            private set { SetValue(RemovalAllowedProperty, value); }
        }

        public Boolean MergingAllowed
        {
            get { return (Boolean)GetValue(MergingAllowedProperty); }
            private set { SetValue(MergingAllowedProperty, value); }
        }

        public Visibility ActivationVisibility
        {
            get { return (Visibility)GetValue(ActivationVisibilityProperty); }
            private set { SetValue(ActivationVisibilityProperty, value); }
        }

        /// <summary>
        /// Performs the database work. Every action that changes stations, renaming included,
        /// finishes by calling LoadStanice on it.
        /// </summary>
        private StaniceData STData;

        public StaniceCTL()
        {
            STData = new StaniceData();
            SpStanica = STData.lista;
            InitializeComponent();
        }

        private void StaniceCTL_OnLoaded(Object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        /// <summary>
        /// A load failure is shown to the user and goes no further.
        /// </summary>
        private void LoadData()
        {
            try
            {
                STData.LoadStanice();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Došlo je do problema prilikom učitavanja stanica. " + ex.Message,
                    "Problem prilikom učitavanja.");
                return;
            }
        }

        /// <summary>
        /// Worked cases: one active station selected hides activation and allows removal, and one
        /// inactive station shows activation and allows removal. With zero rows or several rows
        /// selected, activation is hidden and removal is blocked.
        /// </summary>
        private void ProcessSelectionChange(DataGrid sender)
        {
            var coll = sender.SelectedItems;
            if (coll.Count == 1)
            {
                var item = coll.Cast<StanicaModel>().First();
                if (item.aktivna)
                {
                    ActivationVisibility = Visibility.Collapsed;
                }
                else
                {
                    ActivationVisibility = Visibility.Visible;
                }

                RemovalAllowed = true;
            }
            else
            {
                ActivationVisibility = Visibility.Collapsed;
                RemovalAllowed = false;
            }

            if (coll.Count == 2)
            {
                var list = coll.Cast<StanicaModel>();
                // Two stations of the same TipStanice give one distinct value, so merging is
                // allowed; two different types give two distinct values and block it.
                MergingAllowed = list.Select(i => i.TipStanice).Distinct().Count() == 1;
            }
            else
            {
                MergingAllowed = false;
            }
        }

        private void MergeStations()
        {
            try
            {
                // The count is checked again against the live selection, but the same-type rule
                // from ProcessSelectionChange is not checked here.
                var coll = dg_registrations.SelectedItems.Cast<StanicaModel>();
                if (coll != null && coll.Count() == 2)
                {
                    // The first selected station is merged into the second. The prompt names the
                    // first as the one that will disappear, and STData.MergeStations receives the
                    // two in that order.
                    if (DaNeDijalog.ShowDialog("Da li ste sigurni da želite da pripojite stanicu \""
                        + coll.First().nazivStanice + "(nestaće)\" stanici \""
                        + coll.Skip(1).FirstOrDefault()?.nazivStanice + "\"?",
                        "Objedinjenje stanice.") == DaNeDijalog.DaNeRezultat.Da)
                    {
                        // The wait cursor is set only after confirmation. The finally block
                        // restores the arrow on every path, a refusal included.
                        Cursor = Cursors.Wait;
                        STData.MergeStations(coll.First(), coll.Skip(1).First());
                        STData.LoadStanice();
                    }
                }

            }
            catch (Exception ex)
            {
                Cursor = Cursors.Arrow;
                MessageBox.Show("Došlo je od problema prilikom objedinjavanja stanica. " + ex.Message,
                    "Problem prilikom objedinjavanja stanica.");
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        private void RemoveStation()
        {
            try
            {
                var coll = dg_registrations.SelectedItems.Cast<StanicaModel>();
                if (coll != null && coll.Count() == 1)
                {
                    // Whether the station has records decides the prompt: the deactivation wording
                    // is added only when it does, and the same flag is passed to the dialog.
                    Boolean hasRecords = STData.CheckStationHasRecords(coll.First());
                    var rez = DeactivateDelete.ShowDialog("Da li da obrišem " + (hasRecords ? "ili deaktiviram " : "")
                        + "stanicu " + coll.First().nazivStanice + "?",
                        "Uklanjanje stanice.", hasRecords);
                    // Any result other than Deactivate or Delete, such as closing the dialog,
                    // leaves the station untouched.
                    if (rez == DeactivateDelete.DeactivateDeleteResult.Deactivate)
                    {
                        STData.DeactivateStation(coll.First());
                        STData.LoadStanice();
                    }
                    else if (rez == DeactivateDelete.DeactivateDeleteResult.Delete)
                    {
                        STData.RemoveStation(coll.First());
                        STData.LoadStanice();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Došlo je do problema prilikom uklanjanja stanice. "
                    + ex.Message, "Problem prilikom uklanjanja.");
            }
        }

        private void ActivateStation()
        {
            try
            {
                var coll = dg_registrations.SelectedItems.Cast<StanicaModel>();
                if (coll != null && coll.Count() == 1)
                {
                    if (DaNeDijalog.ShowDialog("Da li ste sigurni da želite da aktivirate stanicu \""
                        + coll.First().nazivStanice + "\"?",
                        "Aktivacija stanice.") == DaNeDijalog.DaNeRezultat.Da)
                    {
                        Cursor = Cursors.Wait;
                        STData.ActivateStation(coll.First());
                        STData.LoadStanice();
                    }
                }

            }
            catch (Exception ex)
            {
                Cursor = Cursors.Arrow;
                MessageBox.Show("Došlo je od problema prilikom objedinjavanja stanica. " + ex.Message,
                    "Problem prilikom objedinjavanja stanica.");
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Returns true only when the user confirmed and both the rename and the reload completed.
        /// A refusal, or an exception after its message box, returns false, and the cell-edit
        /// handler uses that result to decide whether to restore the old text.
        /// </summary>
        private Boolean ChangeStationsName(StanicaModel stanica, String stariNaziv, String noviNaziv)
        {
            Boolean rt = false;
            try
            {
                if (DaNeDijalog.ShowDialog("Da li ste sigurni da želite da izmenite naziv stanice \""
                    + stariNaziv + "\" u \"" + noviNaziv + "\"?",
                    "Izmena naziva stanice.") == DaNeDijalog.DaNeRezultat.Da)
                {
                    Cursor = Cursors.Wait;
                    STData.ChangeStationsName(stanica.stnID, stariNaziv, noviNaziv);
                    STData.LoadStanice();
                    rt = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Došlo je do problema prilikom izmene naziva stanice. " + ex.Message,
                    "Problem prilikom izmene.");
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }

            return rt;
        }

        /// <summary>
        /// Chooses whether the header row is included, then runs the grid's own Copy command on its
        /// current selection.
        /// </summary>
        private void CopyTable(Boolean copyHeader)
        {
            if (copyHeader)
            {
                dg_registrations.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            }
            else
            {
                dg_registrations.ClipboardCopyMode = DataGridClipboardCopyMode.ExcludeHeader;
            }

            try
            {
                // The clipboard is cleared first and flushed afterwards, so the copied data stays
                // available after this application exits.
                Clipboard.Clear();
                ApplicationCommands.Copy.Execute(null, dg_registrations);
                Clipboard.Flush();
            }
            catch (System.Runtime.InteropServices.COMException clipboardException)
            {
                // A COM exception with this one error code is swallowed, which leaves the copy
                // undone without any message. Any other COM error is rethrown to the caller.
                if (clipboardException.ErrorCode != unchecked((int)0x800401D0))
                    throw;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region Static routed commands 

        /// <summary>
        /// Command objects the XAML can bind. Of the handlers below, the plain copy leaves out the
        /// header and the Wh variant includes it.
        /// </summary>
        public static RoutedCommand CopyCommand = new RoutedCommand();
        public static RoutedCommand CopyWhCommand = new RoutedCommand();
        public static RoutedCommand CopyCellCommand = new RoutedCommand();
        public static RoutedCommand CopyRowWhCommand = new RoutedCommand();

        #endregion Static routed commands

        #region Event Handlers

        private void Selector_OnSelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            ProcessSelectionChange((DataGrid)sender);
        }

        private void MergeButtonClick(Object sender, RoutedEventArgs e)
        {
            MergeStations();
        }

        private void DeleteButtonClick(Object sender, RoutedEventArgs e)
        {
            RemoveStation();
        }

        private void ActivateButtonClick(Object sender, RoutedEventArgs e)
        {
            ActivateStation();
        }

        private void dg_registrations_CellEditEnding(Object sender, DataGridCellEditEndingEventArgs e)
        {
            // A cancelled edit (Escape) renames nothing.
            if (e.Column == col_nazivStanice && e.EditAction == DataGridEditAction.Commit)
            {

                // isChanged stays false when the user declines or the rename fails. The finally
                // block then writes the old name back into the editor, so the committed cell keeps
                // it.
                Boolean isChanged = false;
                String nazivStaniceOld = null;
                try
                {
                    // The row's DataContext is its StanicaModel, and the editing element is taken
                    // to be a TextBox holding the new text. nazivStanice still holds the old name
                    // here, because CellEditEnding runs before the edit is committed.
                    StanicaModel curStanica = (StanicaModel)e.Row.DataContext;
                    nazivStaniceOld = curStanica.nazivStanice;
                    String nazivStaniceNew = ((TextBox)e.EditingElement).Text;
                    isChanged = ChangeStationsName(curStanica, nazivStaniceOld, nazivStaniceNew);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Došlo je do problema prilikom izmene naziva stanice. " + ex.Message);
                }
                finally
                {
                    //vracanje starog naziva stanice u text komandu
                    if (!isChanged && nazivStaniceOld != null)
                    {
                        ((TextBox)e.EditingElement).Text = nazivStaniceOld;
                    }
                }
            }
        }

        private void CopyCommand_OnExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            CopyTable(false);
        }

        private void CopyWHCommand_OnExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            CopyTable(true);
        }
        #endregion Event Handlers
    }
}

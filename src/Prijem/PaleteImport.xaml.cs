/*
 * Imports the pallets of one delivery (the priDobID given to the constructor) from a single-sheet
 * .xlsx file into the database, with progress shown on this WPF control. SelectFile sets
 * ImportFilePath. Dalje runs RunUcitavanje on a worker task, which fills the redovi field, checks
 * the articles against Artikli and leaves CanConfirm true only when all are known. Potvrdi then
 * runs SacuvajUBazu on another task, which replaces the delivery's stored pallets inside one
 * transaction. The loadTask field is shared by both tasks and blocks a second start while one
 * runs; every UI update from the workers goes through Dispatcher.Invoke.
 */
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BasicUtils;
using BasicUtils.Interfaces;
using MSWData;
using MSWData.DataFactories;

namespace SupervisorDashboards.Prijem
{
    /// <summary>
    /// Interaction logic for PaleteImport.xaml
    /// </summary>
    public partial class PaleteImport : UserControl, ISignalClosing
    {
        #region Dependency Properties

        /// <summary>
        /// Copied into every row of redovi as brojIsporukeDob; it is read once when a load starts,
        /// so editing it during a load has no effect on that load.
        /// </summary>
        public static readonly DependencyProperty BrojIsporukeDobProperty =
            DependencyProperty.Register(
                "BrojIsporukeDob", typeof(string), typeof(PaleteImport));

        public static readonly DependencyProperty VremeProperty =
            DependencyProperty.Register(
                "Vreme", typeof(DateTime?), typeof(PaleteImport));

        /// <summary>
        /// Set to 0 by the constructor and to 1 by RunUcitavanje once the file has passed the null
        /// and existence checks.
        /// </summary>
        public static readonly DependencyProperty SelectedTabIndexProperty =
            DependencyProperty.Register(
                "SelectedTabIndex", typeof(int), typeof(PaleteImport));

        /// <summary>
        /// Set only by SelectFile when the dialog returns OK, and read once in StartujUcitavanje.
        /// </summary>
        public static readonly DependencyProperty ImportFilePathProperty =
            DependencyProperty.Register(
                "ImportFilePath", typeof(string), typeof(PaleteImport));

        /// <summary>
        /// False at construction and at the start of every load, and set true only when a load ends
        /// with no unknown articles. Failed or cancelled loads leave it false, so Potvrdi will not
        /// save a partial redovi.
        /// </summary>
        public static readonly DependencyProperty CanConfirmProperty =
            DependencyProperty.Register(
                "CanConfirm", typeof(bool), typeof(PaleteImport));

        /// <summary>
        /// The Progress* properties are written from the worker tasks only inside
        /// Dispatcher.Invoke, because dependency properties can be set only on the thread that owns
        /// the control.
        /// </summary>
        public static readonly DependencyProperty ProgressIsIndeterminateProperty =
            DependencyProperty.Register(
                "ProgressIsIndeterminate", typeof(bool), typeof(PaleteImport));

        public static readonly DependencyProperty ProgressPercentProperty =
            DependencyProperty.Register(
                "ProgressPercent", typeof(int), typeof(PaleteImport));

        public static readonly DependencyProperty ProgressMessageProperty =
            DependencyProperty.Register(
                "ProgressMessage", typeof(string), typeof(PaleteImport));        

        /// <summary>
        /// Replaced with a new list at the start and end of each load rather than changed in place;
        /// it is never set to null.
        /// </summary>
        public static readonly DependencyProperty SporniArtikliProperty =
            DependencyProperty.Register(
                "SporniArtikli", typeof(List<string>), typeof(PaleteImport));

        #endregion Dependency Properties

        #region Event
        /// <summary>
        /// Raised through OnClosingSignal by Otkazi1, by CancelOcitavanje and after a successful
        /// save, each time on the UI thread.
        /// </summary>
        public event EventHandler ClosingSignal;

        #endregion Event

        #region Properties

        /// <summary>
        /// Nullable, but the constructor always sets it, which StartujUcitavanje relies on when it
        /// reads .Value.
        /// </summary>
        public int? PriDobID
        {
            get;
            set;
        }


        public string BrojIsporukeDob
        {
            get { return (string) GetValue(BrojIsporukeDobProperty); }
            set { SetValue(BrojIsporukeDobProperty, value); }
        }

        public DateTime? Vreme
        {
            get { return (DateTime?) GetValue(VremeProperty); }
            set { SetValue(VremeProperty, value); }
        }

        public int SelectedTabIndex
        {
            get { return (int) GetValue(SelectedTabIndexProperty); }
            set { SetValue(SelectedTabIndexProperty, value); }
        }

        public string ImportFilePath
        {
            get { return (string) GetValue(ImportFilePathProperty); }
            set { SetValue(ImportFilePathProperty, value); }
        }

        public bool CanConfirm
        {
            get { return (bool) GetValue(CanConfirmProperty); }
            set { SetValue(CanConfirmProperty, value); }
        }

        public bool ProgressIsIndeterminate
        {
            get { return (bool) GetValue(ProgressIsIndeterminateProperty); }
            set { SetValue(ProgressIsIndeterminateProperty, value); }
        }

        public int ProgressPercent
        {
            get { return (int) GetValue(ProgressPercentProperty); }
            set { SetValue(ProgressPercentProperty, value); }
        }

        public string ProgressMessage
        {
            get { return (string) GetValue(ProgressMessageProperty); }
            set { SetValue(ProgressMessageProperty, value); }
        }        

        public List<string> SporniArtikli
        {
            get { return (List<string>) GetValue(SporniArtikliProperty); }
            set { SetValue(SporniArtikliProperty, value); }
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Holds the running load or save, or null when idle; StartujUcitavanje and Potvrdi each
        /// start work only while it is null, so a load and a save never overlap.
        /// </summary>
        private Task loadTask;
        /// <summary>
        /// Created once for the control and never replaced; only RunUcitavanje receives its token.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Cleared and filled by RunUcitavanje on the worker thread, then handed to SacuvajUBazu by
        /// Potvrdi.
        /// </summary>
        private List<PaleteRedModel> redovi = new List<PaleteRedModel>();

        #endregion Fields

        #region Constructor
        /// <summary>
        /// SporniArtikli gets an empty list before InitializeComponent, so Potvrdi and
        /// KopirajSporneArtikle can call Any() on it before any load has run.
        /// </summary>
        public PaleteImport( int priDobID )
        {
            this.PriDobID = priDobID;

            SelectedTabIndex = 0;
            SporniArtikli = new List<string>();
            
            InitializeComponent();

            ProgressMessage = null;
            ProgressPercent = 0;
            CanConfirm = false;
        }
        
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Uses the WinForms OpenFileDialog limited to one existing .xlsx file. Cancelling the
        /// dialog keeps the previous ImportFilePath, and any exception is shown in a message box.
        /// </summary>
        private void SelectFile()
        {
            try
            {
                var ofd = new System.Windows.Forms.OpenFileDialog();
                ofd.Multiselect = false;
                ofd.ShowReadOnly = false;
                ofd.CheckFileExists = true;
                ofd.Filter = "Excel fajl sa paletama|*.xlsx";
                ofd.InitialDirectory = Preferences.dataPath;

                if ( ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK )
                {
                    this.ImportFilePath = ofd.FileName;
                }
            }
            catch ( Exception ex )
            {
                MessageBox.Show( ex.Message );
            }
        }

        /// <summary>
        /// The dependency properties are copied into locals on the UI thread, because RunUcitavanje
        /// runs on the thread pool and cannot read them there. A null ImportFilePath is not
        /// rejected here but by RunUcitavanje.
        /// </summary>
        private void StartujUcitavanje()
        {
            if ( loadTask == null )
            {
                this.CanConfirm = false;

                var fpath = this.ImportFilePath;
                var bispdob = this.BrojIsporukeDob;
                var pridobid = this.PriDobID.Value;

                // Clearing loadTask in the continuation lets Dalje start a new load. A click while
                // a load is running is ignored. The continuation runs on the UI thread, so it
                // clears loadTask only after this assignment, even when the load ends at once.
                loadTask = Task.Run( () => RunUcitavanje( fpath, pridobid, bispdob, cts.Token ) )
                               .ContinueWith( state => loadTask = null, TaskScheduler.FromCurrentSynchronizationContext() );

            }                       
        }

        /// <summary>
        /// Cancellation is requested only while a task runs, and the closing signal is raised in
        /// every case. SacuvajUBazu takes no token, so a running save is not stopped by it.
        /// </summary>
        private void CancelOcitavanje()
        {
            if ( loadTask != null )
                cts.Cancel();

            OnClosingSignal();
        }

        /// <summary>
        /// Reads the pallets from the only sheet of the file: a header in row 1, then one row per
        /// pallet article with load number (A), pallet reference (B), article (C) and needed
        /// quantity (D), up to the first row without an article. Articles the database does not
        /// know go to SporniArtikli, and Potvrdi is enabled only when there are none.
        /// </summary>
        private void RunUcitavanje( string filePath, int priDobID, string brojIsporukeDob, CancellationToken ct )
        {
            // Declared outside the try so the error message can name the row being read; it stays
            // 0 when the failure comes before the row loop, such as a missing file.
            var rowPos = 0;

            try
            {
                this.redovi.Clear();
                // A null path means no file was chosen; the general catch shows the message with
                // row 0.
                if ( filePath == null )
                {
                    throw new Exception( "Potrebno je da odaberete fajl." );
                }

                var excelFileInfo = new FileInfo( filePath );
                if ( !excelFileInfo.Exists )
                {
                    throw new Exception( "Odabrani fajl ne postoji, ili mu nemate pristup." );
                }

                // Dispatcher.Invoke waits for the UI thread, so these values are set before
                // reading goes on.
                Dispatcher.Invoke( () =>
                                   {
                                       ProgressIsIndeterminate = true;
                                       ProgressPercent = 0;
                                       ProgressMessage = $"Učitava se dokument {filePath}";
                                       SporniArtikli = new List<string>();
                                       SelectedTabIndex = 1;
                                   } );

                // Cancellation is checked before the file is opened, before each row and before
                // the database query; a cancel after that last check no longer stops the load.
                ct.ThrowIfCancellationRequested();
                // The stream is closed right after Load, and the cells are then read from the
                // loaded package.
                using ( var excelPackage = new ExcelPackage() )
                {
                    using ( var stream = excelFileInfo.OpenRead() )
                    {
                        excelPackage.Load( stream );
                    }

                    // A workbook with no sheets fails this check too, with the same message.
                    if ( excelPackage.Workbook.Worksheets.Count != 1 )
                    {
                        throw new Exception( "Dokument nije ispravan - sadrži više od jednog radnog lista" );
                    }

                    // The index follows the package's IsWorksheets1Based setting, so either way
                    // this is the first and only sheet.
                    var sheet = excelPackage.Workbook.Worksheets[excelPackage.Compatibility.IsWorksheets1Based ? 1 : 0];
                    // An empty sheet has no Dimension, which gives rowCnt 0: the loop is skipped
                    // and the empty-list exception follows.
                    var rowCnt = sheet.Dimension?.Rows ?? 0;

                    Dispatcher.Invoke( () =>
                                       {
                                           ProgressIsIndeterminate = false;
                                           ProgressMessage = $"Učitavaju se redovi";
                                       } );

                    // Row 1 is the header. Reading stops at the last used row or at the first row
                    // whose column C text is empty, so rows below a blank article are ignored.
                    for ( rowPos = 2; rowPos <= rowCnt && !string.IsNullOrEmpty( sheet.Cells[rowPos, 3].Text ); rowPos++ )
                    {
                        ct.ThrowIfCancellationRequested();
                        // Example: with rowCnt 50, row 25 gives 50 percent and row 50 gives 100;
                        // since the loop starts at row 2, the first value is 4 percent.
                        var procenat = (int) Math.Round( (double) rowPos / rowCnt * 100 );
                        Dispatcher.Invoke( () => ProgressPercent = procenat );

                        // Text columns take the cell's displayed text, while the quantity in
                        // column D is read as a decimal value.
                        this.redovi.Add( new PaleteRedModel
                                         {
                                             priDobID = priDobID,
                                             brojIsporukeDob = brojIsporukeDob,
                                             LoadNumber = sheet.Cells[rowPos, 1].Text,
                                             PalletReference = sheet.Cells[rowPos, 2].Text,
                                             Artikal = sheet.Cells[rowPos, 3].Text,
                                             Potrebno = sheet.Cells[rowPos, 4].GetValue<decimal>(),
                                             Vreme = DateTime.Now
                                         } );
                    }
                }

                // Also reached when row 2 already has an empty article.
                if ( !this.redovi.Any() )
                {
                    throw new Exception( "Lista paleta je prazna." );
                }

                ct.ThrowIfCancellationRequested();
                Dispatcher.Invoke( () =>
                                   {
                                       ProgressIsIndeterminate = true;
                                       ProgressMessage = "Pribavljaju se podaci iz baze podataka...";
                                   } );

                // Each article is looked up once; Contains on the list becomes an IN condition in
                // the Entity Framework query.
                var artikli = this.redovi.Select( i => i.Artikal ).Distinct().ToList();
                List<string> poznati;
                using ( var mdl = ModelFactory.getMSWModel() )
                {
                    poznati = mdl.Artikli.Where( art => artikli.Contains( art.artikal ) ).Select( art => art.artikal ).ToList();
                }

                // Example: file articles {A, B, C} and known {A, C} give sporni {B}, so the
                // message reports 1 article and CanConfirm stays false.
                var sporni = artikli.Except( poznati ).ToList();

                Dispatcher.Invoke( () =>
                                   {
                                       ProgressIsIndeterminate = false;
                                       ProgressPercent = 100;
                                       // A new list, so the bound ListBox shows it.
                                       SporniArtikli = sporni;
                                       ProgressMessage = sporni.Any()
                                           ? $"{sporni.Count} artikal(a) nije pronađeno u bazi podataka."
                                           : $"{this.redovi.Count} red(ova) je spremno za predaju u bazu podataka.";
                                       CanConfirm = !sporni.Any();
                                   } );
            }
            catch ( OperationCanceledException )
            {
                // ThrowIfCancellationRequested lands here before the general catch; no message box
                // is shown, and CanConfirm remains false from the start of the load.
                Dispatcher.Invoke( () =>
                                   {
                                       ProgressIsIndeterminate = false;
                                       ProgressMessage = "Uvoz je otkazan.";
                                   } );
            }
            catch ( Exception ex )
            {
                // The message shows the row being read when the failure happened, and the message
                // box is opened on the UI thread.
                Dispatcher.Invoke( () =>
                                   {
                                       ProgressIsIndeterminate = false;
                                       ProgressMessage = $"Greška prilikom uvoza podataka u redu:{rowPos} \n\r{ex.Message}";
                                       MessageBox.Show( ex.Message );
                                   } );
            }
        }

        /// <summary>
        /// CanConfirm and SporniArtikli are checked again here. While loadTask is not null, the
        /// click is ignored without notice.
        /// </summary>
        private void Potvrdi()
        {
            try
            {
                if ( !this.CanConfirm )
                    return;

                if ( this.SporniArtikli.Any() )
                {
                    return;
                }

                // The continuation has no scheduler argument, so it runs on a pool thread, which
                // is why its UI work goes through Dispatcher.Invoke.
                if ( loadTask == null )
                    loadTask = Task.Run( () => SacuvajUBazu( redovi ) )
                                   .ContinueWith( state =>
                                                  {
                                                      // A save that throws makes the task faulted; its
                                                      // AggregateException carries the thrown exception as
                                                      // InnerException, which supplies the text shown
                                                      // below.
                                                      if ( !state.IsFaulted )
                                                      {
                                                          this.Dispatcher.Invoke( () =>
                                                                                  {
                                                                                      this.OnClosingSignal();
                                                                                  } );

                                                      }
                                                      else
                                                      {
                                                          Dispatcher.Invoke( () =>
                                                                             {
                                                                                 try
                                                                                 {
                                                                                     var msg =
                                                                                         "Podaci nisu sačuvani u bazu podataka. \n\r" +
                                                                                         ExceptionProcessing.ExtractMessage( state?.Exception?.InnerException );

                                                                                     MessageBox.Show( msg );
                                                                                     ProgressMessage = msg;
                                                                                 }
                                                                                 catch ( Exception exInner )
                                                                                 {
                                                                                     MessageBox.Show( exInner.Message );
                                                                                 }
                                                                             } );
                                                          
                                                      }                                                      
                        
                                                      // Cleared after both success and failure, so after a
                                                      // failed save Potvrdi can be pressed again with the
                                                      // same rows.
                                                      loadTask = null;

                        
                                                  } );
                
            }
            catch ( Exception ex )
            {
                // Only a failure while starting the task lands here; save errors reach the user
                // through the continuation above.
                MessageBox.Show( "Došlo je do problema prilikom snimanja u bazu podataka. \n\r " + ex.Message );
            }
        }

        /// <summary>
        /// Runs on a worker thread and does nothing for an empty list. It deletes the stored
        /// pallets of every priDobID in the rows, then inserts one Palete per (priDobID,
        /// LoadNumber, PalletReference) with its summed articles, all inside one transaction.
        /// </summary>
        private void SacuvajUBazu( List<PaleteRedModel> paleteRedModels )
        {
            
            try
            {
                var rowCnt = 0;
                var rowNum = 0;

                if ( paleteRedModels.Any() )
                {
                    using ( var mdl = ModelFactory.getMSWModel() )
                    {
                        Dispatcher.Invoke( () =>
                                           {
                                               ProgressIsIndeterminate = true;
                                               ProgressMessage = $"Pribavljam podatke o artiklima...";

                                           } );

                        // A deferred LINQ-to-Objects join between the in-memory rows and the
                        // artID/artikal pairs from Artikli; it runs only at ToList below, after
                        // the deletion. Rows whose article is not in Artikli drop out of the inner
                        // join.
                        var res =
                            from rd in paleteRedModels
                            join
                                art in
                                mdl.Artikli.Select( art => new {art.artID, art.artikal} )
                                on rd.Artikal equals art.artikal
                            group new {rd, art.artID} by new {rd.priDobID, rd.LoadNumber, rd.PalletReference}
                            into grp
                            select grp;


                        using ( var tran = mdl.Database.BeginTransaction() )
                        {
                            Dispatcher.Invoke( () =>
                                               {
                                                   ProgressIsIndeterminate = true;
                                                   ProgressMessage = $"Uklanjaju se stari podaci o paletama...";
                                               } );

                            // Rows from this control all carry the constructor's priDobID, so this
                            // list normally has one value.
                            var pdlist = paleteRedModels.Select( i => i.priDobID ).Distinct().ToList();

                            // The removal is saved inside the same transaction as the new pallets,
                            // so a failed save keeps the old ones.
                            foreach ( var pl in mdl.Palete.Where( pl => pdlist.Contains( pl.priDobID ) ) )
                            {
                                mdl.Palete.Remove( pl );
                            }

                            // This first save sends the deletions, which the transaction keeps
                            // uncommitted until Commit.
                            mdl.SaveChanges();

                            // The Artikli query and the join run here, inside the transaction.
                            var rezlst = res.ToList();

                            rowCnt = rezlst.Count;

                            Dispatcher.Invoke( () =>
                                               {
                                                   ProgressIsIndeterminate = false;
                                                   ProgressMessage = $"Ubacuju se redovi...";
                                               } );


                            foreach ( var grp in rezlst )
                            {

                                // Each group becomes one pallet stamped with the current time.
                                var palet = new MSWData.Palete
                                {
                                    priDobID = grp.Key.priDobID
                                    ,
                                    loadNumber = grp.Key.LoadNumber
                                    ,
                                    palletReference = grp.Key.PalletReference
                                    ,
                                    vreme = DateTime.Now
                                };

                                // Rows of one pallet with the same artID are merged: article X
                                // with 5 and 3 becomes one PaleteArtikli with potrebno 8.
                                foreach ( var subgrp in grp.GroupBy( sub => sub.artID )
                                                           .Select( artGrp => new
                                                                           {
                                                                               Key = artGrp.Key
                                                                               ,
                                                                               Potrebno = artGrp.Sum( i => i.rd.Potrebno )
                                                                           } ) )
                                {
                                    palet.PaleteArtikli.Add(
                                        new PaleteArtikli
                                        {
                                            artID = subgrp.Key
                                            ,
                                            potrebno = subgrp.Potrebno
                                            ,
                                            vreme = DateTime.Now
                                        } );
                                }

                                mdl.Palete.Add( palet );

                                // rowNum is incremented after the division, so with 4 pallets the
                                // values are 0, 25, 50 and 75; the synchronous Invoke keeps the
                                // increments in order.
                                Dispatcher.Invoke( () => ProgressPercent = (int) Math.Round( (double) (rowNum++) / rowCnt * 100 ) );
                            }


                            Dispatcher.Invoke( () =>
                                               {
                                                   ProgressIsIndeterminate = true;
                                                   ProgressMessage = $"Palete se čuvaju u bazu podataka...";
                                               } );

                            mdl.SaveChanges();
                            // Commit is reached only when both saves succeed; an exception before
                            // it leaves the transaction uncommitted when the using block disposes
                            // it.
                            tran.Commit();


                            Dispatcher.Invoke( () =>
                                               {
                                                   ProgressIsIndeterminate = true;
                                                   ProgressMessage = $"Palete sačuvane.";
                                               } );
                        }

                    }
                }
            }
            catch ( Exception )
            {
                // The rethrow keeps the original stack and makes the Task.Run in Potvrdi fault,
                // which its continuation reports.
                throw;
            }

        }        

        /// <summary>
        /// Puts the unknown articles on the clipboard, one per line, after clearing it; with none,
        /// the clipboard is only cleared. Flush keeps the text available after the application
        /// closes.
        /// </summary>
        private void KopirajSporneArtikle()
        {
            try
            {
                try
                {
                    Clipboard.Clear();

                    if ( SporniArtikli.Any() )
                        Clipboard.SetText( string.Join( "\n", SporniArtikli.ToArray() ) );

                    Clipboard.Flush();
                }
                catch ( COMException com )
                {
                    // One COM error code is ignored; other errors go to the outer catch, which
                    // only writes them to Trace, so the user sees no message.
                    if ( com.ErrorCode != -2147221040 )
                        throw;
                }
                catch ( Exception )
                {
                    throw;
                }
            }
            catch ( Exception e )
            {
                Trace.TraceError( "Problem prilikom kopiranja spornih artikala u clipboard. " + e.Message );
            }
        }
        #region System Methods

        /// <summary>
        /// The null-conditional call lets the signal be raised with no subscriber.
        /// </summary>
        protected void OnClosingSignal()
        {
            ClosingSignal?.Invoke( this, new EventArgs() );
        }

        #endregion System Methods

        #region Event Handlers

        private void OdaberiFajl_OnClick( object sender, RoutedEventArgs e )
        {
            SelectFile();
        }

        private void Dalje1_OnClick( object sender, RoutedEventArgs e )
        {
            StartujUcitavanje();
        }

        /// <summary>
        /// Closes without touching loadTask or cts; Otkazi2 also cancels a running load.
        /// </summary>
        private void Otkazi1_OnClick( object sender, RoutedEventArgs e )
        {
            OnClosingSignal();
        }

        private void Otkazi2_OnClick( object sender, RoutedEventArgs e )
        {
            CancelOcitavanje();
        }

        private void Potvrdi_OnClick( object sender, RoutedEventArgs e )
        {
            Potvrdi();
        }

        private void Kopiraj_OnClick( object sender, RoutedEventArgs e )
        {
            KopirajSporneArtikle();
        }

        #endregion Event Handlers

        #endregion Methods

    }

    /// <summary>
    /// An observable collection of PaleteRedModel rows that also carries a PaleteRedoviVersion
    /// value.
    /// </summary>
    public class PaleteRedList : System.Collections.ObjectModel.ObservableCollection<PaleteRedModel>
    {
        public PaleteRedoviVersion PaleteRedoviVersion { get; set; }
    }
}

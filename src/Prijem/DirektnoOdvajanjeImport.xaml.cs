/*
 * A WPF control that imports direct allocations from a one-sheet .xlsx file, matches them to
 * database records and saves them. The user picks a file, and the Dalje button runs RunUcitavanje
 * on a thread-pool task. That method fills `redovi`, looks up the customer and the articles, and
 * finally enables CanConfirm. Potvrdi then runs SacuvajUBazu on a second task and raises
 * ClosingSignal once the save has not faulted. `loadTask` keeps a load and a save from running at
 * the same time. Because the background work cannot touch dependency properties, every progress
 * update goes through Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using OfficeOpenXml;
using BasicUtils;
using System.IO;
using MSWData;
using MSWData.DataFactories;
using BasicUtils.Interfaces;
using System.Runtime.CompilerServices;

namespace SupervisorDashboards.Prijem
{
    /// <summary>
    /// Interaction logic for DirektnoOdvajanjeImport.xaml
    /// </summary>
    public partial class DirektnoOdvajanjeImport : UserControl, ISignalClosing
    {
        /// <summary>
        /// Nullable, but the constructor always sets it; StartujUcitavanje reads `.Value`, so a
        /// null here would throw before the load task starts.
        /// </summary>
        public int? PriDobID { get; set; }
        
        /// <summary>
        /// Read on the UI thread just before loading starts and copied into every imported row.
        /// </summary>
        public string BrojIsporukeDob
        {
            get => (string)GetValue(BrojIsporukeDobProperty);
            set => SetValue(BrojIsporukeDobProperty, value);
        }

        public static readonly DependencyProperty BrojIsporukeDobProperty =
            DependencyProperty.Register("BrojIsporukeDob", typeof(string), typeof(DirektnoOdvajanjeImport));
        
        public DateTime? Vreme
        {
            get => (DateTime?)GetValue(VremeProperty);
            set => SetValue(VremeProperty, value);
        }

        public static readonly DependencyProperty VremeProperty =
            DependencyProperty.Register("Vreme", typeof(DateTime?), typeof(DirektnoOdvajanjeImport));
        
        
        /// <summary>
        /// Drives the wizard tabs: 0 for file choice, 1 once loading starts, and one step further
        /// after rows are resolved successfully.
        /// </summary>
        public int SelectedTabIndex
        {
            get => (int)GetValue(SelectedTabIndexProperty);
            set => SetValue(SelectedTabIndexProperty, value);
        }
        public static readonly DependencyProperty SelectedTabIndexProperty =
            DependencyProperty.Register("SelectedTabIndex", typeof(int), typeof(DirektnoOdvajanjeImport));

        public string ImportFilePath
        {
            get => (string)GetValue(ImportFilePathProperty);
            set => SetValue(ImportFilePathProperty, value);
        }
        public static readonly DependencyProperty ImportFilePathProperty =
            DependencyProperty.Register("ImportFilePath", typeof(string), typeof(DirektnoOdvajanjeImport));


        /// <summary>
        /// Gate for Potvrdi: cleared when a load starts, and set to true only after every row has
        /// been matched to its customer and article.
        /// </summary>
        public bool CanConfirm
        {
            get => (bool)GetValue(CanConfirmProperty);
            set => SetValue(CanConfirmProperty, value);
        }

        public static readonly DependencyProperty CanConfirmProperty =
            DependencyProperty.Register("CanConfirm", typeof(bool), typeof(DirektnoOdvajanjeImport));

        public bool ProgressIsIndeterminate
        {
            get => (bool)GetValue(ProgressIsIndeterminateProperty);
            set => SetValue(ProgressIsIndeterminateProperty, value);
        }

        public static readonly DependencyProperty ProgressIsIndeterminateProperty =
            DependencyProperty.Register("ProgressIsIndeterminate", typeof(bool), typeof(DirektnoOdvajanjeImport));


        public int ProgressPercent
        {
            get => (int)GetValue(ProgressPercentProperty);
            set => SetValue(ProgressPercentProperty, value);
        }

        public static readonly DependencyProperty ProgressPercentProperty =
            DependencyProperty.Register("ProgressPercent", typeof(int), typeof(DirektnoOdvajanjeImport));

        public string ProgressMessage
        {
            get => (string)GetValue(ProgressMessageProperty);
            set => SetValue(ProgressMessageProperty, value);
        }
        public static readonly DependencyProperty ProgressMessageProperty =
            DependencyProperty.Register("ProgressMessage", typeof(string), typeof(DirektnoOdvajanjeImport));

        
        
        /// <summary>
        /// Raised through OnClosingSignal by both cancel buttons and after a save that did not
        /// fault.
        /// </summary>
        public event EventHandler ClosingSignal;
        
        /// <summary>
        /// Non-null while a load or a save task is running. Each task's continuation resets it to
        /// null, which lets the next action start.
        /// </summary>
        private Task loadTask;

        private CancellationTokenSource cts = new CancellationTokenSource();

        
        /// <summary>
        /// Cleared and refilled on the background thread by RunUcitavanje, then read by
        /// SacuvajUBazu when the user confirms.
        /// </summary>
        private List<DirektnoOdvajanjeModel> redovi = new List<DirektnoOdvajanjeModel>();

        /// <summary>
        /// PriDobID is assigned before InitializeComponent, so bindings created from XAML see it
        /// from the start.
        /// </summary>
        public DirektnoOdvajanjeImport(int priDobID)
        {
            PriDobID = priDobID;
            SelectedTabIndex = 0;
            InitializeComponent();
            ProgressMessage = null;
            ProgressPercent = 0;
            CanConfirm = false;
            Vreme = DateTime.Now;
        }


        /// <summary>
        /// The WinForms dialog accepts a single existing .xlsx file and opens in
        /// Preferences.dataPath. If the user cancels, ImportFilePath keeps its old value; any
        /// exception is shown in a message box.
        /// </summary>
        private void SelectFile()
        {
            
            try
            {
                System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
                fileDialog.Multiselect = false;
                fileDialog.ShowReadOnly = false;
                fileDialog.CheckFileExists = true;
                fileDialog.Filter = "Excel fajl sa odvajanjima|*.xlsx";
                fileDialog.InitialDirectory = Preferences.dataPath;
                
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ImportFilePath = fileDialog.FileName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Dependency properties can only be read on their owner thread, so the path, delivery
        /// number and ID are copied here before Task.Run. The continuation runs on the UI
        /// synchronization context and clears loadTask. RunUcitavanje catches its own exceptions,
        /// so the task itself normally completes without faulting.
        /// </summary>
        private void StartujUcitavanje()
        {
            if (loadTask == null)
            {
                CanConfirm = false;
                var fpath = ImportFilePath;
                var bispdob = BrojIsporukeDob;
                var pridobid = PriDobID.Value;
                loadTask = Task.Run(
                    () => { RunUcitavanje(fpath, pridobid, bispdob, cts.Token); }).ContinueWith(state => { loadTask = null; },
                    TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Requests cancellation only when a load is running, then closes at once without waiting
        /// for the background task to notice the token.
        /// </summary>
        private void CancelOcitavanje()
        {
            if (loadTask != null)
            {
                cts.Cancel();
            }
            OnClosingSignal();
        }
        /// <summary>
        /// Expected sheet layout: row 1 holds the customer number in column 2 and a name in column
        /// 3. Data starts at row 3, with the article in column 1, the date in column 2 and the
        /// quantity in column 3. Rows are read up to the first empty article cell. The locals are
        /// declared outside the try so the error message can report the row position that was
        /// reached.
        /// </summary>
        private void RunUcitavanje(string FilePath, int pdid, string brojIsporukeDob, CancellationToken ct)
        {
            var rowPos = 0;
            var rowCnt = 0;
            string brojKupca = null;
            string artikalNaziv = null;
            DateTime? datum = DateTime.Now;
            decimal zaOdvajanje = 0 ;

            try
            {
                this.redovi.Clear();
                if(FilePath == null)
                {
                    throw new Exception("Potrebno je da odaberete fajl.");
                }
                var excelFileInfo = new FileInfo(FilePath);
                if (!excelFileInfo.Exists)
                {
                    throw new Exception("Odabrani fajl ne postoji, ili mu nemate pristup.");
                }
                
                // Invoke is synchronous, so the UI already shows the new state before parsing
                // continues on this thread.
                this.Dispatcher.Invoke(
                    () =>
                    {
                        ProgressIsIndeterminate = true;
                        ProgressPercent = 0;
                        ProgressMessage = $"Učitava se dokument {FilePath}";
                        SelectedTabIndex = 1;
                    }
                );

                ct.ThrowIfCancellationRequested();
                using (ExcelPackage excelPackage = new ExcelPackage())
                {
                    using (var stream = excelFileInfo.OpenRead())
                    {
                        excelPackage.Load(stream);
                    }

                    ct.ThrowIfCancellationRequested();
                    this.Dispatcher.Invoke(
                        () =>
                        {
                            ProgressIsIndeterminate = true;
                            ProgressMessage = $"Proverava se dokument.";
                        }
                    );
                    // The workbook must contain exactly one worksheet; otherwise the import stops.
                    if (excelPackage.Workbook.Worksheets.Count != 1)
                    {
                        throw new Exception("Dokument nije ispravan - sadrži više od jednog radnog lista");
                    }
                    // EPPlus may index worksheets from 1 or from 0 depending on its compatibility
                    // setting, so the index follows that flag.
                    var excelWorkSheet = excelPackage.Workbook.Worksheets[excelPackage.Compatibility.IsWorksheets1Based ? 1 : 0];
                    var dim = excelWorkSheet.Dimension;
                    // Dimension is the used range of the sheet, so any cell used beyond column 3
                    // also rejects the file.
                    if ( dim.Columns != 3)
                    {
                        throw new Exception("Dokument nije ispravan - sadrži više ili manje od 3 kolone.");
                    }
                    rowCnt = dim.Rows;
                    rowPos = 3;

                    if (rowCnt <= 1)
                    {
                        throw new Exception("Dokument nije ispravan - ne sadrži ni jedan red.");
                    }

                    // The `as string` cast gives null when the cell holds something other than
                    // text, such as a number. That null would then be used as the customer number
                    // in the lookup below.
                    brojKupca = (excelWorkSheet.Cells[1, 2]).Value as string;
                    var kupacNaziv = (excelWorkSheet.Cells[1, 3]).Value as string;
                    

                    this.Dispatcher.Invoke(
                        () =>
                        {
                            ProgressIsIndeterminate = false;
                            ProgressMessage = $"Učitavaju se redovi";
                            ProgressPercent = 0;
                        }
                    );

                    ct.ThrowIfCancellationRequested();
                    rowPos = 3;
                    // This first pass only finds where the data ends. For example, if rows 3–7
                    // have articles and row 8 is empty, the loop breaks at 8 and rowCnt becomes 7.
                    // If no empty cell is found, rowPos ends at rowCnt+1 and rowCnt stays the
                    // same.
                    while (rowPos <= rowCnt)
                    {
                        if (string.IsNullOrEmpty((excelWorkSheet.Cells[rowPos, 1]).Text))
                        {
                            break;
                        }

                        rowPos++;
                    }

                    rowCnt = rowPos-1;

                    rowPos = 3;    //posle učitavanja imena kupca kolona, učitavanje redova počinje od trećeg reda
                    while (rowPos <= rowCnt)
                    {
                        ct.ThrowIfCancellationRequested();
                        this.Dispatcher.Invoke(
                            () =>
                            {
                                // The lambda captures rowPos, but Invoke blocks until it has run,
                                // so it reads the current value. For example, row 5 of 10 gives
                                // 50.
                                ProgressPercent = (int)Math.Round(((double)rowPos) / rowCnt * 100);
                            }
                        );
                        artikalNaziv = (excelWorkSheet.Cells[rowPos, 1]).Value as string; // nazivArtikla

                        // An empty date cell yields null, and `datum.Value` below then throws. The
                        // general catch reports that error together with the current row.
                        datum = (excelWorkSheet.Cells[rowPos, 2]).GetValue<DateTime?>(); // datum odvajanja
                        // Converts the cell to decimal through EPPlus's conversion.
                        zaOdvajanje = (excelWorkSheet.Cells[rowPos, 3]).GetValue<decimal>();

                        this.redovi.Add(new DirektnoOdvajanjeModel
                        {
                            priDobID = pdid,
                            brojIsporukeDob = brojIsporukeDob,
                            artikal = artikalNaziv,
                            brojKupca = brojKupca,
                            zaOdvajanje = zaOdvajanje,
                            zaOdvVreme = datum.Value
                        });


                        rowPos++;
                        
                    }

                    ct.ThrowIfCancellationRequested();
                    // Rejects a file whose first data row is already empty.
                    if (!this.redovi.Any())
                    {
                        throw new Exception("Lista direktnih odvajanja je prazna.");
                    }

                    // One context serves the customer and article lookups and is disposed when
                    // resolution ends.
                    using (MSWEntities container = ModelFactory.getMSWModel())
                    {

                        this.Dispatcher.Invoke(
                            () =>
                            {
                                ProgressPercent = 0;
                                ProgressMessage = "Pribavljaju se podaci iz baze podataka...";
                            }
                        );

                        // N is the number of distinct article names, K the batch size, and i the
                        // offset of the next batch.
                        var N = 0;
                        var K = 50;
                        var i = 0;

                        var artikliDictKljuc = new Dictionary<string, Artikli>(); //po šifri artikla
                        var artikliUDokumentu =
                            this.redovi.Select(red => red.artikal)
                                .Distinct()
                                .ToList();

                        // Looks up the customer by the number read from row 1.
                        Kupci kupac = container.Kupci.FirstOrDefault(k => k.brojKupca == brojKupca);

                        if (kupac == null)
                        {
                            throw new Exception($"Kupac sa brojem {brojKupca}, nije pronađen u bazi podataka.");
                        }

                        

                        if (artikliUDokumentu == null || !artikliUDokumentu.Any())
                        {
                            throw new Exception("Lista artikala nije učitana.");
                        }

                        N = artikliUDokumentu.Count;
                        // Queries articles in batches of at most 50 names, so each Contains list
                        // sent to the database stays small. For example, 120 names give batches of
                        // 50, 50 and 20, with i moving to 50, 100 and 120.
                        while (i < N)
                        {
                            var artns = artikliUDokumentu.Skip(i).Take(K).ToArray();
                            i = i + artns.Length;
                            foreach (var art in container.Artikli.Where(art => artns.Contains(art.artikal)).ToList())
                            {
                                if (!artikliDictKljuc.ContainsKey(art.artikal))
                                {
                                    //integritet neće pasti ako u bazi podataka - znaka postoji duplex primarnog ključa, ovde se zgrabi prvi zapis
                                    artikliDictKljuc.Add(art.artikal, art);
                                }
                            }
                        }

                        this.Dispatcher.Invoke(
                            () =>
                            {
                                ProgressPercent = 0;
                                ProgressMessage = "Obrađuju se redovi...";
                                ProgressIsIndeterminate = false;
                            }
                        );

                        rowCnt = this.redovi.Count;
                        // rowPos is reused here as a counter for the resolved models.
                        rowPos = 1;

                        foreach (var model in this.redovi) 
                        {
                            // The indexer throws KeyNotFoundException for an article that has no
                            // database match. The general catch turns that into an error message,
                            // and CanConfirm stays false.
                            var artikal = artikliDictKljuc[model.artikal];
                            model.kupacID = kupac.kupacID;
                            model.imeKupca = kupac.imeKupca;
                            model.brojKupca = kupac.brojKupca;
                            model.artID = artikal.artID;

                            rowPos++;



                            // rowPos is incremented before this check, so with 25 models the bar
                            // is updated at counts 10 and 20, showing 40% and 80%.
                            if (rowPos % 10 == 0)
                            {
                                this.Dispatcher.Invoke(
                                    () =>
                                    {
                                        ProgressPercent = (int)((double)rowPos / rowCnt * 100);
                                    }
                                );
                            }
                        }

                        // This is the only place CanConfirm becomes true, and it also moves to the
                        // confirmation tab.
                        this.Dispatcher.Invoke(
                            () =>
                            {
                                ProgressPercent = 100;
                                ProgressMessage = $"{rowCnt} red(ova) je spremno za predaju u bazu podataka.";
                                CanConfirm = true;
                                SelectedTabIndex += 1;
                            }
                        );
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation from any ThrowIfCancellationRequested ends here and only updates
                // the message, without a dialog.
                this.Dispatcher.Invoke(() =>
                {
                    ProgressIsIndeterminate = false;
                    ProgressMessage = "Uvoz je otkazan.";
                });
            }
            catch (Exception ex)
            {
                // Every validation or lookup error is shown both in the progress text, with the
                // row position, and in a message box.
                this.Dispatcher.Invoke(() =>
                {
                    ProgressIsIndeterminate = false;
                    ProgressMessage = $"Greška prilikom uvoza podataka u redu:{rowPos} \n\r{ex.Message}";
                    MessageBox.Show(ex.Message);
                });
            }
        }
        
        /// <summary>
        /// A save starts only when rows are confirmed ready and no other task is running. The
        /// continuation runs on the thread pool, so UI work is sent through the Dispatcher. On
        /// failure, state.Exception is an AggregateException, and its InnerException carries the
        /// error thrown by SacuvajUBazu.
        /// </summary>
        private void Potvrdi()
        {
            try
            {
                if (CanConfirm && loadTask == null)
                {
                    loadTask = Task.Run(() => { SacuvajUBazu(this.redovi); }).ContinueWith((state) =>
                    {
                        if (!state.IsFaulted)
                        {
                            this.Dispatcher.Invoke(OnClosingSignal);
                        }
                        else
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                try
                                {
                                    var msg = "Podaci nisu sačuvani u bazu podataka. \n\r" +
                                              ExceptionProcessing.ExtractMessage(state?.Exception?.InnerException);
                                    MessageBox.Show(msg);
                                    ProgressMessage = msg;
                                }
                                catch (Exception e)
                                {
                                    MessageBox.Show(e.Message);
                                }
                            });
                        }

                        // Reset on both the success and the failure path, so a failed save can be
                        // confirmed again.
                        loadTask = null;
                    });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Došlo je do problema prilikom snimanja u bazu podataka. \n\r " + ex.Message);
            }
        }

        /// <summary>
        /// Maps each resolved model to a DirektnoOdvajanje entity, using its quantity, customer,
        /// article, delivery ID and time. Exceptions are rethrown so the task faults and Potvrdi's
        /// continuation reports the error.
        /// </summary>
        private void SacuvajUBazu(List<DirektnoOdvajanjeModel> odvajanja)
        {
            try
            {
                // An empty list writes nothing. The closing signal is raised by the continuation in
                // Potvrdi once the save has not faulted.
                if (odvajanja.Any())
                {
                    using (var container = ModelFactory.getMSWModel())
                    {
                        foreach (var redDokument in this.redovi)
                        {
                            container.DirektnoOdvajanje.Add(new DirektnoOdvajanje()
                            {
                                artID = redDokument.artID,
                                kolicina = redDokument.zaOdvajanje,
                                kupacID= redDokument.kupacID,
                                priDobID = redDokument.priDobID,
                                vreme = redDokument.zaOdvVreme,
                            });
                        }

                        // All rows are submitted in a single SaveChanges call.
                        container.SaveChanges();
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        
        
        /// <summary>
        /// Raises ClosingSignal with empty event arguments, leaving the owner to close the control.
        /// </summary>
        protected void OnClosingSignal()
        {
            ClosingSignal?.Invoke(this, new EventArgs());
        }

        private void OdaberiFajl_OnClick(object sender, RoutedEventArgs e)
        {
            SelectFile();
        }

        private void Dalje1_OnClick(object sender, RoutedEventArgs e)
        {
            StartujUcitavanje();
        }

        /// <summary>
        /// Closes from the file-selection tab; no load is running at that stage, so there is
        /// nothing to cancel.
        /// </summary>
        private void Otkazi1_OnClick(object sender, RoutedEventArgs e)
        {
            OnClosingSignal();
        }

        /// <summary>
        /// Cancels a running load before closing.
        /// </summary>
        private void Otkazi2_OnClick(object sender, RoutedEventArgs e)
        {
            CancelOcitavanje();
        }

        private void Potvrdi_OnClick(object sender, RoutedEventArgs e)
        {
            Potvrdi();
        }
    }
}

/*
 * Checks every barcode in the BarKodovi table as EAN-8 or EAN-13 and lists the failures in a grid.
 * The button runs ProcessBarcodes on a pool thread, which reads the total and then checks rows in
 * parallel with PLINQ. Each failure passes through regFailed and then AddResult into ResultList;
 * for a wrong check digit, regFailed also builds a corrected number. Progress, total and the
 * running flag are dependency properties, so workers set them through the dispatcher. An
 * AutoResetEvent keeps runs from overlapping, and the copy commands put the grid on the clipboard
 * with or without headers.
 */
using MSWData;
using SupervisorDashboards.Odrzavanje.Barkodovi;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace SupervisorDashboards.Odrzavanje.Barkodovi
{
    /// <summary>
    /// Interaction logic for ProveraBarkodovaCTL.xaml
    /// </summary>
    public partial class ProveraBarkodovaCTL : UserControl
    {
        public static readonly DependencyProperty ResultListProperty = DependencyProperty.Register(
            nameof(ResultList), typeof(ObservableCollection<BarcodeCheckResult>), typeof(ProveraBarkodovaCTL));

        public ObservableCollection<BarcodeCheckResult> ResultList
        {
            get { return (ObservableCollection<BarcodeCheckResult>)GetValue(ResultListProperty); }
            set { SetValue(ResultListProperty, value); }
        }

        public static readonly DependencyProperty ResultCountProperty = DependencyProperty.Register(
            nameof(ResultCount), typeof(int?), typeof(ProveraBarkodovaCTL));

        /// <summary>
        /// Rows checked so far: null at the start of a run, updated every 1000 rows, and set to the
        /// final count at the end.
        /// </summary>
        public int? ResultCount
        {
            get { return (int?)GetValue(ResultCountProperty); }
            set { SetValue(ResultCountProperty, value); }
        }

        public static readonly DependencyProperty TotalCountProperty = DependencyProperty.Register(
            nameof(TotalCount), typeof(long?), typeof(ProveraBarkodovaCTL));

        public long? TotalCount
        {
            get { return (long?)GetValue(TotalCountProperty); }
            set { SetValue(TotalCountProperty, value); }
        }

        public static readonly DependencyProperty IsRunningProperty = DependencyProperty.Register(
            nameof(IsRunning), typeof(bool), typeof(ProveraBarkodovaCTL));

        /// <summary>
        /// True from the start of a run until its finally block reports completion.
        /// </summary>
        public bool IsRunning
        {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        private void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ProveraBarkodovaCTL()
        {
            InitializeComponent();
            ResultList = new ObservableCollection<BarcodeCheckResult>();
            IsRunning = false;
        }

        /// <summary>
        /// Starts signalled so the first run can take it. WaitOne resets it, and only the finally
        /// block of ProcessBarcodes sets it again, so runs cannot overlap.
        /// </summary>
        private AutoResetEvent art = new AutoResetEvent(true);

        public void ProcessBarcodes()
        {
            // A second call while a run holds the event waits 100 ms and then returns without
            // doing anything.
            if (art.WaitOne(100))
            {
                long total = 0;
                int currentCNT = 0;
                try
                {
                    // null clears the shown count, and IsRunning becomes true.
                    ReportProgress(null); // pocetak bez prikaza rezultata
                    // cisti listu prikaza
                    Dispatcher.Invoke(() => { ResultList.Clear(); });

                    using (MSWEntities ent = new MSWEntities(Preferences.connectionString))
                    {
                        // TotalCount comes from its own count query, separate from the rows
                        // scanned below.
                        total = ent.BarKodovi.LongCount();
                        ReportTotal(total);
                        // proveri u paraleli svaki barkod
                        ent.BarKodovi.AsNoTracking()
                            .AsParallel()
                            .ForAll(i =>
                            {
                                // izbroji
                                int cnt = Interlocked.Increment(ref currentCNT);
                                // Progress goes to the UI only on multiples of 1000, which keeps
                                // the number of blocking dispatcher calls low. The worker's own
                                // count is used, so no multiple is skipped or reported twice.
                                if (cnt % 1000 == 0)
                                {
                                    ReportProgress(cnt);
                                }

                                // barkod jednak nulu
                                if (i.barkod == null)
                                {
                                    regFailed(i, BarcodeCheckResult.ERRTYPE.ISNULL);
                                }
                                else
                                {
                                    // Only lengths 8 and 13 are checked digit by digit; any other
                                    // length, including 0, is reported as LENGTH.
                                    var blength = i.barkod.Length;
                                    // barkod dužine 8 ili 13 
                                    if (blength == 13 || blength == 8)
                                    {
                                        // int.Parse throws on any character that is not a digit,
                                        // and the catch below reports that as PARSE.
                                        try
                                        {
                                            // rastavi cifre
                                            int[] allDigits = i.barkod.Select(c => int.Parse(c.ToString()))
                                                .ToArray();

                                            // odredi mnozioce po EAN formuli
                                            int oddmultiplier = blength % 2 == 0 ? 3 : 1;
                                            // Weights alternate from the first digit: 1,3,1,3… for
                                            // 13 digits and 3,1,3,1… for 8. In both cases the
                                            // digit just before the check digit gets weight 3.
                                            int evenmultiplier = oddmultiplier == 3 ? 1 : 3;

                                            // The expected check digit is (10 − weighted sum mod
                                            // 10) mod 10. For 96385074 the sum is
                                            // 9·3+6+3·3+8+5·3+0+7·3 = 86, and (10 − 6) mod 10 = 4,
                                            // which matches the last digit.
                                            if (allDigits.Last()
                                                != ((10 - (allDigits.Take(blength - 1)
                                                    .Select((c, ci) => c * (ci % 2 == 0 ? oddmultiplier : evenmultiplier))
                                                    .Sum()) % 10) % 10))
                                            {
                                                // ispravni po EAN formuli nisu!
                                                regFailed(i, BarcodeCheckResult.ERRTYPE.CHECK, allDigits);
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            // greska u parsiranju
                                            regFailed(i, BarcodeCheckResult.ERRTYPE.PARSE);
                                        }
                                    }
                                    else
                                    {
                                        regFailed(i, BarcodeCheckResult.ERRTYPE.LENGTH);
                                    }
                                }
                            });
                    }
                }
                catch (Exception ex)
                {
                    // A failure of the query itself ends the whole run; it is traced and shown.
                    System.Diagnostics.Trace.TraceError(ex.Message);
                    Dispatcher.Invoke(() => MessageBox.Show("Došlo je do problema prilikom provere barkodova. "
                        + BasicUtils.ExceptionProcessing.ExtractMessage(ex), "Problem prilikom provere barkodova."));
                }
                finally
                {
                    // Runs on every exit, including a failed query; the event is released before
                    // the final progress report.
                    art.Set();
                    // By now currentCNT holds the number of rows the workers reached, so the final
                    // ResultCount shows the full scanned count rather than the last multiple of
                    // 1000.
                    ReportProgress(currentCNT, false); // zavrsetak bez prikaza rezultata
                }
            }
        }

        /// <summary>
        /// On the UI thread the values are set directly. Otherwise Dispatcher.Invoke blocks the
        /// calling worker until the UI thread has applied them at Render priority.
        /// </summary>
        private void ReportProgress(int? currentCNT, bool running = true)
        {
            if (Dispatcher.CheckAccess())
            {
                ResultCount = currentCNT;
                IsRunning = running;
            }
            else
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                {
                    IsRunning = running;
                    ResultCount = currentCNT;
                }));
            }
        }

        private void ReportTotal(long total)
        {
            if (Dispatcher.CheckAccess())
            {
                TotalCount = total;
            }
            else
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                {
                    TotalCount = total;
                }));
            }
        }

        /// <summary>
        /// Called from PLINQ workers, so each failure waits for the UI thread to add it. Results
        /// appear in the order workers report them, not in table order.
        /// </summary>
        private void AddResult(BarcodeCheckResult result)
        {
            if (Dispatcher.CheckAccess())
            {
                ResultList.Add(result);
            }
            else
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                {
                    ResultList.Add(result);
                }));
            }
        }

        private void regFailed(BarKodovi barkod, BarcodeCheckResult.ERRTYPE errType)
        {
            regFailed(barkod, errType, null);
        }

        /// <summary>
        /// For CHECK failures with digits, this overwrites the last digit with the computed check
        /// digit and joins the array into a suggested barcode; for example, 96385071 gives
        /// 96385074. Other error types carry no suggestion.
        /// </summary>
        private void regFailed(BarKodovi barkod, BarcodeCheckResult.ERRTYPE errType, int[] allDigits)
        {
            if (errType == BarcodeCheckResult.ERRTYPE.CHECK)
            {
                string ndig = null;
                if (allDigits != null)
                {
                    // GENERISI ISPRAVAN BROJ
                    int blength = allDigits.Length;
                    int om = blength % 2 == 0 ? 3 : 1;
                    int em = om == 3 ? 1 : 3;

                    allDigits[blength - 1] = ((10 - (allDigits.Take(blength - 1)
                        .Select((c, ci) => c * (ci % 2 == 0 ? om : em))
                        .Sum()) % 10) % 10);

                    ndig = string.Concat(allDigits);
                }

                AddResult(new BarcodeCheckResult(barkod.barkod, barkod.barkodID, errType, ndig));
            }
            else
            {
                AddResult(new BarcodeCheckResult(barkod.barkod, barkod.barkodID, errType));
            }
        }

        public void StopBarcodeCheck()
        {
            // nazalost ne mogu da stopiram in-process taske
        }

        /// <summary>
        /// Copies through the grid's Copy command, so the grid's clipboard copy mode decides
        /// whether headers are included; the mode is set on every call.
        /// </summary>
        private void CopyTable(bool copyHeader)
        {
            if (copyHeader)
                this.dg_barcodes.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            else
                this.dg_barcodes.ClipboardCopyMode = DataGridClipboardCopyMode.ExcludeHeader;

            // Clipboard.Flush keeps the copied data available after the application exits. A
            // COMException with the code noted below is ignored, and other exceptions propagate to
            // the caller.
            try
            {
                Clipboard.Clear();
                ApplicationCommands.Copy.Execute(null, this.dg_barcodes);
                Clipboard.Flush();
            }
            catch (System.Runtime.InteropServices.COMException excp)
            {
                // CLIPBRD_E_CANT_OPEN
                if (excp.ErrorCode != -2147221040)
                    throw excp;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs the check on a pool thread, which keeps the UI thread free to serve the
        /// Dispatcher.Invoke calls the workers make. Awaiting the task rethrows anything
        /// ProcessBarcodes does not catch.
        /// </summary>
        private async void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            await Task.Run(() => { ProcessBarcodes(); });
        }

        private void CommandBinding_OnCopy(object sender, ExecutedRoutedEventArgs e)
        {
            CopyTable(false);
        }

        public static RoutedCommand CopyCommand = new RoutedCommand();

        private void CommandBinding_OnCopyWithHeaders(object sender, ExecutedRoutedEventArgs e)
        {
            CopyTable(true);
        }

        public static RoutedCommand CopyWithHeadersCommand = new RoutedCommand();
    }
}

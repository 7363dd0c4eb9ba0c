/*
 * A WPF user control that scores operators over a date range and exports the scores to Excel.
 * LoadKList copies the coefficient table into KList, reseeding 35 default rows when the row count
 * differs, and SaveKList writes KList back. LoadData cuts the dates to whole days and awaits seven
 * stored-procedure loaders in a fixed order on worker threads. It merges each per-user result into
 * one PDataItem per user in KDataList and steps a 16-stage progress value. Every item shares the
 * KList dictionary, which the loaders read through the dispatcher, and IzveziUExcel lays the items
 * out in an EPPlus sheet with point formulas and per-operator totals.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MSWData;
using MSWData.DataFactories;
using MSWData.Performanse;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace SupervisorDashboards.Performanse
{
    /// <summary>
    /// Interaction logic for Performanse.xaml
    /// </summary>
    public partial class Performanse : UserControl
    {
        /// <summary>
        /// Set true when LoadData starts and false when it finishes. If LoadData throws, only the
        /// catch blocks of the two refresh click handlers set it back to false, so any other caller
        /// would leave it true.
        /// </summary>
        public static readonly DependencyProperty IsDataLoadingProperty = DependencyProperty.Register(
            "IsDataLoading", typeof(bool), typeof(Performanse));

        public static readonly DependencyProperty IsCoEditingProperty = DependencyProperty.Register(
            "IsCoEditing", typeof(bool), typeof(Performanse));

        public static readonly DependencyProperty IsPerfLoadingProperty = DependencyProperty.Register(
            "IsPerfLoading", typeof(bool), typeof(Performanse));

        /// <summary>
        /// Marks that the shown figures may no longer match the inputs. Date changes and text edits
        /// set it, and LoadData clears it as its first steps. An edit made while a load is still
        /// awaiting therefore stays flagged after that load ends.
        /// </summary>
        public static readonly DependencyProperty IsRefreshPendingProperty = DependencyProperty.Register(
            "IsRefreshPending", typeof(bool), typeof(Performanse));

        /// <summary>
        /// Coefficient values keyed by code: 11–14, 21–24, 31–34, 41–44, 51–54, 61–65, 71–74,
        /// 81–84, 91 and 92. The loaders and the export index this dictionary directly, so a
        /// missing code throws KeyNotFoundException there. Every PDataItem receives a reference to
        /// this same instance.
        /// </summary>
        public static readonly DependencyProperty KListProperty = DependencyProperty.Register(
            "KList", typeof(Dictionary<short, Koeficijent>), typeof(Performanse));

        /// <summary>
        /// One row per user id. The constructor creates it once, and LoadData clears and refills it
        /// in place rather than replacing it, so anything holding the collection sees the new rows.
        /// </summary>
        public static readonly DependencyProperty KDataListProperty = DependencyProperty.Register(
            "KDataList", typeof(ObservableCollection<PDataItem>), typeof(Performanse));

        /// <summary>
        /// Start of the reporting range. The change callback only flags a pending refresh; it never
        /// starts a load.
        /// </summary>
        public static readonly DependencyProperty StartDateProperty = DependencyProperty.Register(
            "StartDate", typeof(DateTime), typeof(Performanse),
            new PropertyMetadata(startDateCB));

        /// <summary>
        /// End of the reporting range. Its time of day is ignored, because LoadData stretches the
        /// value to 23:59:59 of that day.
        /// </summary>
        public static readonly DependencyProperty EndDateProperty = DependencyProperty.Register(
            "EndDate", typeof(DateTime), typeof(Performanse), 
            new PropertyMetadata(endDateCB));

        /// <summary>
        /// PGmin, PGmax and PGvalue describe load progress. LoadData sets the range to 0–16 and
        /// moves PGvalue up one step per stage. After a failed load the values stay where they
        /// stopped.
        /// </summary>
        public static readonly DependencyProperty PGminProperty = DependencyProperty.Register(
            "PGmin", typeof(int), typeof(Performanse));

        public static readonly DependencyProperty PGmaxProperty = DependencyProperty.Register(
            "PGmax", typeof(int), typeof(Performanse));

        public static readonly DependencyProperty PGvalueProperty = DependencyProperty.Register(
            "PGvalue", typeof(int), typeof(Performanse));

        

        /// <summary>
        /// Runs on every change of StartDate, including the assignment in the constructor, and only
        /// raises IsRefreshPending.
        /// </summary>
        private static void startDateCB(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = ((Performanse)d);
            c.IsRefreshPending = true;
        }

        /// <summary>
        /// Same as startDateCB, for EndDate.
        /// </summary>
        private static void endDateCB(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = ((Performanse)d);
            c.IsRefreshPending = true;
        }


        /// <summary>
        /// Like every wrapper here, the getter calls GetValue. GetValue is only allowed on the
        /// control's own thread, which is why the background loaders read KList through
        /// Dispatcher.Invoke instead of using this getter directly.
        /// </summary>
        public Dictionary<short, Koeficijent> KList
        {
            get { return (Dictionary<short, Koeficijent>) GetValue(KListProperty); }
            set { SetValue(KListProperty, value); }
        }

        public ObservableCollection<PDataItem> KDataList
        {
            get { return (ObservableCollection<PDataItem>) GetValue(KDataListProperty); }
            set { SetValue(KDataListProperty, value); }
        }

        public bool IsDataLoading
        {
            get { return (bool) GetValue(IsDataLoadingProperty); }
            set { SetValue(IsDataLoadingProperty, value); }
        }

        public bool IsCoEditing
        {
            get { return (bool) GetValue(IsCoEditingProperty); }
            set { SetValue(IsCoEditingProperty, value); }
        }

        public bool IsPerfLoading
        {
            get { return (bool) GetValue(IsPerfLoadingProperty); }
            set { SetValue(IsPerfLoadingProperty, value); }
        }

        public bool IsRefreshPending
        {
            get { return (bool)GetValue(IsRefreshPendingProperty); }
            set { SetValue(IsRefreshPendingProperty, value); }
        }


        public DateTime StartDate
        {
            get { return (DateTime)GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }

        public DateTime EndDate
        {
            get { return (DateTime)GetValue(EndDateProperty); }
            set { SetValue(EndDateProperty, value); }
        }


        public int PGmin
        {
            get { return (int)GetValue(PGminProperty); }
            set { SetValue(PGminProperty, value); }
        }

        public int PGmax
        {
            get { return (int)GetValue(PGmaxProperty); }
            set { SetValue(PGmaxProperty, value); }
        }

        public int PGvalue
        {
            get { return (int)GetValue(PGvalueProperty); }
            set { SetValue(PGvalueProperty, value); }
        }


        /// <summary>
        /// Sets up the flags, the default date range and the coefficients. The constructor touches
        /// the database through LoadKList, so a database failure escapes from the constructor
        /// itself.
        /// </summary>
        public Performanse()
        {
            IsDataLoading = false;
            IsRefreshPending = false;
            IsCoEditing = false;
            IsPerfLoading = false;

            // Both dates start at the DateTime default, so this assignment and the next one both
            // fire their change callbacks. As a result, IsRefreshPending, set to false just above,
            // ends the constructor as true. StartDate becomes midnight on the first day of the
            // current month: a current time on the 17th gives day 1 of the same month and year.
            EndDate = DateTime.Now;
            StartDate = new DateTime(EndDate.Year, EndDate.Month, 1);


            // The collection is created before InitializeComponent, so it already exists when the
            // elements declared in XAML are built.
            KDataList = new ObservableCollection<PDataItem>();

            InitializeComponent();

            // Runs synchronously on the UI thread, after the visual tree is created.
            LoadKList();
        }



        /// <summary>
        /// Rebuilds KList from the coefficient table. The table must hold exactly 35 rows. With any
        /// other count, including zero, all rows are deleted and 35 defaults with value 1 are
        /// written, so stored values are replaced whenever the count drifts. Only the count is
        /// compared; which codes are present is not checked.
        /// </summary>
        private void LoadKList()
        {
            using (var ent = ModelFactory.getMSWModel())
            {
                var dbk = ent.Koeficijenti.ToList();
                // A mismatched count empties the table in the database. Clearing dbk as well sends
                // control into the seeding branch below.
                if (dbk.Count != 35)
                {
                    // RemoveRange marks every row in the set for deletion, and the following
                    // SaveChanges commits those deletes before any new rows are added.
                    ent.Koeficijenti.RemoveRange(ent.Koeficijenti);
                    ent.SaveChanges();
                    dbk.Clear();
                }

                // KList is null only on the first call, because the dependency property has no
                // default value. Later calls keep the same dictionary and clear it, so PDataItems
                // that already reference it see the new values.
                if(KList == null)
                {
                    KList = new Dictionary<short, Koeficijent>();
                }

                if (!dbk.Any())
                {
                    
                    // The 34 loop codes plus code 65, added after the loop, give the 35 rows that
                    // the count check above expects.
                    for (short i = 0; i < 34; i++)
                    {
                        // Code = i % 4 + 1 + floor(i / 4 + 1) × 10, computed in decimal and cast
                        // to short. Worked values: i = 0 gives 1 + 10 = 11, i = 3 gives 14, i = 4
                        // gives 1 + 20 = 21, i = 31 gives 84, i = 32 gives 2 + 90 = 92 minus 1,
                        // that is 91, and i = 33 gives 92. The result is ten decades of codes
                        // ending in 1 to 4, with only 91 and 92 in the last decade.
                        var k = new Koeficijenti()
                        {
                            koeficijent = (short) (i % 4 + 1 + Math.Floor((decimal) i/4 + 1) * 10),
                            vrednost = 1
                        };

                        ent.Koeficijenti.Add(k);
                    }
                    // Code 65 does not fit the loop pattern, so it is added separately.
                    // LoadIsporukaStanice reads it together with codes 61 to 64.
                    var kf = new Koeficijenti()
                    {
                        koeficijent = 65,
                        vrednost = 1
                    };
                    ent.Koeficijenti.Add(kf);

                    ent.SaveChanges();

                    // The table is read back after saving, so dbk holds the rows as stored.
                    dbk = ent.Koeficijenti.ToList();
                }

                // A code that appears twice in the table makes Add below throw ArgumentException.
                // Otherwise KList ends with exactly one entry per row.
                KList.Clear();

                foreach (var item in dbk)
                {
                    KList.Add(item.koeficijent, new Koeficijent()
                    {
                        index = item.koeficijent,
                        value = item.vrednost
                    });
                }
            }
        }

        /// <summary>
        /// Writes every KList value back to the table. Codes already in the table get their
        /// vrednost updated, and codes missing from the table are inserted. Table rows whose code
        /// is not in KList are left untouched.
        /// </summary>
        private void SaveKList()
        {
            using (var ent = ModelFactory.getMSWModel())
            {
                foreach (var itm in KList)
                {
                    // The table is read into a code-keyed dictionary on every pass. The entities
                    // come from the same context, so changing vrednost on them is enough for the
                    // SaveChanges below to write the change. ToDictionary throws if the table
                    // holds a code twice.
                    var ll = ent.Koeficijenti
                        .ToDictionary(i => i.koeficijent, p => p);
                    if (ll.ContainsKey(itm.Key))
                    {
                        ll[itm.Key].vrednost = itm.Value.value;
                    }
                    else
                    {
                        ent.Koeficijenti.Add(new Koeficijenti()
                        {
                            koeficijent = itm.Key,
                            vrednost = itm.Value.value
                        });
                    }
                }
                // One SaveChanges call commits every update and insert together.
                ent.SaveChanges();
            }
        }

        /// <summary>
        /// Fills KDataList for the current date range. The order of steps is fixed: reset, load
        /// users, then seven loader-and-merge stages, then per-item totals and a grid refresh. Each
        /// stage awaits a loader that runs on a worker thread and merges on the UI thread after the
        /// await. Exceptions propagate to the caller and leave IsDataLoading true and KDataList
        /// partly filled.
        /// </summary>
        private async Task LoadData()
        {
            // Scales the ispunjeno_p values of the dispatch stages by 100. For example, a value of
            // 0.85 is shown as 85.
            int uProcente = 100;
            IsDataLoading = true;
            IsRefreshPending = false;

            PGmin = 0;
            // There are sixteen progress steps: one after the users, then two per loader for seven
            // loaders (before and after each merge), minus one shared step, plus one for the
            // totals. Counting the increments below gives 16, which equals PGmax.
            PGmax = 16;
            PGvalue = 0;
            // The grid is emptied before the first await, so it shows no rows while the loaders
            // run.
            KDataList.Clear();
            
            // Holds the user ids that already have a row in KDataList. It decides whether a stage
            // creates a new item or updates the one an earlier stage made.
            HashSet<Int16> loaded = new HashSet<Int16>();

            var acts = new Int16[] { 7, 8 };
            // The range is stretched to whole days. The start becomes midnight and the end becomes
            // 23:59:59 of its day, so picking the same day for both dates covers that entire day.
            var startDate = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, 0, 0, 0);
            var endDate = new DateTime(EndDate.Year, EndDate.Month, EndDate.Day, 23, 59, 59);
            // Loaded first, because every new row takes its operator name from this dictionary.
            var users = await LoadUsers();

            PGvalue += 1;

            // Each await resumes on the UI thread, where KDataList and the progress properties can
            // be changed. The loaders themselves never touch the collection.
            var us_stanice = await LoadUlaganjaStanice(acts, startDate, endDate);

            PGvalue += 1;


            // This merge pattern is repeated for every stage below. A user id seen for the first
            // time gets a new item, and a known id reuses its existing item. Only the fields
            // belonging to this stage are written. The same user can therefore collect figures
            // from up to seven stages in one row.
            foreach (var itm in us_stanice)
            {
                PDataItem nitm = null;

                var uid = itm.Key;
                if (!loaded.Contains(uid))
                {
                    loaded.Add(uid);
                    nitm = new PDataItem(){uID = uid};
                    // The indexer throws KeyNotFoundException when a returned user id has no
                    // Korisnici row. The ?. only covers a null entry stored under an existing key.
                    nitm.operater = users[uid]?.ime;
                    // Every item gets the same KList instance, not a copy.
                    nitm.Koeficijenti = KList;
                    KDataList.Add(nitm);
                }
                else
                {
                    // This is a linear search over KDataList. The loaded check guarantees that a
                    // match exists.
                    nitm = KDataList.Where(i => i.uID == uid).FirstOrDefault();
                }

                // The ?. and ?? 0 chains turn any missing part of the set into 0 instead of
                // throwing.
                var val = itm.Value;

                // The ispunjeno, isp_po_satu, poen and vremeH figures are read from the PTuple
                // parts as they are. This stage sets no zadato or percentage fields.
                nitm.US_brojPikova_ispunjeno = val?.BrojPikova?.ispunjeno ?? 0;
                nitm.US_tezina_ispunjeno = val?.Masa?.ispunjeno ?? 0;
                nitm.US_brojDokumenata_ispunjeno = val?.BrojDokumenata?.ispunjeno ?? 0;
                nitm.US_brojLinija_ispunjeno = val?.BrojLinija?.ispunjeno ?? 0;

                nitm.US_brojPikova_poSatu = val?.BrojPikova?.isp_po_satu ?? 0;
                nitm.US_tezina_poSatu = val?.Masa?.isp_po_satu ?? 0;
                nitm.US_brojDokumenata_poSatu = val?.BrojDokumenata?.isp_po_satu ?? 0;
                nitm.US_brojLinija_poSatu = val?.BrojLinija?.isp_po_satu ?? 0;

                nitm.US_brojPikova_poen = val?.BrojPikova?.poen ?? 0;
                nitm.US_tezina_poen = val?.Masa?.poen ?? 0;
                nitm.US_brojDokumenata_poen = val?.BrojDokumenata?.poen ?? 0;
                nitm.US_brojLinija_poen = val?.BrojLinija?.poen ?? 0;

                // Only the picks part supplies the time. Every loader gives all parts of a set the
                // same vreme from the same column, so one part represents the whole set.
                nitm.US_vremeTotal_H = val?.BrojPikova?.vremeH ?? 0;

                // The set's own point sum. It is summed again into TotalPoena at the end.
                nitm.US_zbir_poena = val?.zbirPoena ?? 0;

            }

            PGvalue += 1;

            // Mobile receipt, correct quantity. It uses the same merge pattern and writes the UMOk
            // fields.
            var umok = await LoadUlaganjeMobOk(acts, startDate, endDate);

            PGvalue += 1;


            // A user already created by the station receipt stage gets only the UMOk fields added
            // here.
            foreach (var itm in umok)
            {
                PDataItem nitm = null;

                var uid = itm.Key;
                if (!loaded.Contains(uid))
                {
                    loaded.Add(uid);
                    nitm = new PDataItem(){uID = uid};
                    nitm.operater = users[uid]?.ime;
                    nitm.Koeficijenti = KList;
                    KDataList.Add(nitm);
                }
                else
                {
                    nitm = KDataList.Where(i => i.uID == uid).FirstOrDefault();
                }

                var val = itm.Value;

                nitm.UMOk_brojPikova_ispunjeno = val?.BrojPikova?.ispunjeno ?? 0;
                nitm.UMOk_tezina_ispunjeno = val?.Masa?.ispunjeno ?? 0;
                nitm.UMOk_brojDokumenata_ispunjeno = val?.BrojDokumenata?.ispunjeno ?? 0;
                nitm.UMOk_brojLinija_ispunjeno = val?.BrojLinija?.ispunjeno ?? 0;

                nitm.UMOk_brojPikova_poSatu = val?.BrojPikova?.isp_po_satu ?? 0;
                nitm.UMOk_tezina_poSatu = val?.Masa?.isp_po_satu ?? 0;
                nitm.UMOk_brojDokumenata_poSatu = val?.BrojDokumenata?.isp_po_satu ?? 0;
                nitm.UMOk_brojLinija_poSatu = val?.BrojLinija?.isp_po_satu ?? 0;

                nitm.UMOk_brojPikova_poen = val?.BrojPikova?.poen ?? 0;
                nitm.UMOk_tezina_poen = val?.Masa?.poen ?? 0;
                nitm.UMOk_brojDokumenata_poen = val?.BrojDokumenata?.poen ?? 0;
                nitm.UMOk_brojLinija_poen = val?.BrojLinija?.poen ?? 0;

                nitm.UMOk_vremeTotal_H = val?.BrojPikova?.vremeH ?? 0;

                nitm.UMOk_zbir_poena = val?.zbirPoena ?? 0;

            }


            PGvalue += 1;

            // Mobile receipt, shortage, written into the UMMo fields.
            var umMo = await LoadUlaganjeMobManjak(acts, startDate, endDate);

            PGvalue += 1;


            foreach (var itm in umMo)
            {
                PDataItem nitm = null;

                var uid = itm.Key;
                if (!loaded.Contains(uid))
                {
                    loaded.Add(uid);
                    nitm = new PDataItem(){uID = uid};
                    nitm.operater = users[uid]?.ime;
                    nitm.Koeficijenti = KList;
                    KDataList.Add(nitm);
                }
                else
                {
                    nitm = KDataList.Where(i => i.uID == uid).FirstOrDefault();
                }

                var val = itm.Value;

                nitm.UMMo_brojPikova_ispunjeno = val?.BrojPikova?.ispunjeno ?? 0;
                nitm.UMMo_tezina_ispunjeno = val?.Masa?.ispunjeno ?? 0;
                nitm.UMMo_brojDokumenata_ispunjeno = val?.BrojDokumenata?.ispunjeno ?? 0;
                nitm.UMMo_brojLinija_ispunjeno = val?.BrojLinija?.ispunjeno ?? 0;

                nitm.UMMo_brojPikova_poSatu = val?.BrojPikova?.isp_po_satu ?? 0;
                nitm.UMMo_tezina_poSatu = val?.Masa?.isp_po_satu ?? 0;
                nitm.UMMo_brojDokumenata_poSatu = val?.BrojDokumenata?.isp_po_satu ?? 0;
                nitm.UMMo_brojLinija_poSatu = val?.BrojLinija?.isp_po_satu ?? 0;

                nitm.UMMo_brojPikova_poen = val?.BrojPikova?.poen ?? 0;
                nitm.UMMo_tezina_poen = val?.Masa?.poen ?? 0;
                nitm.UMMo_brojDokumenata_poen = val?.BrojDokumenata?.poen ?? 0;
                nitm.UMMo_brojLinija_poen = val?.BrojLinija?.poen ?? 0;

                nitm.UMMo_vremeTotal_H = val?.BrojPikova?.vremeH ?? 0;

                nitm.UMMo_zbir_poena = val?.zbirPoena ?? 0;

            }

            PGvalue += 1;

            // Mobile receipt, surplus, written into the UMVi fields.
            var umVi = await LoadUlaganjeMobVisak(acts, startDate, endDate);

            PGvalue += 1;


            foreach (var itm in umVi)
            {
                PDataItem nitm = null;

                var uid = itm.Key;
                if (!loaded.Contains(uid))
                {
                    loaded.Add(uid);
                    nitm = new PDataItem(){uID = uid};
                    nitm.operater = users[uid]?.ime;
                    nitm.Koeficijenti = KList;
                    KDataList.Add(nitm);
                }
                else
                {
                    nitm = KDataList.Where(i => i.uID == uid).FirstOrDefault();
                }

                var val = itm.Value;

                nitm.UMVi_brojPikova_ispunjeno = val?.BrojPikova?.ispunjeno ?? 0;
                nitm.UMVi_tezina_ispunjeno = val?.Masa?.ispunjeno ?? 0;
                nitm.UMVi_brojDokumenata_ispunjeno = val?.BrojDokumenata?.ispunjeno ?? 0;
                nitm.UMVi_brojLinija_ispunjeno = val?.BrojLinija?.ispunjeno ?? 0;

                nitm.UMVi_brojPikova_poSatu = val?.BrojPikova?.isp_po_satu ?? 0;
                nitm.UMVi_tezina_poSatu = val?.Masa?.isp_po_satu ?? 0;
                nitm.UMVi_brojDokumenata_poSatu = val?.BrojDokumenata?.isp_po_satu ?? 0;
                nitm.UMVi_brojLinija_poSatu = val?.BrojLinija?.isp_po_satu ?? 0;

                nitm.UMVi_brojPikova_poen = val?.BrojPikova?.poen ?? 0;
                nitm.UMVi_tezina_poen = val?.Masa?.poen ?? 0;
                nitm.UMVi_brojDokumenata_poen = val?.BrojDokumenata?.poen ?? 0;
                nitm.UMVi_brojLinija_poen = val?.BrojLinija?.poen ?? 0;

                nitm.UMVi_vremeTotal_H = val?.BrojPikova?.vremeH ?? 0;

                nitm.UMVi_zbir_poena = val?.zbirPoena ?? 0;
            }

            PGvalue += 1;


            // Dispatch from stations. Besides the receipt-style fields, this stage also writes
            // zadato, an ispunjeno percentage and a second point figure.
            var i_stanice = await LoadIsporukaStanice(acts, startDate, endDate);

            PGvalue += 1;


            foreach (var itm in i_stanice)
            {
                PDataItem nitm = null;

                var uid = itm.Key;
                if (!loaded.Contains(uid))
                {
                    loaded.Add(uid);
                    nitm = new PDataItem(){uID = uid};
                    nitm.operater = users[uid]?.ime;
                    nitm.Koeficijenti = KList;
                    KDataList.Add(nitm);
                }
                else
                {
                    nitm = KDataList.Where(i => i.uID == uid).FirstOrDefault();
                }

                var val = itm.Value;

                // The zadato figures exist only for the two dispatch stages.
                nitm.ISTN_brojPikova_zadato = val?.BrojPikova?.zadato ?? 0;
                nitm.ISTN_tezina_zadato = val?.Masa?.zadato ?? 0;
                nitm.ISTN_brojDokumenata_zadato = val?.BrojDokumenata?.zadato ?? 0;
                nitm.ISTN_brojLinija_zadato = val?.BrojLinija?.zadato ?? 0;

                nitm.ISTN_brojPikova_ispunjeno = val?.BrojPikova?.ispunjeno ?? 0;
                nitm.ISTN_tezina_ispunjeno = val?.Masa?.ispunjeno ?? 0;
                nitm.ISTN_brojDokumenata_ispunjeno = val?.BrojDokumenata?.ispunjeno ?? 0;
                nitm.ISTN_brojLinija_ispunjeno = val?.BrojLinija?.ispunjeno ?? 0;

                nitm.ISTN_brojPikova_poSatu = val?.BrojPikova?.isp_po_satu ?? 0;
                nitm.ISTN_tezina_poSatu = val?.Masa?.isp_po_satu ?? 0;
                nitm.ISTN_brojDokumenata_poSatu = val?.BrojDokumenata?.isp_po_satu ?? 0;
                nitm.ISTN_brojLinija_poSatu = val?.BrojLinija?.isp_po_satu ?? 0;

                nitm.ISTN_brojPikova_poen = val?.BrojPikova?.poen ?? 0;
                nitm.ISTN_tezina_poen = val?.Masa?.poen ?? 0;
                nitm.ISTN_brojDokumenata_poen = val?.BrojDokumenata?.poen ?? 0;
                nitm.ISTN_brojLinija_poen = val?.BrojLinija?.poen ?? 0;

                nitm.ISTN_vremeTotal_H = val?.BrojPikova?.vremeH ?? 0;

                // ispunjeno_p is multiplied by uProcente, so a value of 0.5 is stored as 50.
                nitm.ISTN_brojPikova_ispProc = (val?.BrojPikova?.ispunjeno_p ?? 0) * uProcente;
                nitm.ISTN_tezina_ispProc = (val?.Masa?.ispunjeno_p ?? 0) * uProcente;
                nitm.ISTN_brojLinija_ispProc = (val?.BrojLinija?.ispunjeno_p ?? 0) * uProcente;
                nitm.ISTN_brojDokumenata_ispProc = (val?.BrojDokumenata?.ispunjeno_p ?? 0) * uProcente;

                // The second point figure, poen_p, is read from the set as it is.
                nitm.ISTN_brojPikova_poen_p = val?.BrojPikova?.poen_p ?? 0;
                nitm.ISTN_tezina_poen_p = val?.Masa?.poen_p ?? 0;
                nitm.ISTN_brojLinija_poen_p = val?.BrojLinija?.poen_p ?? 0;
                nitm.ISTN_brojDokumenata_poen_p = val?.BrojDokumenata?.poen_p ?? 0;

                nitm.ISTN_zbir_poena = val?.zbirPoena ?? 0;

            }

            PGvalue += 1;


            // Mobile dispatch, written into the ISMo fields with the same layout as the station
            // dispatch stage.
            var i_mts = await LoadIsporukaMob(acts, startDate, endDate);

            PGvalue += 1;


            foreach (var itm in i_mts)
            {
                PDataItem nitm = null;

                var uid = itm.Key;
                if (!loaded.Contains(uid))
                {
                    loaded.Add(uid);
                    nitm = new PDataItem(){uID = uid};
                    nitm.operater = users[uid]?.ime;
                    nitm.Koeficijenti = KList;
                    KDataList.Add(nitm);
                }
                else
                {
                    nitm = KDataList.Where(i => i.uID == uid).FirstOrDefault();
                }

                var val = itm.Value;

                nitm.ISMo_brojPikova_zadato = val?.BrojPikova?.zadato ?? 0;
                nitm.ISMo_tezina_zadato = val?.Masa?.zadato ?? 0;
                nitm.ISMo_brojDokumenata_zadato = val?.BrojDokumenata?.zadato ?? 0;
                nitm.ISMo_brojLinija_zadato = val?.BrojLinija?.zadato ?? 0;

                nitm.ISMo_brojPikova_ispunjeno = val?.BrojPikova?.ispunjeno ?? 0;
                nitm.ISMo_tezina_ispunjeno = val?.Masa?.ispunjeno ?? 0;
                nitm.ISMo_brojDokumenata_ispunjeno = val?.BrojDokumenata?.ispunjeno ?? 0;
                nitm.ISMo_brojLinija_ispunjeno = val?.BrojLinija?.ispunjeno ?? 0;

                nitm.ISMo_brojPikova_poSatu = val?.BrojPikova?.isp_po_satu ?? 0;
                nitm.ISMo_tezina_poSatu = val?.Masa?.isp_po_satu ?? 0;
                nitm.ISMo_brojDokumenata_poSatu = val?.BrojDokumenata?.isp_po_satu ?? 0;
                nitm.ISMo_brojLinija_poSatu = val?.BrojLinija?.isp_po_satu ?? 0;

                nitm.ISMo_brojPikova_poen = val?.BrojPikova?.poen ?? 0;
                nitm.ISMo_tezina_poen = val?.Masa?.poen ?? 0;
                nitm.ISMo_brojDokumenata_poen = val?.BrojDokumenata?.poen ?? 0;
                nitm.ISMo_brojLinija_poen = val?.BrojLinija?.poen ?? 0;

                nitm.ISMo_vremeTotal_H = val?.BrojPikova?.vremeH ?? 0;

                nitm.ISMo_brojPikova_ispProc = (val?.BrojPikova?.ispunjeno_p ?? 0) * uProcente;
                nitm.ISMo_tezina_ispProc = (val?.Masa?.ispunjeno_p ?? 0) * uProcente;
                nitm.ISMo_brojLinija_ispProc = (val?.BrojLinija?.ispunjeno_p ?? 0) * uProcente;
                nitm.ISMo_brojDokumenata_ispProc = (val?.BrojDokumenata?.ispunjeno_p ?? 0) * uProcente;

                nitm.ISMo_brojPikova_poen_p = val?.BrojPikova?.poen_p ?? 0;
                nitm.ISMo_tezina_poen_p = val?.Masa?.poen_p ?? 0;
                nitm.ISMo_brojLinija_poen_p = val?.BrojLinija?.poen_p ?? 0;
                nitm.ISMo_brojDokumenata_poen_p = val?.BrojDokumenata?.poen_p ?? 0;

                nitm.ISMo_zbir_poena = val?.zbirPoena ?? 0;

            }

            PGvalue += 1;

            // Mobile inventory. LoadPopisMob fills only the picks and mass parts, so only those
            // fields are written here.
            var p_mts = await LoadPopisMob(acts, startDate, endDate);

            PGvalue += 1;


            foreach (var itm in p_mts)
            {
                PDataItem nitm = null;

                var uid = itm.Key;
                if (!loaded.Contains(uid))
                {
                    loaded.Add(uid);
                    nitm = new PDataItem(){uID = uid};
                    nitm.operater = users[uid]?.ime;
                    nitm.Koeficijenti = KList;
                    KDataList.Add(nitm);
                }
                else
                {
                    nitm = KDataList.Where(i => i.uID == uid).FirstOrDefault();
                }

                var val = itm.Value;

                // Inventory has no lines or documents figures; those ISMo-style fields have no
                // POMo counterpart.
                nitm.POMo_brojPikova_ispunjeno = val?.BrojPikova?.ispunjeno ?? 0;
                nitm.POMo_tezina_ispunjeno = val?.Masa?.ispunjeno ?? 0;

                nitm.POMo_brojPikova_poSatu = val?.BrojPikova?.isp_po_satu ?? 0;
                nitm.POMo_tezina_poSatu = val?.Masa?.isp_po_satu ?? 0;

                nitm.POMo_brojPikova_poen = val?.BrojPikova?.poen ?? 0;
                nitm.POMo_tezina_poen = val?.Masa?.poen ?? 0;
                
                nitm.POMo_vremeTotal_H = val?.BrojPikova?.vremeH ?? 0;

                nitm.POMo_zbir_poena = val?.zbirPoena ?? 0;
            }

            PGvalue += 1;

            // Runs only after all seven stages, so each item sums complete figures. An item
            // missing from a stage contributes whatever its fields held before, because that stage
            // wrote nothing to it.
            foreach (var item in KDataList)
            {
                // Example: stage point sums of 120, 40, 0, 0, 90, 30 and 20 give a TotalPoena of
                // 300.
                item.TotalPoena = item.US_zbir_poena +
                                  item.UMOk_zbir_poena +
                                  item.UMMo_zbir_poena +
                                  item.UMVi_zbir_poena +
                                  item.ISTN_zbir_poena +
                                  item.ISMo_zbir_poena +
                                  item.POMo_zbir_poena;

                // The total time adds the picks-part time from each of the seven stages.
                item.TotalVremena = item.US_vremeTotal_H +
                                    item.UMOk_vremeTotal_H +
                                    item.UMMo_vremeTotal_H +
                                    item.UMVi_vremeTotal_H +
                                    item.ISTN_vremeTotal_H +
                                    item.ISMo_vremeTotal_H +
                                    item.POMo_vremeTotal_H;
            }
            PGvalue += 1;

            // Rebuilds the grid's view of KDataList, so the values written into the existing items
            // are displayed.
            mainGrid.Items.Refresh();

            IsDataLoading = false;
        }

        /// <summary>
        /// Returns users keyed by uID. ToDictionaryAsync throws if two users share an id. The
        /// context is disposed only after the awaited query completes, because the await sits
        /// inside the using block.
        /// </summary>
        private async Task<Dictionary<short, Korisnici>> LoadUsers()
        {
            using(var ent = ModelFactory.getMSWModel())
                return await ent.Korisnici.ToDictionaryAsync(i => i.uID, u => u);
        }

        /// <summary>
        /// Station receipt loader. It runs the procedure on a worker thread, reads the first result
        /// set and builds one SkupPodataka per row, keyed by the user id in column 1. The receipt
        /// loaders set koef_i_p to 0, and zadato is not assigned here.
        /// </summary>
        private async Task<Dictionary<short, SkupPodataka>> LoadUlaganjaStanice(Int16[] acts, DateTime startTime, DateTime endTime)
        {
            // The dictionary is filled inside the Task.Run lambda and returned only after the
            // await, so the caller reads it only after the worker is done.
            var retdic = new Dictionary<short, SkupPodataka>();
            // The connection, query, parsing and dictionary building all run off the UI thread.
            // Only the coefficient read below returns to it.
            await Task.Run(() =>
            {

                using (SqlConnection conn = new SqlConnection(Preferences.SqlConnectionString))
                {
                    var ds = new DataSet();
                    using (SqlCommand cmd = new SqlCommand(
                        "MSW_SP_LoadUlaganjaStanice",
                        conn))
                    {
                        // The catch passes the exception on, and finally closes the connection on
                        // both paths. The exception faults the Task.Run task, the await rethrows
                        // it in LoadData, and the click handler reports it.
                        try
                        {
                            conn.Open();
                            cmd.CommandType = CommandType.StoredProcedure;
                            // This procedure takes the range under two named parameters. Some
                            // other loaders pass the same pair twice under positional names.
                            cmd.Parameters.Add(new SqlParameter("@PocetnoVreme", startTime));
                            cmd.Parameters.Add(new SqlParameter("@KrajVreme", endTime));
                            // 1200 seconds, which is 20 minutes, before the command times out.
                            cmd.CommandTimeout = 1200;
                            // The connection is already open, so Fill leaves it open and the
                            // finally block closes it.
                            new SqlDataAdapter()
                                {
                                    SelectCommand = cmd
                                }
                                .Fill(ds);
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            conn.Close();
                        }



                        // Only the first result set is read, and any other result sets are
                        // ignored.
                        DataTable dtbl = ds.Tables[0];
                        decimal k11 = 0;
                        decimal k12 = 0;
                        decimal k13 = 0;
                        decimal k14 = 0;

                        // Dispatch waits until the UI thread has copied the four values. The UI
                        // thread is not blocked at this point, because LoadData is suspended at an
                        // await. Reading KList directly from this worker thread would throw
                        // InvalidOperationException.
                        Dispatcher.Invoke(() =>
                        {
                            k11 = KList[11].value;
                            k12 = KList[12].value;
                            k13 = KList[13].value;
                            k14 = KList[14].value;
                        });

                        foreach (DataRow row in dtbl.Rows)
                        {
                            // Column map for this procedure: 1 user id, 2 time, 3 lines, 4
                            // documents, 5 picks, 6 mass. For example, values 1800, 12, 3, 40 and
                            // 250.5 in columns 2 to 6 give 40 picks, 250.5 kg, 12 lines and 3
                            // documents, each with vreme 1800. A user id repeated in the result
                            // makes Add throw ArgumentException. A NULL column fails to parse and
                            // throws FormatException.
                            retdic.Add(Int16.Parse(row[1].ToString()),
                                new SkupPodataka()
                                {
                                    TipAktivnosti = PTipoviAktivnosti.Ulaganje_robe,
                                    TipTerminala = PTipoviTerminala.MTS,
                                    Naziv = "Prijem robe",
                                    Opis = "Ulaz robe registrovan na čekerskim stanicama",
                                    BrojPikova = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[5].ToString()),
                                        koef_i = k11,
                                        koef_i_p = 0,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString())
                                    },
                                    Masa = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[6].ToString()),
                                        koef_i = k12,
                                        koef_i_p = 0,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString())
                                    },
                                    BrojLinija = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[3].ToString()),
                                        koef_i = k13,
                                        koef_i_p = 0,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString())
                                    },
                                    BrojDokumenata = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[4].ToString()),
                                        koef_i = k14,
                                        koef_i_p = 0,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString())
                                    }
                                });

                        }
                    }
                }
            });

            return retdic;
        }

        /// <summary>
        /// Station dispatch loader. Each measure carries a zadato value and two coefficients:
        /// koef_i comes from the 6x codes and koef_i_p from the 5x codes. The export pairs them the
        /// same way, Koef 5 with Ispunjeno % and Koef 6 with Ispunjeno.
        /// </summary>
        private async Task<Dictionary<Int16, SkupPodataka>> LoadIsporukaStanice(Int16[] acts, DateTime startTime,
            DateTime endTime)
        {
            var retdic = new Dictionary<short, SkupPodataka>();
            await Task.Run(() =>
            {
                using (SqlConnection conn = new SqlConnection(Preferences.SqlConnectionString))
                {
                    var ds = new DataSet();
                    using (SqlCommand cmd = new SqlCommand(
                        "MSW_SP_LoadIsporukaStanice",
                        conn))
                    {
                        try
                        {
                            conn.Open();
                            cmd.CommandType = CommandType.StoredProcedure;
                            // The procedure receives the range twice. The same start and end
                            // values fill both positional pairs.
                            cmd.Parameters.Add(new SqlParameter("@p__linq__0", startTime));
                            cmd.Parameters.Add(new SqlParameter("@p__linq__1", endTime));
                            cmd.Parameters.Add(new SqlParameter("@p__linq__2", startTime));
                            cmd.Parameters.Add(new SqlParameter("@p__linq__3", endTime));
                            cmd.CommandTimeout = 1200;
                            new SqlDataAdapter()
                                {
                                    SelectCommand = cmd
                                }
                                .Fill(ds);
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            conn.Close();
                        }



                        DataTable dtbl = ds.Tables[0];
                        decimal k51 = 0, k52 = 0, k53 = 0, k54 = 0,
                            k61 = 0, k62 = 0, k63 = 0, k64 = 0, k65 = 0;

                        // All nine coefficients are read in one trip to the UI thread. Any of the
                        // codes missing from KList throws there.
                        Dispatcher.Invoke(() =>
                        {
                            k51 = KList[51].value;
                            k52 = KList[52].value;
                            k53 = KList[53].value;
                            k54 = KList[54].value;

                            k61 = KList[61].value;
                            k62 = KList[62].value;
                            k63 = KList[63].value;
                            k64 = KList[64].value;
                            k65 = KList[65].value;
                        });

                        foreach (DataRow row in dtbl.Rows)
                        {
                            // Column map: 2 time, 3 lines, 4 picks done, 5 picks assigned, 6
                            // documents, 7 mass done, 8 mass assigned. Lines and documents use one
                            // column for both zadato and ispunjeno, so their done and assigned
                            // values are always equal. For example, 85 in column 4 and 100 in
                            // column 5 give picks ispunjeno 85 and zadato 100.
                            retdic.Add(Int16.Parse(row[1].ToString()),
                                new SkupPodataka()
                                {
                                    TipAktivnosti = PTipoviAktivnosti.Ulaganje_robe,
                                    TipTerminala = PTipoviTerminala.MTS,
                                    Naziv = "Prijem robe",
                                    Opis = "Ulaz robe registrovan na čekerskim stanicama",
                                    BrojPikova = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[4].ToString()),
                                        koef_i = k61,
                                        koef_i_p = k51,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString()),
                                        zadato = decimal.Parse(row[5].ToString())
                                    },
                                    Masa = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[7].ToString()),
                                        koef_i = k62,
                                        koef_i_p = k52,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString()),
                                        zadato = decimal.Parse(row[8].ToString())
                                    },
                                    BrojLinija = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[3].ToString()),
                                        koef_i = k63,
                                        koef_i_p = k53,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString()),
                                        zadato = decimal.Parse(row[3].ToString())
                                    },
                                    BrojDokumenata = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[6].ToString()),
                                        koef_i = k64,
                                        koef_i_p = k54,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString()),
                                        zadato = decimal.Parse(row[6].ToString())
                                    }
                                });

                        }
                    }
                }
            });

            return retdic;
        }

        /// <summary>
        /// Mobile receipt, correct quantity. This loader passes two named parameters, like the
        /// station receipt loader.
        /// </summary>
        private async Task<Dictionary<Int16, SkupPodataka>> LoadUlaganjeMobOk(Int16[] acts, DateTime startTime,
            DateTime endTime)
        {
            var retdic = new Dictionary<short, SkupPodataka>();
            await Task.Run(() =>
            {
                using (SqlConnection conn = new SqlConnection(Preferences.SqlConnectionString))
                {
                    var ds = new DataSet();
                    using (SqlCommand cmd = new SqlCommand(
                        "MSW_SP_LoadUlaganjeMobOk",
                        conn))
                    {
                        try
                        {
                            conn.Open();
                            
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Add(new SqlParameter("@PocetnoVreme", startTime));
                            cmd.Parameters.Add(new SqlParameter("@KrajVreme", endTime));
                            cmd.CommandTimeout = 1200;
                            new SqlDataAdapter()
                                {
                                    SelectCommand = cmd
                                }
                                .Fill(ds);
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            conn.Close();
                        }


                        DataTable dtbl = ds.Tables[0];
                        decimal k21 = 0, k22 = 0, k23 = 0, k24 = 0;

                        Dispatcher.Invoke(() =>
                        {
                            k21 = KList[21].value;
                            k22 = KList[22].value;
                            k23 = KList[23].value;
                            k24 = KList[24].value;
                        });

                        foreach (DataRow row in dtbl.Rows)
                        {
                            // Column map: 2 time, 3 lines, 4 documents, 5 picks, 6 mass, the same
                            // layout as the station receipt result. Lines and documents copy their
                            // ispunjeno into zadato, and picks and mass get no zadato.
                            retdic.Add(Int16.Parse(row[1].ToString()),
                                new SkupPodataka()
                                {
                                    TipAktivnosti = PTipoviAktivnosti.Ulaganje_robe,
                                    TipTerminala = PTipoviTerminala.MTS,
                                    Naziv = "Ulaganje robe - tačna količina",
                                    Opis = "Ulaganje robe mobilnim terminalima - tačna količina",
                                    BrojPikova = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[5].ToString()),
                                        koef_i = k21,
                                        koef_i_p = 0,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString())
                                    },
                                    Masa = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[6].ToString()),
                                        koef_i = k22,
                                        koef_i_p = 0,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString())
                                    },
                                    BrojLinija = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[3].ToString()),
                                        koef_i = k23,
                                        koef_i_p = 0,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString()),
                                        zadato = decimal.Parse(row[3].ToString()),
                                    },
                                    BrojDokumenata = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[4].ToString()),
                                        koef_i = k24,
                                        koef_i_p = 0,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString()),
                                        zadato = decimal.Parse(row[4].ToString())
                                    }
                                });
                        }
                    }
                }
            });

            return retdic;
        }

        /// <summary>
        /// Mobile receipt, shortage. This loader passes the range twice under positional names and
        /// uses coefficients 31–34.
        /// </summary>
        private async Task<Dictionary<Int16, SkupPodataka>> LoadUlaganjeMobManjak(Int16[] acts, DateTime startTime,
            DateTime endTime)
        {
            var retdic = new Dictionary<short, SkupPodataka>();
            await Task.Run(() =>
            {
                using (SqlConnection conn = new SqlConnection(Preferences.SqlConnectionString))
                {
                    var ds = new DataSet();
                    using (SqlCommand cmd = new SqlCommand(
                        "MSW_SP_LoadUlaganjeMobManjak",
                        conn))
                    {
                        try
                        {
                            conn.Open();
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Add(new SqlParameter("@p__linq__0", startTime));
                            cmd.Parameters.Add(new SqlParameter("@p__linq__1", endTime));
                            cmd.Parameters.Add(new SqlParameter("@p__linq__2", startTime));
                            cmd.Parameters.Add(new SqlParameter("@p__linq__3", endTime));
                            cmd.CommandTimeout = 1200;
                            new SqlDataAdapter()
                                {
                                    SelectCommand = cmd
                                }
                                .Fill(ds);
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            conn.Close();
                        }



                        DataTable dtbl = ds.Tables[0];
                        decimal k31 = 0, k32 = 0, k33 = 0, k34 = 0;

                        Dispatcher.Invoke(() =>
                        {
                            k31 = KList[31].value;
                            k32 = KList[32].value;
                            k33 = KList[33].value;
                            k34 = KList[34].value;
                        });

                        foreach (DataRow row in dtbl.Rows)
                        {
                            // Column map: 2 time, 3 lines, 4 picks, 5 documents, 6 mass. Columns 4
                            // and 5 swap roles compared with the correct-quantity loader, so the
                            // loaders cannot share one mapping.
                            retdic.Add(Int16.Parse(row[1].ToString()),
                                new SkupPodataka()
                                {
                                    TipAktivnosti = PTipoviAktivnosti.Ulaganje_robe,
                                    TipTerminala = PTipoviTerminala.MTS,
                                    Naziv = "Ulaganje robe - manjak",
                                    Opis = "Ulaganje robe mobilnim terminalima - manjak",
                                    BrojPikova = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[4].ToString()),
                                        koef_i = k31,
                                        koef_i_p = 0,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString())
                                    },
                                    Masa = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[6].ToString()),
                                        koef_i = k32,
                                        koef_i_p = 0,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString())
                                    },
                                    BrojLinija = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[3].ToString()),
                                        koef_i = k33,
                                        koef_i_p = 0,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString()),
                                        zadato = decimal.Parse(row[3].ToString()),
                                    },
                                    BrojDokumenata = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[5].ToString()),
                                        koef_i = k34,
                                        koef_i_p = 0,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString()),
                                        zadato = decimal.Parse(row[5].ToString())
                                    }
                                });
                        }
                    }
                }
            });

            return retdic;
        }

        /// <summary>
        /// Mobile receipt, surplus. It uses the same parameters and column map as the shortage
        /// loader, with coefficients 41–44.
        /// </summary>
        private async Task<Dictionary<Int16, SkupPodataka>> LoadUlaganjeMobVisak(Int16[] acts, DateTime startTime,
            DateTime endTime)
        {
            var retdic = new Dictionary<short, SkupPodataka>();
            await Task.Run(() =>
            {
                using (SqlConnection conn = new SqlConnection(Preferences.SqlConnectionString))
                {
                    var ds = new DataSet();
                    using (SqlCommand cmd = new SqlCommand(
                        "MSW_SP_LoadUlaganjeMobVisak",
                        conn))
                    {
                        try
                        {
                            conn.Open();
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Add(new SqlParameter("@p__linq__0", startTime));
                            cmd.Parameters.Add(new SqlParameter("@p__linq__1", endTime));
                            cmd.Parameters.Add(new SqlParameter("@p__linq__2", startTime));
                            cmd.Parameters.Add(new SqlParameter("@p__linq__3", endTime));
                            cmd.CommandTimeout = 1200;
                            new SqlDataAdapter()
                                {
                                    SelectCommand = cmd
                                }
                                .Fill(ds);
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            conn.Close();
                        }



                        DataTable dtbl = ds.Tables[0];
                        decimal k41 = 0, k42 = 0, k43 = 0, k44 = 0;

                        Dispatcher.Invoke(() =>
                        {
                            k41 = KList[41].value;
                            k42 = KList[42].value;
                            k43 = KList[43].value;
                            k44 = KList[44].value;
                        });


                        foreach (DataRow row in dtbl.Rows)
                        {
                            // Column map: 2 time, 3 lines, 4 picks, 5 documents, 6 mass. Lines and
                            // documents copy their ispunjeno into zadato.
                            retdic.Add(Int16.Parse(row[1].ToString()),
                                new SkupPodataka()
                                {
                                    TipAktivnosti = PTipoviAktivnosti.Ulaganje_robe,
                                    TipTerminala = PTipoviTerminala.MTS,
                                    Naziv = "Ulaganje robe - višak",
                                    Opis = "Ulaganje robe mobilnim terminalima - višak",
                                    BrojPikova = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[4].ToString()),
                                        koef_i = k41,
                                        koef_i_p = 0,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString())
                                    },
                                    Masa = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[6].ToString()),
                                        koef_i = k42,
                                        koef_i_p = 0,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString())
                                    },
                                    BrojLinija = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[3].ToString()),
                                        koef_i = k43,
                                        koef_i_p = 0,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString()),
                                        zadato = decimal.Parse(row[3].ToString()),
                                    },
                                    BrojDokumenata = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[5].ToString()),
                                        koef_i = k44,
                                        koef_i_p = 0,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString()),
                                        zadato = decimal.Parse(row[5].ToString())
                                    }
                                });
                        }
                    }
                }
            });

            return retdic;
        }

        /// <summary>
        /// Mobile dispatch. Parameters and column map match the station dispatch loader. Codes
        /// 71–74 become koef_i_p and codes 81–84 become koef_i.
        /// </summary>
        private async Task<Dictionary<Int16, SkupPodataka>> LoadIsporukaMob(Int16[] acts, DateTime startTime,
            DateTime endTime)
        {
            var retdic = new Dictionary<short, SkupPodataka>();
            await Task.Run(() =>
            {
                using (SqlConnection conn = new SqlConnection(Preferences.SqlConnectionString))
                {
                    var ds = new DataSet();
                    using (SqlCommand cmd = new SqlCommand(
                        "MSW_SP_LoadIsporukaMob",
                        conn))
                    {
                        try
                        {
                            conn.Open();
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Add(new SqlParameter("@p__linq__0",startTime));
                            cmd.Parameters.Add(new SqlParameter("@p__linq__1",endTime));
                            cmd.Parameters.Add(new SqlParameter("@p__linq__2", startTime));
                            cmd.Parameters.Add(new SqlParameter("@p__linq__3", endTime));
                            cmd.CommandTimeout = 1200;
                            new SqlDataAdapter()
                                {
                                    SelectCommand = cmd
                                }
                                .Fill(ds);
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            conn.Close();
                        }



                        DataTable dtbl = ds.Tables[0];
                        decimal k71 = 0, k72 = 0, k73 = 0, k74 = 0,
                            k81 = 0, k82 = 0, k83 = 0, k84 = 0;

                        Dispatcher.Invoke(() =>
                        {
                            k71 = KList[71].value;
                            k72 = KList[72].value;
                            k73 = KList[73].value;
                            k74 = KList[74].value;

                            k81 = KList[81].value;
                            k82 = KList[82].value;
                            k83 = KList[83].value;
                            k84 = KList[84].value;
                        });

                        foreach (DataRow row in dtbl.Rows)
                        {
                            // Column map: 2 time, 3 lines, 4 picks done, 5 picks assigned, 6
                            // documents, 7 mass done, 8 mass assigned. As in the station dispatch
                            // loader, lines and documents take zadato from their own ispunjeno
                            // column.
                            retdic.Add(Int16.Parse(row[1].ToString()),
                                new SkupPodataka()
                                {
                                    TipAktivnosti = PTipoviAktivnosti.Ulaganje_robe,
                                    TipTerminala = PTipoviTerminala.MTS,
                                    Naziv = "Ulaganje robe - višak",
                                    Opis = "Ulaganje robe mobilnim terminalima - višak",
                                    BrojPikova = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[4].ToString()),
                                        koef_i = k81,
                                        koef_i_p = k71,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString()),
                                        zadato = decimal.Parse(row[5].ToString())
                                    },
                                    Masa = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[7].ToString()),
                                        koef_i = k82,
                                        koef_i_p = k72,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString()),
                                        zadato = decimal.Parse(row[8].ToString())
                                    },
                                    BrojLinija = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[3].ToString()),
                                        koef_i = k83,
                                        koef_i_p = k73,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString()),
                                        zadato = decimal.Parse(row[3].ToString()),
                                    },
                                    BrojDokumenata = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[6].ToString()),
                                        koef_i = k84,
                                        koef_i_p = k74,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString()),
                                        zadato = decimal.Parse(row[6].ToString())
                                    }
                                });
                        }
                    }
                }
            });

            return retdic;
        }

        /// <summary>
        /// Mobile inventory. Only the picks part (column 3) and the mass part (column 5) are built,
        /// both with zadato 0 and coefficients 91 and 92. The lines and documents parts stay null,
        /// and LoadData's ?. chains handle that.
        /// </summary>
        private async Task<Dictionary<Int16, SkupPodataka>> LoadPopisMob(Int16[] acts, DateTime startTime,
            DateTime endTime)
        {
            var retdic = new Dictionary<short, SkupPodataka>();
            await Task.Run(() =>
            {
                using (SqlConnection conn = new SqlConnection(Preferences.SqlConnectionString))
                {
                    var ds = new DataSet();
                    using (SqlCommand cmd = new SqlCommand(
                        "MSW_SP_LoadPopisMob",
                        conn))
                    {
                        try
                        {
                            conn.Open();
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Add(new SqlParameter("@p__linq__0", startTime));
                            cmd.Parameters.Add(new SqlParameter("@p__linq__1", endTime));
                            cmd.Parameters.Add(new SqlParameter("@p__linq__2", startTime));
                            cmd.Parameters.Add(new SqlParameter("@p__linq__3", endTime));
                            cmd.CommandTimeout = 1200;
                            new SqlDataAdapter()
                                {
                                    SelectCommand = cmd
                                }
                                .Fill(ds);
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            conn.Close();
                        }



                        DataTable dtbl = ds.Tables[0];
                        decimal k91 = 0, k92 = 0;

                        Dispatcher.Invoke(() =>
                        {
                            k91 = KList[91].value;
                            k92 = KList[92].value;
                        });

                        foreach (DataRow row in dtbl.Rows)
                        {
                            retdic.Add(Int16.Parse(row[1].ToString()),
                                new SkupPodataka()
                                {
                                    TipAktivnosti = PTipoviAktivnosti.Ulaganje_robe,
                                    TipTerminala = PTipoviTerminala.MTS,
                                    Naziv = "Popis Robe",
                                    Opis = "Popis robe mobilnim terminalima",
                                    BrojPikova = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[3].ToString()),
                                        koef_i = k91,
                                        koef_i_p = 0,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString()),
                                        zadato = 0
                                    },
                                    Masa = new PTuple()
                                    {
                                        ispunjeno = decimal.Parse(row[5].ToString()),
                                        koef_i = k92,
                                        koef_i_p = 0,
                                        Naziv = "",
                                        Opis = "",
                                        vreme = long.Parse(row[2].ToString()),
                                        zadato = 0
                                    }
                                });
                        }
                    }
                }
            });

            return retdic;
        }
        
        private async void Performanse_OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        
        /// <summary>
        /// Reloads with the current dates. An exception escaping an async void handler would be
        /// rethrown on the dispatcher, so it is caught here. IsDataLoading is reset and the message
        /// shown, while the partial rows and progress value remain as they were.
        /// </summary>
        private async void OsveziD_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                IsDataLoading = false;
                MessageBox.Show("Došlo je do problema prilikom učitavanja podataka. " + ex.Message);
            }
        }

        /// <summary>
        /// KList already holds the edited values, and the loaders read KList rather than the table.
        /// Saving first means a failed save skips the reload and goes straight to the message.
        /// SaveKList runs synchronously on the UI thread.
        /// </summary>
        private async void OSveziK_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveKList();
                await LoadData();
            }
            catch (Exception ex)
            {
                IsDataLoading = false;
                MessageBox.Show("Došlo je do problema prilikom učitavanja podataka. " + ex.Message);
            }
        }

        /// <summary>
        /// Any edit in a box wired to this handler marks the displayed figures as stale without
        /// reloading.
        /// </summary>
        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            IsRefreshPending = true;
        }


        /// <summary>
        /// Selects the whole text when the box gains focus, so typing replaces the old value. The
        /// as cast yields null for a sender that is not a TextBox, and SelectAll then throws
        /// NullReferenceException.
        /// </summary>
        private void KText_OnGotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            tb.SelectAll();
        }

        /// <summary>
        /// Selects all again after a mouse click, so clicking into the box also leaves the whole
        /// text selected.
        /// </summary>
        private void KText_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            tb.SelectAll();
        }

        private void ContextExcelExport_OnClick(object sender, RoutedEventArgs e)
        {
            IzveziUExcel();
        }

        /// <summary>
        /// Builds the sheet in memory before asking where to save it. Rows 1–2 hold a shared
        /// header. Each operator then takes six rows: a column-name row, the picks, mass, lines and
        /// documents rows, and a totals row. Columns 1–2 hold the id and name, and column 3 and
        /// each block's preceding column hold row labels. Any exception, including a failed save,
        /// ends in a message box.
        /// </summary>
        private void IzveziUExcel()
        {
            try 
            { 
                // The package is disposed when the block ends, so a cancelled file dialog discards
                // the whole workbook.
                using (ExcelPackage excelPackage = new ExcelPackage()) 
                { 
                    var zaglavljeUpisano = false;
                    Color darkGreen = Color.DarkGreen, lightGreen = Color.LightGreen,
                        darkBlue = Color.DarkBlue, lightBlue = Color.LightBlue,
                        darkMagenta = Color.DarkMagenta,lightPink = Color.LightPink;
                    #region Style
                    // Dark styles fill the row-1 group titles, and the light styles below fill the
                    // row-2 block titles. Each call creates a new package, so the style names
                    // never clash with earlier exports.
                    var sUlaganje = excelPackage.Workbook.Styles.CreateNamedStyle("UlaganjeDark");
                    sUlaganje.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    sUlaganje.Style.Font.Color.SetColor(Color.White);
                    sUlaganje.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    sUlaganje.Style.Fill.BackgroundColor.SetColor(darkGreen);

                    var sIsporuka = excelPackage.Workbook.Styles.CreateNamedStyle("IsporukaDark");
                    sIsporuka.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    sIsporuka.Style.Font.Color.SetColor(Color.White);
                    sIsporuka.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    sIsporuka.Style.Fill.BackgroundColor.SetColor(darkBlue);

                    var sPopis = excelPackage.Workbook.Styles.CreateNamedStyle("PopisDark");
                    sPopis.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    sPopis.Style.Font.Color.SetColor(Color.White);
                    sPopis.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    sPopis.Style.Fill.BackgroundColor.SetColor(darkMagenta);

                    var sLUlaganje = excelPackage.Workbook.Styles.CreateNamedStyle("UlaganjeLight");
                    sLUlaganje.Style.Font.Color.SetColor(Color.Black);
                    sLUlaganje.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    sLUlaganje.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    sLUlaganje.Style.Fill.BackgroundColor.SetColor(lightGreen);

                    var sLIsporuka = excelPackage.Workbook.Styles.CreateNamedStyle("IsporukaLight");
                    sLIsporuka.Style.Font.Color.SetColor(Color.Black);
                    sLIsporuka.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    sLIsporuka.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    sLIsporuka.Style.Fill.BackgroundColor.SetColor(lightBlue);

                    var sLPopis = excelPackage.Workbook.Styles.CreateNamedStyle("PopisLight");
                    sLPopis.Style.Font.Color.SetColor(Color.Black);
                    sLPopis.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    sLPopis.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    sLPopis.Style.Fill.BackgroundColor.SetColor(lightPink);

                    #endregion

                    // The index is chosen from the same flag just set, so the lookup always gets
                    // the sheet added on the next line.
                    excelPackage.Compatibility.IsWorksheets1Based = true; 
                    excelPackage.Workbook.Worksheets.Add("Performanse pikera"); 
                    var ews = excelPackage.Workbook.Worksheets[excelPackage.Compatibility.IsWorksheets1Based ? 1 : 0]; ews.Select(); 

                     // The export works on a snapshot list of the current rows.
                     var lItems = KDataList.ToList();

                    // cc is the current row and starts at 3, below the two shared header rows.
                    // pocetnaKolona is the label column, 3, that each data row restarts from.
                    int cc = 3,
                        kolona = 1,
                        pocetnaKolona = 1;
                    // n0 is the start of the block being merged in row 2, n2 the start of the
                    // group merged in row 1, n1 the first data row of the current operator, and p
                    // the column after the last points column.
                    int n0 = 0, n1 = 0, n2 = 0, p = 0;

                    // Collects the seven time cells of an operator's picks row. They are summed
                    // into that operator's Ukupno vremena.
                    List<OfficeOpenXml.ExcelAddress> sumAddresses = new List<OfficeOpenXml.ExcelAddress>();

                    //header
                    using(var rng = ews.Cells[1, kolona, 2, 2])
                    {
                        // Rows 1–2 of columns 1–2 form the gray header above the id and name
                        // columns.
                        rng.Style.Fill.PatternType = ExcelFillStyle.Solid;
                        rng.Style.Fill.BackgroundColor.SetColor(Color.DarkGray);
                        rng.Style.Font.Color.SetColor(Color.Black);
                        rng.Style.HorizontalAlignment =ExcelHorizontalAlignment.Center;
                        rng.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                        rng.Style.WrapText = true;
                    }
                        
                    ews.Cells[2, 1].Value = "uID";
                    ews.Cells[2, 2].Value = "Operater";


                    // Each operator advances cc by six: the first uses rows 3–8, the second rows
                    // 9–14, and so on.
                    foreach (var item in lItems)
                    {
                        sumAddresses.Clear();

                        kolona = 1;
                        // The id and name go only in the operator's column-name row, not in the
                        // four data rows.
                        ews.Cells[cc, kolona].Value = item.uID;
                        ews.Cells[cc, ++kolona].Value = item.operater;

                        
                        // Row labels go in the column just before each activity block. In the data
                        // rows, n0 = ++kolona and the bare ++kolona steps skip exactly these label
                        // columns. The header writers and the data writers must therefore keep the
                        // same widths: five columns for receipt and inventory blocks, nine for
                        // dispatch blocks.
                        GenerisiRowHeadere(ews, cc, ++kolona);

                        pocetnaKolona = kolona;
                        // Column trace for the first operator: receipt blocks at 4–8, 10–14, 16–20
                        // and 22–26, with labels at 9, 15, 21 and 27. Dispatch blocks follow at
                        // 28–36 and 38–46, with labels at 37 and 47. The inventory block sits at
                        // 48–52.
                        for (int i = 0; i < 4; i++)
                        {
                            kolona = GenerisiUS_ColHeadere(ews, cc, ++kolona, (short) (i + 1));
                            GenerisiRowHeadere(ews, cc, ++kolona);
                        }

                        for (int i = 0; i < 2; i++)
                        {
                            // Dispatch headers are labelled with coefficient pairs 5/6 and then
                            // 7/8, matching the KList codes 5x/6x and 7x/8x written in the data
                            // rows.
                            kolona = GenerisiIS_ColHeadere(ews, cc, ++kolona, (short)(i * 2 + 5), (short)(i * 2 + 6));
                            GenerisiRowHeadere(ews, cc, ++kolona);
                        }

                        kolona = GenerisiPS_ColHeadere(ews, cc, ++kolona, 9);

                        kolona = pocetnaKolona;

                        // Moves to the picks row. n1 keeps this row as the top of every SUM range
                        // for this operator.
                        cc++;
                        n1 = cc;
                        // n0 and n2 start at the label column 3, so the first merged titles also
                        // cover that column.
                        n0 = kolona;
                        n2 = kolona;
                        ews.Cells[cc, ++kolona].Value = item.US_brojPikova_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.US_vremeTotal_H;
                        // Only the picks-row time cells are collected. The same time repeats in
                        // the other three rows and would otherwise be counted four times.
                        sumAddresses.Add(ews.Cells[cc, kolona]);

                        ews.Cells[cc, ++kolona].Value = item.US_brojPikova_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[11].value;
                        // Receipt points are fulfilled × coefficient. At this point kolona − 4 is
                        // the Ispunjeno column and kolona − 1 the coefficient cell just written.
                        // The per-hour value is shown but does not enter the formula, e.g. 120
                        // picks with coefficient 1.5 give 180.
                        ews.Cells[cc, ++kolona].Formula = ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;

                        
                        // Rows 1 and 2 are one shared header for the whole sheet, so the merged
                        // group titles are written only while the first operator is processed.
                        // zaglavljeUpisano turns true at the end of that pass. Every operator block
                        // still gets its own row of column names at cc.
                        if (!zaglavljeUpisano)
                        {
                            using (var range = ews.Cells[2, n0, 2, kolona])
                            {
                                range.Merge = true;
                                range.StyleName = sLUlaganje.Name;
                                range.Value = "Prijem robe na stanicama.";
                            }
                        }

                        // The label column that follows a block becomes the start of the next
                        // row-2 merge.
                        n0 = ++kolona;
                        

                        ews.Cells[cc, ++kolona].Value = item.UMOk_brojPikova_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.UMOk_vremeTotal_H;
                        sumAddresses.Add(ews.Cells[cc, kolona]);

                        ews.Cells[cc, ++kolona].Value = item.UMOk_brojPikova_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[21].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;
                        if (!zaglavljeUpisano)
                        {
                                using (var range = ews.Cells[2, n0, 2, kolona])
                            {
                                range.Merge = true;
                                range.StyleName = sLUlaganje.Name;
                                range.Value = "Prijem robe na mobilnim terminalima - ispravno.";
                            }
                        }

                        n0 = ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.UMMo_brojPikova_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.UMMo_vremeTotal_H;
                        sumAddresses.Add(ews.Cells[cc, kolona]);

                        ews.Cells[cc, ++kolona].Value = item.UMMo_brojPikova_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[31].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;
                        if (!zaglavljeUpisano)
                            using (var range = ews.Cells[2, n0, 2, kolona])
                            {
                                range.Merge = true;
                                range.StyleName = sLUlaganje.Name;
                                range.Value = "Prijem robe na mobilnim terminalima - manjak.";
                            }

                        n0 = ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.UMVi_brojPikova_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.UMVi_vremeTotal_H;
                        sumAddresses.Add(ews.Cells[cc, kolona]);

                        ews.Cells[cc, ++kolona].Value = item.UMVi_brojPikova_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[41].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;
                        if (!zaglavljeUpisano)
                        {
                            using (var range = ews.Cells[2, n0, 2, kolona])
                            {
                                range.Merge = true;
                                range.StyleName = sLUlaganje.Name;
                                range.Value = "Prijem robe na mobilnim terminalima - višak.";
                            }
                            using (var rg = ews.Cells[1, n2, 1, kolona])
                            {
                                rg.Merge = true;
                                rg.StyleName = sUlaganje.Name;
                                rg.Value = "Prijem robe";
                            }
                        }

                        // n2 moves here, so the row-1 Isporuka robe title starts at the dispatch
                        // group's first label column.
                        n0 = ++kolona;
                        n2 = kolona;
                        // Dispatch blocks have nine columns: zadato, ispunjeno, percent, time, per
                        // hour, then two coefficient and point pairs.
                        ews.Cells[cc, ++kolona].Value = item.ISTN_brojPikova_zadato;
                        ews.Cells[cc, ++kolona].Value = item.ISTN_brojPikova_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.ISTN_brojPikova_ispProc;
                        ews.Cells[cc, ++kolona].Value = item.ISTN_vremeTotal_H;
                        sumAddresses.Add(ews.Cells[cc, kolona]);

                        ews.Cells[cc, ++kolona].Value = item.ISTN_brojPikova_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[51].value;
                        // In dispatch blocks the first point column multiplies Ispunjeno % (kolona
                        // − 4) by the 5x or 7x coefficient, e.g. 85 × 2 = 170, not the raw
                        // fulfilled count.
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;

                        // The second point column multiplies Ispunjeno by the 6x coefficient.
                        // Seven columns back from it is Ispunjeno: with the point in column 36,
                        // column 29 holds Ispunjeno and column 35 holds K61.
                        ews.Cells[cc, ++kolona].Value = KList[61].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 7].Address + " * " + ews.Cells[cc, kolona - 1].Address;
                        if (!zaglavljeUpisano)
                            using (var range = ews.Cells[2, n0, 2, kolona])
                            {
                                range.Merge = true;
                                range.StyleName = sLIsporuka.Name;
                                range.Value = "Isporuka robe sa stanica";
                            }

                        // Mobile dispatch repeats the station layout one block to the right, using
                        // the 7x and 8x coefficients.
                        n0 = ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_brojPikova_zadato;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_brojPikova_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_brojPikova_ispProc;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_vremeTotal_H;
                        sumAddresses.Add(ews.Cells[cc, kolona]);

                        ews.Cells[cc, ++kolona].Value = item.ISMo_brojPikova_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[71].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;

                        ews.Cells[cc, ++kolona].Value = KList[81].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 7].Address + " * " + ews.Cells[cc, kolona - 1].Address;
                        if (!zaglavljeUpisano)
                        {
                            using (var range = ews.Cells[2, n0, 2, kolona])
                            {
                                range.Merge = true;
                                range.StyleName = sLIsporuka.Name;
                                range.Value = "Isporuka robe sa mobilnih terminala";
                            }
                            using (var rg = ews.Cells[1, n2, 1, kolona])
                            {
                                rg.Merge = true;
                                rg.StyleName = sIsporuka.Name;
                                rg.Value = "Isporuka robe";
                            }
                        }

                        // Inventory is a group of its own, so both n0 and n2 start here.
                        n0 = ++kolona;
                        n2 = kolona;
                        ews.Cells[cc, ++kolona].Value = item.POMo_brojPikova_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.POMo_vremeTotal_H;
                        sumAddresses.Add(ews.Cells[cc, kolona]);

                        ews.Cells[cc, ++kolona].Value = item.POMo_brojPikova_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[91].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;
                        if (!zaglavljeUpisano)
                        {
                            using (var range = ews.Cells[2, n0, 2, kolona])
                            {
                                range.Merge = true;
                                range.StyleName = sLPopis.Name;
                                range.Value = "Popis robe na mobilnim terminalima"; 
                            }
                            using (var rg = ews.Cells[1, n2, 1, kolona])
                            {
                                rg.Merge = true;
                                rg.StyleName = sPopis.Name;
                                rg.Value = "Popis robe";
                            }
                            // The three total columns sit just right of the inventory block, at
                            // 53, 54 and 55 for the shown layout. Only their titles go in rows
                            // 1–2; the values go in each operator's totals row.
                            using (var range = ews.Cells[1, kolona + 1, 2, kolona + 1])
                            {
                                range.Merge = true;
                                range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                                range.Style.Fill.BackgroundColor.SetColor(Color.DarkGray);
                                range.Style.Font.Color.SetColor(Color.Black);
                                range.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                                range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                range.Value = "Ukupno poena";
                                range.Style.WrapText = true;
                            }
                            using (var range = ews.Cells[1, kolona + 2, 2, kolona + 2])
                            {
                                range.Merge = true;
                                range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                                range.Style.Fill.BackgroundColor.SetColor(Color.DarkGray);
                                range.Style.Font.Color.SetColor(Color.Black);
                                range.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                                range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                range.Value = "Ukupno vremena";
                                range.Style.WrapText = true;
                            }
                            using (var range = ews.Cells[1, kolona + 3, 2, kolona + 3])
                            {
                                range.Merge = true;
                                range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                                range.Style.Fill.BackgroundColor.SetColor(Color.DarkGray);
                                range.Style.Font.Color.SetColor(Color.Black);
                                range.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                                range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                range.Value = "Poena po času";
                                range.Style.WrapText = true;
                            }

                            zaglavljeUpisano = true;
                        }

                        // The mass row repeats the picks row's column walk. A bare ++kolona steps
                        // over each label column where the picks row moved n0.
                        kolona = pocetnaKolona;
                        cc++;
                        // No time cell is collected in this row, as the row-label comment above
                        // explains.
                        ews.Cells[cc, ++kolona].Value = item.US_tezina_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.US_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.US_tezina_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[12].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;
                        
                        ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.UMOk_tezina_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.UMOk_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.UMOk_tezina_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[22].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;

                        ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.UMMo_tezina_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.UMMo_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.UMMo_tezina_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[32].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;

                        ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.UMVi_tezina_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.UMVi_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.UMVi_tezina_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[42].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;


                        ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.ISTN_tezina_zadato;
                        ews.Cells[cc, ++kolona].Value = item.ISTN_tezina_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.ISTN_tezina_ispProc;
                        ews.Cells[cc, ++kolona].Value = item.ISTN_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.ISTN_tezina_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[52].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;

                        ews.Cells[cc, ++kolona].Value = KList[62].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 7].Address + " * " + ews.Cells[cc, kolona - 1].Address;


                        ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_tezina_zadato;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_tezina_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_tezina_ispProc;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_tezina_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[72].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;

                        ews.Cells[cc, ++kolona].Value = KList[82].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 7].Address + " * " + ews.Cells[cc, kolona - 1].Address;


                        ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.POMo_tezina_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.POMo_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.POMo_tezina_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[92].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;

                        // Inventory has only picks and mass rows, so its point sum is written now.
                        // It covers rows n1 to the mass row and goes three rows down, into the
                        // totals row. For the first operator this is column 52, rows 4–5, with the
                        // formula in row 8.
                        ews.Cells[cc + 3, kolona].Formula = "SUM(" + new ExcelAddress(n1, kolona, cc, kolona).Address + ")";

                        // p is the first column after the inventory points, which is where Ukupno
                        // poena goes.
                        p = kolona + 1;

                        kolona = pocetnaKolona;
                        cc++;

                        // The lines row has no inventory block and ends after mobile dispatch.
                        ews.Cells[cc, ++kolona].Value = item.US_brojLinija_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.US_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.US_brojLinija_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[13].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;
                        ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.UMOk_brojLinija_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.UMOk_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.UMOk_brojLinija_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[23].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;
                        ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.UMMo_brojLinija_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.UMMo_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.UMMo_brojLinija_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[33].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;
                        ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.UMVi_brojLinija_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.UMVi_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.UMVi_brojLinija_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[43].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;

                        ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.ISTN_brojLinija_zadato;
                        ews.Cells[cc, ++kolona].Value = item.ISTN_brojLinija_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.ISTN_brojLinija_ispProc;
                        ews.Cells[cc, ++kolona].Value = item.ISTN_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.ISTN_brojLinija_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[53].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;

                        ews.Cells[cc, ++kolona].Value = KList[63].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 7].Address + " * " + ews.Cells[cc, kolona - 1].Address;


                        ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_brojLinija_zadato;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_brojLinija_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_brojLinija_ispProc;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_brojLinija_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[73].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;

                        ews.Cells[cc, ++kolona].Value = KList[83].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 7].Address + " * " + ews.Cells[cc, kolona - 1].Address;

                        kolona = pocetnaKolona;
                        cc++;
                        // The documents row closes every block. After each point column, the
                        // totals row below gets a SUM over the four measure rows.
                        ews.Cells[cc, ++kolona].Value = item.US_brojDokumenata_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.US_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.US_brojDokumenata_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[14].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;
                        // Example for the first operator: column 8, rows 4–7, summed into row 8.
                        ews.Cells[cc + 1, kolona].Formula = "SUM(" + new ExcelAddress(n1, kolona, cc, kolona).Address + ")";
                        ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.UMOk_brojDokumenata_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.UMOk_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.UMOk_brojDokumenata_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[24].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;
                        ews.Cells[cc + 1, kolona].Formula = "SUM(" + new ExcelAddress(n1, kolona, cc, kolona).Address + ")";
                        ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.UMMo_brojDokumenata_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.UMMo_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.UMMo_brojDokumenata_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[34].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;
                        ews.Cells[cc + 1, kolona].Formula = "SUM(" + new ExcelAddress(n1, kolona, cc, kolona).Address + ")";
                        ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.UMVi_brojDokumenata_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.UMVi_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.UMVi_brojDokumenata_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[44].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;
                        ews.Cells[cc + 1, kolona].Formula = "SUM(" + new ExcelAddress(n1, kolona, cc, kolona).Address + ")";
                        ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.ISTN_brojDokumenata_zadato;
                        ews.Cells[cc, ++kolona].Value = item.ISTN_brojDokumenata_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.ISTN_brojDokumenata_ispProc;
                        ews.Cells[cc, ++kolona].Value = item.ISTN_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.ISTN_brojDokumenata_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[54].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;
                        ews.Cells[cc + 1, kolona].Formula = "SUM(" + new ExcelAddress(n1, kolona, cc, kolona).Address + ")";

                        // Dispatch blocks have two point columns, and each gets its own SUM in the
                        // totals row.
                        ews.Cells[cc, ++kolona].Value = KList[64].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 7].Address + " * " + ews.Cells[cc, kolona - 1].Address;
                        ews.Cells[cc + 1, kolona].Formula = "SUM(" + new ExcelAddress(n1, kolona, cc, kolona).Address + ")";


                        ++kolona;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_brojDokumenata_zadato;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_brojDokumenata_ispunjeno;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_brojDokumenata_ispProc;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_vremeTotal_H;
                        ews.Cells[cc, ++kolona].Value = item.ISMo_brojDokumenata_poSatu;
                        ews.Cells[cc, ++kolona].Value = KList[74].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 4].Address + " * " + ews.Cells[cc, kolona - 1].Address;
                        ews.Cells[cc + 1, kolona].Formula = "SUM(" + new ExcelAddress(n1, kolona, cc, kolona).Address + ")";

                        ews.Cells[cc, ++kolona].Value = KList[84].value;
                        ews.Cells[cc, ++kolona].Formula =
                            ews.Cells[cc, kolona - 7].Address + " * " + ews.Cells[cc, kolona - 1].Address;
                        ews.Cells[cc + 1, kolona].Formula = "SUM(" + new ExcelAddress(n1, kolona, cc, kolona).Address + ")";

                        // Sums the totals row from the label column to the column before p. Only
                        // the point-column sums hold numbers there, so the result is the
                        // operator's total points.
                        ews.Cells[cc + 1, p].Formula = "SUM(" + new ExcelAddress(cc + 1, pocetnaKolona, cc + 1, p - 1).Address + ")";
                        // Adds the seven picks-row time cells, joined by commas into one SUM.
                        ews.Cells[cc + 1, p + 1].Formula = "SUM(" + string.Join(",", sumAddresses) + ")";
                        // Points per hour: for example, 300 points over 7.5 hours gives 40. A
                        // total time of zero makes Excel show a division error in this cell.
                        ews.Cells[cc + 1, p + 2].Formula = ews.Cells[cc + 1, p].Address + " / " + ews.Cells[cc + 1, p + 1].Address + " ";

                        // n1 keeps the documents row of this operator for the AutoFit range after
                        // the loop. Adding two to cc skips the totals row, landing on the next
                        // operator's column-name row.
                        n1 = cc;
                        cc += 2;
                    }

                    // AutoFit covers rows 3 to the last totals row and columns 1 to p. Both p and
                    // n1 come from the last operator, so with an empty list they keep their
                    // initial zeros and the fit is skipped. Columns p + 1 and p + 2 are outside
                    // the fitted range.
                    if (p > 0)
                        using (var range = ews.Cells[3, 1, n1 + 1, p])
                        {
                            range.AutoFitColumns();
                        }

                    // The dialog opens only after the whole sheet is built. A null result means
                    // nothing is written.
                    System.IO.FileInfo excelFile = SelectFile(); 
                    // SaveAs writes the workbook to the chosen file. A failure such as a file
                    // locked by another program is caught below and shown as a message.
                    if (excelFile != null) 
                        //save our new workbook and we are done! 
                        excelPackage.SaveAs(excelFile); 
                } 
            } 
            catch (Exception ex) 
                { MessageBox.Show("Došlo je do problem prilikom generisanja excel fajla." + ex.Message); } 
        }

        /// <summary>
        /// Returns the chosen file, or null when the dialog is cancelled or the name is empty.
        /// Exceptions are passed on to the caller's catch.
        /// </summary>
        private FileInfo SelectFile()
        {
            FileInfo fInfo = null;
            try
            {
                string filePath = null;

                // A Windows Forms dialog is used inside this WPF control.
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                // CheckFileExists is off so a new file name can be typed. Picking an existing file
                // asks before it is overwritten.
                saveFileDialog.CheckFileExists = false;
                // Only .xlsx is offered, which matches the package format written by SaveAs.
                saveFileDialog.Filter = "Excel fajl|*.xlsx";
                // The dialog opens in the folder set in Preferences.
                saveFileDialog.InitialDirectory = Preferences.dataPath;

                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    filePath = saveFileDialog.FileName;

                    if (!String.IsNullOrEmpty(filePath))
                    {
                        fInfo = new FileInfo(filePath);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return fInfo;
        }


        /// <summary>
        /// Writes the four row labels below row ri in column ci. The assignment inside each index
        /// advances ri, giving rows ri+1 to ri+4 in the same order as the data rows: picks, mass,
        /// lines, documents.
        /// </summary>
        private void GenerisiRowHeadere(ExcelWorksheet ews, int ri, int ci)
        {
            ews.Cells[ri = ri + 1, ci].Value = "Broj pikova";
            ews.Cells[ri = ri + 1, ci].Value = "Težina (kg)";
            ews.Cells[ri = ri + 1, ci].Value = "Broj linija";
            ews.Cells[ri = ri + 1, ci].Value = "Broj dokumenata";
        }

        /// <summary>
        /// Writes the five receipt column names starting at ci and returns the last column used.
        /// For example, ci 4 returns 8. kVal appears in the Koef and Poen titles.
        /// </summary>
        private int GenerisiUS_ColHeadere(ExcelWorksheet ews, int ri, int ci, short kVal)
        {
            ews.Cells[ri, ci].Value = "Ispunjeno";
            ews.Cells[ri, ++ci].Value = "Vreme online";
            ews.Cells[ri, ++ci].Value = "Po satu";
            ews.Cells[ri, ++ci].Value = $"Koef {kVal}";
            ews.Cells[ri, ++ci].Value = $"Poen {kVal}";
            return ci;
        }

        /// <summary>
        /// Writes the nine dispatch column names and returns the last column. For example, ci 28
        /// returns 36. kValP labels the pair applied to Ispunjeno %, and kVal labels the pair
        /// applied to Ispunjeno.
        /// </summary>
        private int GenerisiIS_ColHeadere(ExcelWorksheet ews, int ri, int ci, short kValP, short kVal)
        {
            ews.Cells[ri, ci].Value = "Zadato";
            ews.Cells[ri, ++ci].Value = "Ispunjeno";
            ews.Cells[ri, ++ci].Value = "Ispunjeno %";
            ews.Cells[ri, ++ci].Value = "Vreme online";
            ews.Cells[ri, ++ci].Value = "Po satu";
            ews.Cells[ri, ++ci].Value = $"Koef {kValP}";
            ews.Cells[ri, ++ci].Value = $"Poen {kValP}";
            ews.Cells[ri, ++ci].Value = $"Koef {kVal}";
            ews.Cells[ri, ++ci].Value = $"Poen {kVal}";
            return ci;
        }

        /// <summary>
        /// Writes the five inventory column names, in the same layout as the receipt blocks, and
        /// returns the last column.
        /// </summary>
        private int GenerisiPS_ColHeadere(ExcelWorksheet ews, int ri, int ci, short kVal)
        {
            ews.Cells[ri, ci].Value = "Ispunjeno";
            ews.Cells[ri, ++ci].Value = "Vreme online";
            ews.Cells[ri, ++ci].Value = "Po satu";
            ews.Cells[ri, ++ci].Value = $"Koef {kVal}";
            ews.Cells[ri, ++ci].Value = $"Poen {kVal}";
            return ci;
        }
        /// <summary>
        /// A second entry point to the same export, used by a menu item.
        /// </summary>
        private void IvzeziXlsItem_Click(object sender, RoutedEventArgs e)
        {
            IzveziUExcel();
        }
    }
}

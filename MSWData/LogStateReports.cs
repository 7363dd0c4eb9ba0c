/*
 * Builds two reports from the LogAktivnosti activity log, opening a fresh context from
 * ModelFactory for every load and mapping uIDs to names through Korisnici. PikerStanjeManager sums
 * today's rows per worker into RadnikData, either once through LoadData or repeatedly on a
 * background loop between startRefresh and stopRefresh. It keeps one list instance and swaps its
 * contents in place, so ListaRadnika always returns the same object. PikerActivitySummary filters
 * rows by worker, day range and kind of work, turns them into PikerAktivnost rows with totals, and
 * announces every property as changed after each LoadData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MSWData.DataFactories;

namespace MSWData.LogStateReports
{
    /// <summary>
    /// One worker's activity today, as the Pikeri list shows it. UID is null on the total row.
    /// </summary>
    public class RadnikData
    {
        public short? UID { get; set; }
        public string Ime { get; set; }
        public int BrojDokumenata { get; set; }
        public decimal Kolicina { get; set; }
        public decimal Masa { get; set; }
        public DateTime? PoslednjaAktivnost { get; set; }

        /// <summary>
        /// Compares every field, so the refresh loop's SequenceEqual sees a change in any shown
        /// value, including a later PoslednjaAktivnost.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is RadnikData r && r.UID == UID && r.Ime == Ime && r.BrojDokumenata == BrojDokumenata
                   && r.Kolicina == Kolicina && r.Masa == Masa && r.PoslednjaAktivnost == PoslednjaAktivnost;
        }

        public override int GetHashCode()
        {
            // Uses only UID and Kolicina, which Equals also compares, so rows that are equal
            // always get equal hashes.
            return UID.GetHashCode() ^ Kolicina.GetHashCode();
        }
    }

    /// <summary>
    /// The workers with activity today, read from LogAktivnosti and reloaded on a background loop.
    /// </summary>
    public class PikerStanjeManager : IDisposable
    {
        public enum MODUS_SUMIRANJA
        {
            NE_SUMIRA,
            DA_SUMIRA_I_RADNIKE
        }

        private readonly List<RadnikData> lista = new List<RadnikData>();
        /// <summary>
        /// Set when a loop is started and cleared by stopRefresh; startRefresh checks it so that it
        /// does not start a second loop.
        /// </summary>
        private CancellationTokenSource cts;
        private SynchronizationContext uiContext;

        public event EventHandler noviPodaci;

        public MODUS_SUMIRANJA MetodSumiranja { get; set; } = MODUS_SUMIRANJA.NE_SUMIRA;

        public List<RadnikData> ListaRadnika => lista;

        public TimeSpan RefreshInterval { get; set; } = TimeSpan.FromSeconds(5);

        public void LoadData()
        {
            Zameni(Ucitaj());
        }

        /// <summary>
        /// Reloads on a background loop and raises noviPodaci when the data changed. The list is
        /// changed on the thread that started the refresh, when it has a synchronization context.
        /// </summary>
        public void startRefresh()
        {
            // A second call while a loop runs does nothing; after stopRefresh, a call starts a new
            // loop with the calling thread's current context.
            if (cts != null) return;

            // Captured on the calling thread: from a UI thread this is the dispatcher context, and
            // from a thread pool thread it is null.
            uiContext = SynchronizationContext.Current;
            cts = new CancellationTokenSource();
            var token = cts.Token;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // The wait comes first, so the first reload happens one RefreshInterval
                        // after the start. Cancelling ends the wait with
                        // OperationCanceledException, which is caught below, and the loop then
                        // exits on its condition.
                        await Task.Delay(RefreshInterval, token);
                        var nova = Ucitaj();
                        if (!nova.SequenceEqual(lista))
                        {
                            // Send blocks until Zameni has run on the captured thread, so the list
                            // is complete before noviPodaci fires; the event itself is raised on
                            // the pool thread.
                            if (uiContext != null)
                                uiContext.Send(_ => Zameni(nova), null);
                            else
                                Zameni(nova);

                            noviPodaci?.Invoke(this, EventArgs.Empty);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception e)
                    {
                        // Any other failure is traced, and the loop tries again after the next
                        // interval.
                        System.Diagnostics.Trace.TraceError("Problem prilikom osvežavanja stanja pikera. " + e.Message);
                    }
                }
            }, token);
        }

        public void stopRefresh()
        {
            // Cancels the running loop's token and clears cts so that startRefresh may start
            // again; the old loop ends at its next await or check.
            cts?.Cancel();
            cts = null;
        }

        public void Dispose()
        {
            stopRefresh();
            lista.Clear();
        }

        private void Zameni(List<RadnikData> nova)
        {
            lista.Clear();
            lista.AddRange(nova);
        }

        private List<RadnikData> Ucitaj()
        {
            // Rows count from midnight today by start time, so work begun yesterday and ending
            // today is left out.
            var danas = DateTime.Today;
            using (var ent = ModelFactory.getMSWModel())
            {
                var logovi = ent.LogAktivnosti.Where(l => l.tpocetak >= danas).ToList();
                // All users are read into a map; a uID with no user gets a null Ime, which the
                // ordering puts first.
                var imena = ent.Korisnici.ToDictionary(k => k.uID, k => k.ime);

                var radnici = logovi.GroupBy(l => l.uID)
                    .Select(g => Sumiraj(g, g.Key, imena.TryGetValue(g.Key, out var ime) ? ime : null))
                    .OrderBy(r => r.Ime)
                    .ToList();

                // The total row is added after sorting, so it is always last, and only when there
                // are rows, because Max in Sumiraj throws on an empty set.
                if (MetodSumiranja == MODUS_SUMIRANJA.DA_SUMIRA_I_RADNIKE && logovi.Any())
                {
                    radnici.Add(Sumiraj(logovi, null, "Ukupno"));
                }

                return radnici;
            }
        }

        /// <summary>
        /// Example: rows for documents D1, D1 and D2 give BrojDokumenata 2. An ended row with tkraj
        /// 10:00 and a running row started at 10:30 give PoslednjaAktivnost 10:30, since a running
        /// row counts by its start.
        /// </summary>
        private static RadnikData Sumiraj(IEnumerable<LogAktivnosti> logovi, short? uID, string ime)
        {
            return new RadnikData
            {
                UID = uID,
                Ime = ime,
                BrojDokumenata = logovi.Select(l => l.dokument).Distinct().Count(),
                Kolicina = logovi.Sum(l => l.kolicina),
                Masa = logovi.Sum(l => l.masa),
                PoslednjaAktivnost = logovi.Max(l => l.tkraj ?? l.tpocetak)
            };
        }
    }

    /// <summary>
    /// One row of a worker's activity.
    /// </summary>
    public class PikerAktivnost
    {
        public string Korisnik { get; set; }
        public string Modul { get; set; }
        public string Dokument { get; set; }
        public decimal Kolicina { get; set; }
        public decimal Masa { get; set; }
        public DateTime Pocetak { get; set; }
        public DateTime? Kraj { get; set; }
        /// <summary>
        /// Null while the work runs.
        /// </summary>
        public TimeSpan? Trajanje => Kraj - Pocetak;
    }

    /// <summary>
    /// The activity rows that pass the filters, with their totals. The dates take whole days.
    /// </summary>
    public class PikerActivitySummary : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public short? Filter_UID { get; set; }
        public DateTime? Filter_StartDate { get; set; }
        public DateTime? Filter_EndDate { get; set; }
        /// <summary>
        /// The kind of work; null or empty means all.
        /// </summary>
        public string Filter_Modul { get; set; }

        public List<PikerAktivnost> Aktivnosti { get; private set; } = new List<PikerAktivnost>();
        /// <summary>
        /// The kinds of work to choose from; the first, empty one stands for all.
        /// </summary>
        public List<string> VrsteModula { get; private set; } = new List<string>();
        public short[] Korisnici { get; private set; }
        public string ImeKorisnika { get; private set; }

        public int BrojDokumenata { get; private set; }
        public decimal UkupnoKolicina { get; private set; }
        public decimal UkupnoMasa { get; private set; }
        public TimeSpan UkupnoTrajanje { get; private set; }

        public void LoadData()
        {
            using (var ent = ModelFactory.getMSWModel())
            {
                IQueryable<LogAktivnosti> upit = ent.LogAktivnosti;
                if (Filter_UID.HasValue)
                    upit = upit.Where(l => l.uID == Filter_UID.Value);
                if (Filter_StartDate.HasValue)
                {
                    // The time of day is dropped, so the start day counts from its midnight.
                    var od = Filter_StartDate.Value.Date;
                    upit = upit.Where(l => l.tpocetak >= od);
                }
                if (Filter_EndDate.HasValue)
                {
                    // The end day is kept whole: an end date on day 5 at any hour gives the bound
                    // tpocetak before day 6 at midnight.
                    var doDana = Filter_EndDate.Value.Date.AddDays(1);
                    upit = upit.Where(l => l.tpocetak < doDana);
                }

                // Kinds of work are read before the kind filter is applied, so the list still
                // offers every kind found under the other filters.
                var moduli = upit.Select(l => l.modul).Distinct().OrderBy(m => m).ToList();
                if (!string.IsNullOrEmpty(Filter_Modul))
                    upit = upit.Where(l => l.modul == Filter_Modul);

                var imena = ent.Korisnici.ToDictionary(k => k.uID, k => k.ime);
                var logovi = upit.OrderBy(l => l.tpocetak).ToList();

                // A uID with no user shows as the number itself.
                Aktivnosti = logovi.Select(l => new PikerAktivnost
                {
                    Korisnik = imena.TryGetValue(l.uID, out var ime) ? ime : l.uID.ToString(),
                    Modul = l.modul,
                    Dokument = l.dokument,
                    Kolicina = l.kolicina,
                    Masa = l.masa,
                    Pocetak = l.tpocetak,
                    Kraj = l.tkraj
                }).ToList();

                // The list is replaced only when it changes, so the combo keeps its selection.
                var vrste = new[] { "" }.Concat(moduli).ToList();
                if (!vrste.SequenceEqual(VrsteModula)) VrsteModula = vrste;
                Korisnici = logovi.Select(l => l.uID).Distinct().ToArray();
                // The name shown is the filtered worker's or, without that filter, the one worker
                // found; with several workers or none it is null.
                var uid = Filter_UID ?? (Korisnici.Length == 1 ? Korisnici[0] : (short?)null);
                ImeKorisnika = uid.HasValue && imena.TryGetValue(uid.Value, out var imeKorisnika) ? imeKorisnika : null;

                BrojDokumenata = logovi.Select(l => l.dokument).Distinct().Count();
                UkupnoKolicina = Aktivnosti.Sum(a => a.Kolicina);
                UkupnoMasa = Aktivnosti.Sum(a => a.Masa);
                // Only ended rows add time; running rows add zero.
                UkupnoTrajanje = Aktivnosti.Aggregate(TimeSpan.Zero, (t, a) => t + (a.Trajanje ?? TimeSpan.Zero));
            }

            // An empty property name tells WPF bindings that every property changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}

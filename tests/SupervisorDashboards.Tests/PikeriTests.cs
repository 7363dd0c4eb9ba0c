/*
 * Exercises the picker activity reports over the activity log. PikerActivitySummary loads one
 * filtered history and the totals over it. PikerStanjeManager builds today's per-worker state,
 * with an optional total row, and can poll on a timer, raising noviPodaci only when the log has
 * changed. Every test seeds two users in the constructor and inserts log rows before building a
 * report. The report therefore reads committed data.
 */
using System;
using System.Linq;
using System.Threading;
using MSWData;
using MSWData.LogStateReports;
using Xunit;

namespace SupervisorDashboards.Tests
{
    public class PikeriTests : Baza
    {
        /// <summary>
        /// The base timestamp falls at 08:00, so the date filters below are tested against times
        /// that are not midnight.
        /// </summary>
        private static readonly DateTime Dan = new DateTime(2026, 3, 10, 8, 0, 0);

        /// <summary>
        /// Each row is saved in its own context, so rows inserted between refreshes reach the store
        /// immediately. Mass is always twice the quantity. A negative minute count leaves tkraj
        /// null, marking an activity that is still open.
        /// </summary>
        private static void Unesi(short uID, string modul, string dokument, decimal kolicina, DateTime pocetak, int minuta)
        {
            using (var ent = Model())
            {
                ent.LogAktivnosti.Add(new LogAktivnosti
                {
                    uID = uID, stnID = 1, modul = modul, dokument = dokument, kolicina = kolicina, masa = kolicina * 2,
                    tpocetak = pocetak, tkraj = minuta < 0 ? (DateTime?)null : pocetak.AddMinutes(minuta)
                });
                ent.SaveChanges();
            }
        }

        private readonly short ana, bora;

        /// <summary>
        /// Both users are saved first so the store assigns their uID values, which the tests then
        /// read back from the added entities.
        /// </summary>
        public PikeriTests()
        {
            using (var ent = Model())
            {
                var a = ent.Korisnici.Add(new Korisnici { ime = "Ana", login = "ana" });
                var b = ent.Korisnici.Add(new Korisnici { ime = "Bora", login = "bora" });
                ent.SaveChanges();
                ana = a.uID;
                bora = b.uID;
            }
        }

        [Fact]
        public void PregledRadnikaSamoUOpsegu()
        {
            // Of Ana's rows, the first three fall on the filter's two days, including one at 17:00
            // on the end date, and D9 lies two days past the range. Bora's row is excluded by the
            // user filter.
            Unesi(ana, "Prijem", "D1", 10, Dan, 30);
            Unesi(ana, "Isporuka", "D2", 5, Dan.AddDays(1), 15);
            Unesi(ana, "Prijem", "D1", 1, Dan.AddDays(1).AddHours(9), -1);
            Unesi(ana, "Prijem", "D9", 7, Dan.AddDays(3), 10);
            Unesi(bora, "Prijem", "D3", 4, Dan, 60);

            var ps = new PikerActivitySummary { Filter_UID = ana, Filter_StartDate = Dan.Date, Filter_EndDate = Dan.Date.AddDays(1) };
            ps.LoadData();

            // Rows come back in start-time order. The end date therefore covers the whole of that
            // day and not just its midnight.
            Assert.Equal(new[] { "D1", "D2", "D1" }, ps.Aktivnosti.Select(a => a.Dokument));
            Assert.All(ps.Aktivnosti, a => Assert.Equal("Ana", a.Korisnik));
            Assert.Equal(TimeSpan.FromMinutes(30), ps.Aktivnosti[0].Trajanje);
            // The open activity has no duration. It is left out of the 30 + 15 = 45 minute total
            // but still counts toward quantity, 10 + 5 + 1 = 16, and mass, 32.
            Assert.Null(ps.Aktivnosti[2].Trajanje);
            // D1 appears twice but is counted as one document.
            Assert.Equal(2, ps.BrojDokumenata);
            Assert.Equal(16m, ps.UkupnoKolicina);
            Assert.Equal(32m, ps.UkupnoMasa);
            Assert.Equal(TimeSpan.FromMinutes(45), ps.UkupnoTrajanje);
            Assert.Equal("Ana", ps.ImeKorisnika);
            Assert.Equal(new[] { ana }, ps.Korisnici);
        }

        [Fact]
        public void FilterVrsteRada()
        {
            Unesi(ana, "Prijem", "D1", 10, Dan, 30);
            Unesi(ana, "Isporuka", "D2", 5, Dan, 15);

            var ps = new PikerActivitySummary { Filter_UID = ana, Filter_Modul = "Isporuka" };
            ps.LoadData();

            Assert.Equal(new[] { "D2" }, ps.Aktivnosti.Select(a => a.Dokument));
            // The module choices list every module found in the log, sorted, headed by an empty
            // entry, and they are not narrowed by the module filter.
            Assert.Equal(new[] { "", "Isporuka", "Prijem" }, ps.VrsteModula);
        }

        [Fact]
        public void KorisniciSaJednimIViseRadnika()
        {
            Unesi(ana, "Prijem", "D1", 10, Dan, 30);
            Unesi(bora, "Prijem", "D3", 4, Dan, 60);

            var svi = new PikerActivitySummary();
            svi.LoadData();
            Assert.Equal(new[] { ana, bora }, svi.Korisnici.OrderBy(u => u));
            // With no user filter, no single worker name is reported.
            Assert.Null(svi.ImeKorisnika);

            // A start and end at the same 08:00 still include Bora's row at 08:00 on that day.
            var jedan = new PikerActivitySummary { Filter_StartDate = Dan, Filter_EndDate = Dan, Filter_Modul = "Prijem", Filter_UID = bora };
            jedan.LoadData();
            Assert.Equal(new[] { bora }, jedan.Korisnici);
        }

        [Fact]
        public void StanjePikeraDanasSaZbirom()
        {
            Unesi(ana, "Prijem", "D1", 10, DateTime.Today.AddMinutes(1), 20);
            Unesi(bora, "Prijem", "D3", 4, DateTime.Today.AddMinutes(2), -1);
            // Yesterday's row with quantity 99 must be left out of today's state.
            Unesi(bora, "Prijem", "D0", 99, DateTime.Today.AddDays(-1), 20);

            using (var psm = new PikerStanjeManager { MetodSumiranja = PikerStanjeManager.MODUS_SUMIRANJA.DA_SUMIRA_I_RADNIKE })
            {
                psm.LoadData();

                // Workers come first, followed by the total row, which has a null UID.
                Assert.Equal(new short?[] { ana, bora, null }, psm.ListaRadnika.Select(r => r.UID));
                Assert.Equal(4m, psm.ListaRadnika[1].Kolicina);
                // The total is 10 + 4 = 14 and covers two documents. Bora's open activity still
                // counts.
                Assert.Equal(14m, psm.ListaRadnika[2].Kolicina);
                Assert.Equal(2, psm.ListaRadnika[2].BrojDokumenata);
            }
        }

        [Fact]
        public void NoviPodaciSamoPosleNovogZapisa()
        {
            Unesi(ana, "Prijem", "D1", 10, DateTime.Today.AddMinutes(1), 20);

            using (var signal = new ManualResetEventSlim())
            using (var psm = new PikerStanjeManager { RefreshInterval = TimeSpan.FromMilliseconds(50) })
            {
                psm.LoadData();
                // The handler is attached only after the initial load, so that load cannot set the
                // signal.
                psm.noviPodaci += (s, e) => signal.Set();
                psm.startRefresh();

                // Over about eight polls at 50 ms with no new rows, the event must stay silent.
                Assert.False(signal.Wait(400));

                // Bora's new row changes today's data, so the next poll must raise the event and
                // rebuild the list with two workers.
                Unesi(bora, "Prijem", "D3", 4, DateTime.Today.AddMinutes(3), 5);
                Assert.True(signal.Wait(5000));
                Assert.Equal(2, psm.ListaRadnika.Count);
                psm.stopRefresh();
            }
        }
    }
}

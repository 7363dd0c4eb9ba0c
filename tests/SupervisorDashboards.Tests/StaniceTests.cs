/*
 * Tests station maintenance in StaniceData against seeded data. There are three active stations:
 * the first has one log row, the second two and the third none. Each operation writes to the
 * store, and the tests call LoadStanice again before reading lista. Dokumenti reads the log
 * through its own context, so it reports what was actually saved.
 */
using System;
using System.Linq;
using MSWData;
using MSWData.StaniceData;
using Xunit;

namespace SupervisorDashboards.Tests
{
    public class StaniceTests : Baza
    {
        private readonly StaniceData data = new StaniceData();

        public StaniceTests()
        {
            using (var ent = Model())
            {
                ent.Stanice.Add(new Stanice { nazivStanice = "Ček 1", tipStanice = "STN", aktivna = true });
                ent.Stanice.Add(new Stanice { nazivStanice = "Ček 2", tipStanice = "STN", aktivna = true });
                ent.Stanice.Add(new Stanice { nazivStanice = "Ček 3", tipStanice = "STN", aktivna = true });
                ent.SaveChanges();
                // Station IDs are generated on save, so they are read back ordered by name to
                // attach the log rows.
                var ids = ent.Stanice.OrderBy(s => s.nazivStanice).Select(s => s.stnID).ToList();
                ent.LogAktivnosti.Add(Log(ids[0], "D1"));
                ent.LogAktivnosti.Add(Log(ids[1], "D2"));
                ent.LogAktivnosti.Add(Log(ids[1], "D3"));
                ent.SaveChanges();
            }

            data.LoadStanice();
        }

        private static LogAktivnosti Log(int stnID, string dokument) =>
            new LogAktivnosti { uID = 1, stnID = stnID, modul = "Prijem", dokument = dokument, tpocetak = DateTime.Now };

        private StanicaModel Stanica(string naziv) => data.lista.Single(s => s.nazivStanice == naziv);

        private static string[] Dokumenti(int stnID)
        {
            using (var ent = Model())
                return ent.LogAktivnosti.Where(l => l.stnID == stnID).Select(l => l.dokument).OrderBy(d => d).ToArray();
        }

        [Fact]
        public void ObjedinjenaStanicaPrenosiZapiseINestaje()
        {
            var prva = Stanica("Ček 1");
            var druga = Stanica("Ček 2");

            // Merging moves the first station's log rows onto the second and removes the first.
            // The list afterwards shows only the other two, in name order.
            data.MergeStations(prva, druga);
            data.LoadStanice();

            Assert.Equal(new[] { "Ček 2", "Ček 3" }, data.lista.Select(s => s.nazivStanice));
            Assert.Equal(new[] { "D1", "D2", "D3" }, Dokumenti(druga.stnID));
            Assert.Empty(Dokumenti(prva.stnID));
        }

        [Fact]
        public void StanicaImaZapiseKadaJeLogNavodi()
        {
            // Only a station with log rows reports records, so the third reports none.
            Assert.True(data.CheckStationHasRecords(Stanica("Ček 1")));
            Assert.False(data.CheckStationHasRecords(Stanica("Ček 3")));
        }

        [Fact]
        public void DeaktiviranaIAktiviranaStanicaSeVidiUListi()
        {
            var lista = data.lista;
            data.DeactivateStation(Stanica("Ček 3"));
            data.LoadStanice();
            Assert.False(Stanica("Ček 3").aktivna);
            // Reloading refills the existing list instance rather than replacing it. Bindings held
            // on lista therefore stay current.
            Assert.Same(lista, data.lista);

            data.ActivateStation(Stanica("Ček 3"));
            data.LoadStanice();
            Assert.True(Stanica("Ček 3").aktivna);
        }

        [Fact]
        public void NoviNazivStaniceSeCuva()
        {
            // The call takes the current name alongside the ID. Once the name has changed, passing
            // the old name again throws InvalidOperationException.
            data.ChangeStationsName(Stanica("Ček 3").stnID, "Ček 3", "Rampa");
            data.LoadStanice();

            Assert.Equal(new[] { "Ček 1", "Ček 2", "Rampa" }, data.lista.Select(s => s.nazivStanice));
            Assert.Throws<InvalidOperationException>(() => data.ChangeStationsName(Stanica("Rampa").stnID, "Ček 3", "X"));
        }

        [Fact]
        public void UklonjenaStanicaOstavljaDrugeINjihoveZapise()
        {
            // The station is captured before removal so its ID can still be used to query the log.
            var druga = Stanica("Ček 2");
            data.RemoveStation(Stanica("Ček 3"));
            data.RemoveStation(druga);
            data.LoadStanice();

            Assert.Equal(new[] { "Ček 1" }, data.lista.Select(s => s.nazivStanice));
            Assert.Equal(new[] { "D1" }, Dokumenti(Stanica("Ček 1").stnID));
            // Removing a station leaves its log rows in place under the removed ID.
            Assert.Equal(new[] { "D2", "D3" }, Dokumenti(druga.stnID));
        }
    }
}

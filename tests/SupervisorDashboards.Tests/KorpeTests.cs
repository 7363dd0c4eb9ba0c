/*
 * Tests the basket view models against a test database: joining basket lines with articles and
 * order signalling, detecting changes by row count and version, keyed lookup in KorpeObservable,
 * and reading a customer's declaration type. UnesiKorpe stores articles 10 and 11, order header
 * and signalling 5, and three lines. These are basket 1 with article 10 on order 5, basket 2 with
 * article 11 and no order, and basket 2 with article 10 on order 99, which has no signalling row.
 */
using System;
using System.Linq;
using MSWData;
using MSWData.DataFactories;
using SupervisorDashboards.Korpe;
using SupervisorDashboards.Odrzavanje.Kupci;
using Xunit;

namespace SupervisorDashboards.Tests
{
    public class KorpeTests : Baza
    {
        private static void UnesiKorpe()
        {
            using (var ent = Model())
            {
                ent.Artikli.Add(new Artikli { artID = 10, artikal = "A-10", opis = "Čaše" });
                ent.Artikli.Add(new Artikli { artID = 11, artikal = "A-11", opis = "Tanjiri" });
                ent.PorudzbineHederi.Add(new PorudzbineHederi { pID = 5, brojporudzbine = "P-5" });
                // The header is saved first because the signalling row depends on it through their
                // shared pID.
                ent.SaveChanges();
                ent.PorudzbineSignalling.Add(new PorudzbineSignalling { pID = 5, brojPorudzbine = "P-5", stID = 1 });
                ent.KorpeArtikli.Add(new KorpeArtikli { kpID = 1, artID = 10, pID = 5, kolicina = 3 });
                ent.KorpeArtikli.Add(new KorpeArtikli { kpID = 2, artID = 11, kolicina = 1 });
                ent.KorpeArtikli.Add(new KorpeArtikli { kpID = 2, artID = 10, pID = 99, kolicina = 4 });
                ent.SaveChanges();
            }
        }

        private static KorpeArtikliState Stanje(MSWEntities ent)
        {
            var kp = ent.KorpeArtikli.AsNoTracking().ToList();
            // The state pairs the number of lines with their highest rowversion.
            return new KorpeArtikliState { cnt = kp.Count, ver = kp.Max(i => (SQLRowVersion)i.version) };
        }

        [Fact]
        public void RedoviKorpeDobijajuArtikalIPorudzbinu()
        {
            UnesiKorpe();

            using (var ent = Model())
            {
                var redovi = ModelFactory.getKorpeTrekingModel(ent.KorpeArtikli.ToList(), ent.Artikli.ToList(),
                        ent.PorudzbineSignalling.ToList())
                    .Select(i => new KorpeArtikliModel(i.kp, i.art, i.pr))
                    .OrderBy(i => i.kpID).ThenBy(i => i.artID)
                    .ToList();

                // The basket 2 line with pID 99 finds no signalling row, so its text, order number
                // and pID carry no order.
                Assert.Equal(new[] { "1:10:5", "2:10", "2:11" }, redovi.Select(i => i.ToString()));
                Assert.Equal("Čaše", redovi[0].opis);
                Assert.Equal("P-5", redovi[0].BrojPorudzbine);
                Assert.Null(redovi[1].BrojPorudzbine);
                Assert.Null(redovi[1].pID);
                Assert.Equal("A-11", redovi[2].artikal);
                Assert.NotNull(redovi[2].version);
            }
        }

        [Fact]
        public void StanjeKorpiVidiBrisanjeReda()
        {
            UnesiKorpe();

            using (var ent = Model())
            {
                var pre = Stanje(ent);
                // Two reads with no change in between must give equal states.
                Assert.False(pre != Stanje(ent));

                ent.KorpeArtikli.Remove(ent.KorpeArtikli.First(i => i.artID == 11));
                ent.SaveChanges();

                // Deleting a line lowers the count from 3 to 2, and the state must differ.
                Assert.True(pre != Stanje(ent));
            }
        }

        [Fact]
        public void ListaKorpiNalaziStavkuPoKljucu()
        {
            UnesiKorpe();
            var lista = new KorpeObservable<KorpeArtikliModel>();
            using (var ent = Model())
            {
                foreach (var i in ModelFactory.getKorpeTrekingModel(ent.KorpeArtikli.ToList(), ent.Artikli.ToList(),
                             ent.PorudzbineSignalling.ToList()))
                {
                    lista.Add(new KorpeArtikliModel(i.kp, i.art, i.pr));
                }
            }

            var kljuc = new KorpeArtikliModel(new KorpeArtikli { kpID = 2, artID = 11 }, null);
            // Same basket and article but pID 5 instead of null, so this is a different key and is
            // not found.
            var drugi = new KorpeArtikliModel(new KorpeArtikli { kpID = 2, artID = 11 }, null, new PorudzbineSignalling { pID = 5 });

            Assert.True(lista.ContainsByKey(kljuc));
            Assert.Equal("Tanjiri", lista.getItemByKey(kljuc).opis);
            Assert.False(lista.ContainsByKey(drugi));
            Assert.Null(lista.getItemByKey(drugi));

            lista.Remove(lista.getItemByKey(kljuc));
            Assert.False(lista.ContainsByKey(kljuc));

            lista.updateLabel();
            Assert.StartsWith("Redova: 2, korpi: 2", lista.Label);

            lista.Clear();
            // Clear empties the index too, so even a key that was present before is not found.
            Assert.Null(lista.getItemByKey(new KorpeArtikliModel(new KorpeArtikli { kpID = 1, artID = 10 }, null, new PorudzbineSignalling { pID = 5 })));
        }

        [Fact]
        public void KupacSeCitaSaTipomDeklaracije()
        {
            using (var ent = Model())
            {
                ent.DeklaracijeTipovi.Add(new DeklaracijeTipovi { deklTipID = 2, naziv = "EU", opis = "Izvoz u EU" });
                ent.Kupci.Add(new Kupci { brojKupca = "K1", imeKupca = "Prvi", deklTipID = 2, kodJID = 1, lockUpdates = true });
                ent.Kupci.Add(new Kupci { brojKupca = "K2", imeKupca = "Drugi" });
                ent.SaveChanges();
            }

            // A second context reads the customers back from the database rather than using the
            // objects the first one tracks.
            using (var ent = Model())
            {
                var prvi = (KupciModel)ent.Kupci.Single(k => k.brojKupca == "K1");
                var drugi = (KupciModel)ent.Kupci.Single(k => k.brojKupca == "K2");

                Assert.Equal("EU", prvi.nazivDeklaracije);
                Assert.Equal("Izvoz u EU", prvi.opisDeklaracije);
                Assert.True(prvi.lockUpdates);
                Assert.Equal((short?)1, prvi.kodJID);
                // K2 has no declaration type, so both declaration fields read null.
                Assert.Null(drugi.nazivDeklaracije);
                Assert.Null(drugi.opisDeklaracije);
            }
        }
    }
}

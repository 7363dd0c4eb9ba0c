using System;
using System.Linq;
using BasicUtils;
using MSWData;
using Xunit;

namespace SupervisorDashboards.Tests
{
    public class OsnovaTests : Baza
    {
        [Fact]
        public void EntitetSeCitaSaVerzijomReda()
        {
            using (var ent = Model())
            {
                ent.Artikli.Add(new Artikli { artID = 7, artikal = "A-7", opis = "Kutija" });
                ent.KorpeArtikli.Add(new KorpeArtikli { kpID = 3, artID = 7, kolicina = 2, vreme = DateTime.Today });
                ent.SaveChanges();
            }

            using (var ent = Model())
            {
                var kp = ent.KorpeArtikli.Single();
                Assert.Equal(7, kp.artID);
                Assert.Equal(2, kp.kolicina);
                Assert.NotNull(kp.version);
            }
        }
    }
}

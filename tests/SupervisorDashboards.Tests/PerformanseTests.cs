/*
 * Checks the scoring arithmetic behind the performance grids. PTuple turns raw figures into hours,
 * a rate per hour, points and a fill percentage, and it returns zero wherever a divisor would be
 * zero. SkupPodataka adds up the points of the measures it holds. PDataItem derives points per
 * hour and raises a change notification for the derived value when its inputs change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using MSWData.Performanse;
using SupervisorDashboards.Performanse;
using Xunit;

namespace SupervisorDashboards.Tests
{
    public class PerformanseTests
    {
        [Fact]
        public void PrijemSeBodujePoIspunjenom()
        {
            // 7200 seconds is 2 hours, so the rate is 120 / 2 = 60, and the points are 120 × 1.5 =
            // 180. With no zadato, the percentage and its points stay 0.
            var t = new PTuple { ispunjeno = 120, vreme = 7200, koef_i = 1.5m, koef_i_p = 0 };

            Assert.Equal(2m, t.vremeH);
            Assert.Equal(60m, t.isp_po_satu);
            Assert.Equal(180m, t.poen);
            Assert.Equal(0m, t.ispunjeno_p);
            Assert.Equal(0m, t.poen_p);
        }

        [Fact]
        public void IsporukaSeBodujeIPoProcentuIspunjenja()
        {
            // The fill percentage is 170 / 200 = 0.85. Its points are 0.85 × 100 × 2 = 170, while
            // the plain points are 170 × 0.5 = 85. One hour of time makes the rate equal to
            // ispunjeno.
            var t = new PTuple { zadato = 200, ispunjeno = 170, vreme = 3600, koef_i = 0.5m, koef_i_p = 2 };

            Assert.Equal(0.85m, t.ispunjeno_p);
            Assert.Equal(170m, t.poen_p);
            Assert.Equal(85m, t.poen);
            Assert.Equal(170m, t.isp_po_satu);
        }

        [Fact]
        public void BezVremenaIBezZadatogNemaDeljenja()
        {
            // Zero time and zero zadato give 0 for the hours, the rate and the percentage instead
            // of dividing by zero. The plain points still count: 10 × 1 = 10.
            var t = new PTuple { ispunjeno = 10, zadato = 0, vreme = 0, koef_i = 1, koef_i_p = 3 };

            Assert.Equal(0m, t.vremeH);
            Assert.Equal(0m, t.isp_po_satu);
            Assert.Equal(0m, t.ispunjeno_p);
            Assert.Equal(10m, t.poen);
        }

        [Fact]
        public void ZbirPoenaSabiraSveMere()
        {
            // BrojPikova contributes both its points (85) and its percentage points (170), and
            // Masa contributes 40 × 0.25 = 10. A null measure adds nothing, and an empty set
            // totals 0.
            var skup = new SkupPodataka
            {
                BrojPikova = new PTuple { zadato = 200, ispunjeno = 170, koef_i = 0.5m, koef_i_p = 2 },
                Masa = new PTuple { ispunjeno = 40, koef_i = 0.25m },
                BrojLinija = null
            };

            Assert.Equal(85m + 170m + 10m, skup.zbirPoena);
            Assert.Equal(0m, new SkupPodataka().zbirPoena);
        }

        [Fact]
        public void PoenaPoSatuIzUkupnihVrednosti()
        {
            // 42 points over 7.5 hours gives 5.6 per hour.
            var red = new PDataItem { TotalPoena = 42, TotalVremena = 7.5m };
            Assert.Equal(5.6m, red.PoenaPoSatu);

            // The grid binds through INotifyPropertyChanged, so the rate it shows follows the totals.
            var promene = new List<string>();
            ((INotifyPropertyChanged)red).PropertyChanged += (s, e) => promene.Add(e.PropertyName);
            // Setting only the time total must also announce PoenaPoSatu, and zero time yields 0
            // rather than a division error.
            red.TotalVremena = 0;
            Assert.Contains("PoenaPoSatu", promene);
            Assert.Equal(0m, red.PoenaPoSatu);
        }
    }
}

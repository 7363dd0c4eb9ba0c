/*
 * Tests the receiving-side helpers: value equality of the snapshot that records the pallet tables'
 * highest versions and row counts, and the keyed observable list for direct separation rows, whose
 * doID index has to stay in step with the list as it changes.
 */
using MSWData;
using SupervisorDashboards.Prijem;
using Xunit;

namespace SupervisorDashboards.Tests
{
    public class PrijemTests
    {
        /// <summary>
        /// Every call allocates fresh arrays, so equal results can only come from comparing
        /// contents. The parameters vary one part at a time: the second byte of PS_MaxV, PA_Count
        /// and PT_MaxV.
        /// </summary>
        private static PaleteRedoviVersion Verzija(byte ps, int paCount, byte[] pt = null) => new PaleteRedoviVersion
        {
            PS_MaxV = new byte[] { 0, ps }, PA_MaxV = new byte[] { 0, 1 }, PT_MaxV = pt,
            PS_Count = 3, PA_Count = paCount, PT_Count = 1
        };

        [Fact]
        public void VerzijePaletaSePorede()
        {
            Assert.True(Verzija(5, 2).Equals(Verzija(5, 2)));
            Assert.True(Verzija(5, 2, new byte[] { 7 }).Equals(Verzija(5, 2, new byte[] { 7 })));
            Assert.False(Verzija(5, 2).Equals(Verzija(6, 2)));
            Assert.False(Verzija(5, 2).Equals(Verzija(5, 3)));
            // A null PT_MaxV and a non-null one are unequal.
            Assert.False(Verzija(5, 2).Equals(Verzija(5, 2, new byte[] { 7 })));
            Assert.False(Verzija(5, 2).Equals(null));
        }

        [Fact]
        public void DirektnoOdvajanjeCuvaIndeksPoKljucu()
        {
            var lista = new DirektnoOdvajanjeObservable<DirektnoOdvajanjeModel>();
            var prvi = new DirektnoOdvajanjeModel { doID = 1, artikal = "A" };
            var drugi = new DirektnoOdvajanjeModel { doID = 2, artikal = "B" };
            lista.Add(prvi);
            lista.Add(drugi);

            Assert.Same(drugi, lista.getItemByKey(2));
            Assert.True(lista.ContainsByKey(prvi));

            var zamena = new DirektnoOdvajanjeModel { doID = 2, artikal = "B2" };
            // The replacement keeps the position of the item with the same key, index 1, and the
            // key lookup then returns the new object.
            lista.setItemByKey(zamena);
            Assert.Same(zamena, lista[1]);
            Assert.Same(zamena, lista.getItemByKey(2));

            // Removing by position and clearing must also drop the entries from the key index.
            lista.RemoveAt(0);
            Assert.False(lista.ContainsByKey(1));
            Assert.Null(lista.getItemByKey(1));

            lista.Clear();
            Assert.False(lista.ContainsByKey(2));
        }
    }
}

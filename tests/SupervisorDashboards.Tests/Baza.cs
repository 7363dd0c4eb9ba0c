using Effort.Provider;
using MSWData;
using MSWData.DataFactories;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SupervisorDashboards.Tests
{
    /// <summary>
    /// Empties the tests' database (App.config's MSWEntities, an Effort in-memory database) before
    /// each test.
    /// </summary>
    public abstract class Baza
    {
        protected Baza()
        {
            Preferences.connectionString = "name=MSWEntities";
            using (var ent = ModelFactory.getMSWModel())
            {
                ent.Database.CreateIfNotExists();
                // Effort clears the tables in an order that breaks foreign keys, so the rows that
                // refer to others go first.
                ent.PaleteSkidanja.RemoveRange(ent.PaleteSkidanja);
                ent.PaleteArtikli.RemoveRange(ent.PaleteArtikli);
                ent.KorisniciOvlascenja.RemoveRange(ent.KorisniciOvlascenja);
                ent.Kupci.RemoveRange(ent.Kupci);
                ent.PorudzbineSignalling.RemoveRange(ent.PorudzbineSignalling);
                ent.PorudzbineHederi.RemoveRange(ent.PorudzbineHederi);
                ent.SaveChanges();
                var veza = (EffortConnection)ent.Database.Connection;
                veza.Open();
                veza.DbManager.ClearTables();
            }
        }

        protected static MSWEntities Model() => ModelFactory.getMSWModel();
    }
}

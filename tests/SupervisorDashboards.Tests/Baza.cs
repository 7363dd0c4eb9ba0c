using System;
using Effort.Provider;
using MSWData;
using MSWData.DataFactories;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SupervisorDashboards.Tests
{
    /// <summary>
    /// Gives each test an empty database: the tables of the App.config's MSWEntities are cleared
    /// before the test runs.
    /// </summary>
    public abstract class Baza
    {
        protected Baza()
        {
            Preferences.connectionString = "name=MSWEntities";
            using (var ent = ModelFactory.getMSWModel())
            {
                ent.Database.CreateIfNotExists();
                var conn = (EffortConnection)ent.Database.Connection;
                conn.Open();
                conn.DbManager.ClearTables();
            }
        }

        protected static MSWEntities Model() => ModelFactory.getMSWModel();
    }
}

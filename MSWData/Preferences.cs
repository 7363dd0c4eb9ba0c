using System.Configuration;

namespace MSWData
{
    /// <summary>
    /// The program's settings, read from the appSettings and connectionStrings of App.config.
    /// </summary>
    public static class Preferences
    {
        /// <summary>
        /// The EF connection, by default the connection string named MSWEntities.
        /// </summary>
        public static string connectionString { get; set; } =
            ConfigurationManager.AppSettings["connectionString"] ?? "name=MSWEntities";

        /// <summary>
        /// A plain SQL Server connection string, for the stored procedures.
        /// </summary>
        public static string SqlConnectionString { get; set; } =
            ConfigurationManager.ConnectionStrings["MSWSql"]?.ConnectionString;

        public static string dataPath { get; set; } = ConfigurationManager.AppSettings["dataPath"];

        public static string labelPrinter { get; set; } = ConfigurationManager.AppSettings["labelPrinter"];

        /// <summary>
        /// The login of the user the program runs as.
        /// </summary>
        public static string login { get; set; } = ConfigurationManager.AppSettings["login"];
    }
}

namespace DistributionPlanningAssistant.DWH
{
    using System.Data.Entity;
    using System.Data.SQLite;
    using System.Data.SQLite.EF6;

    // .NET nie czyta sekcji system.data z App.config - fabryki dostawcy SQLite rejestrowane w kodzie
    public class SQLiteConfiguration : DbConfiguration
    {
        public SQLiteConfiguration()
        {
            // Registers both the plain ADO.NET name and the EF6 name, so a connection that names
            // either provider resolves.
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
        }
    }
}

/*
 * Entity Framework context over the connection string named LocalDB, with sets for prices,
 * distances, master data, order data and errors. The parameterless TileManager reaches it through
 * GetContext.
 */
namespace DistributionPlanningAssistant.DWH
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    public partial class LocalDB : DbContext
    {
        public LocalDB()
            : base("name=LocalDB")
        {
        }

        /// <summary>
        /// Throwing UnintentionalCodeFirstException stops EF from building the model from code. The
        /// model must then come from the mapping referenced by the connection string.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<CennikFresh> CennikFreshes { get; set; }
        public virtual DbSet<CennikKM> CennikKMs { get; set; }
        public virtual DbSet<DaneSAP> DaneSAPs { get; set; }
        public virtual DbSet<DistanceMatrix> DistanceMatrices { get; set; }
        public virtual DbSet<GeneralMD> GeneralMDs { get; set; }
        public virtual DbSet<DaneHIP> DaneHIPs { get; set; }
        public virtual DbSet<Errors> Errors { get; set; }
        public virtual DbSet<MD_PLOD> MD_PLOD { get; set; }
        public virtual DbSet<Groupage> Groupages { get; set; }
    }
}

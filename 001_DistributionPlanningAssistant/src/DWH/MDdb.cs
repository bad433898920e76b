/*
 * Entity Framework context over the connection string named MDdb. It has the same sets as LocalDB
 * except DaneSAP, DaneHIP and Errors, and TileManager(bool) uses it for the MD import.
 */
namespace DistributionPlanningAssistant.DWH
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    public partial class MDdb : DbContext
    {
        public MDdb()
            : base("name=MDdb")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<CennikFresh> CennikFreshes { get; set; }
        public virtual DbSet<CennikKM> CennikKMs { get; set; }
        public virtual DbSet<DistanceMatrix> DistanceMatrices { get; set; }
        public virtual DbSet<GeneralMD> GeneralMDs { get; set; }
        public virtual DbSet<MD_PLOD> MD_PLOD { get; set; }
        public virtual DbSet<Groupage> Groupages { get; set; }
    }
}

/*
 * Defines the EF6 context for the warehouse database, with one DbSet per entity class, opened from
 * a connection string or its name. EF builds the model once per context type in OnModelCreating,
 * which sets the table names plus the one relationship and the one key that the attributes and
 * conventions do not express.
 */
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace MSWData
{
    /// <summary>
    /// EF6 model of the warehouse database. Table names are the class names.
    /// </summary>
    public partial class MSWEntities : DbContext
    {
        static MSWEntities()
        {
            // The database exists already; EF neither creates nor checks it.
            Database.SetInitializer<MSWEntities>(null);
        }

        /// <summary>
        /// Takes either a full connection string or the name of one in the configuration file; in
        /// the code here, ModelFactory creates it.
        /// </summary>
        public MSWEntities(string nameOrConnectionString) : base(nameOrConnectionString)
        {
        }

        public virtual DbSet<KorpeArtikli> KorpeArtikli { get; set; }
        public virtual DbSet<Artikli> Artikli { get; set; }
        public virtual DbSet<PorudzbineSignalling> PorudzbineSignalling { get; set; }
        public virtual DbSet<PorudzbineHederi> PorudzbineHederi { get; set; }
        public virtual DbSet<PorudzbineRazmena> PorudzbineRazmena { get; set; }
        public virtual DbSet<PorudzbineGrupe> PorudzbineGrupe { get; set; }
        public virtual DbSet<BarKodovi> BarKodovi { get; set; }
        public virtual DbSet<Kupci> Kupci { get; set; }
        public virtual DbSet<KodoviJezika> KodoviJezika { get; set; }
        public virtual DbSet<DeklaracijeTipovi> DeklaracijeTipovi { get; set; }
        public virtual DbSet<Korisnici> Korisnici { get; set; }
        public virtual DbSet<KorisniciOvlascenja> KorisniciOvlascenja { get; set; }
        public virtual DbSet<KorisniciPrivilegije> KorisniciPrivilegije { get; set; }
        public virtual DbSet<Koeficijenti> Koeficijenti { get; set; }
        public virtual DbSet<Stanice> Stanice { get; set; }
        public virtual DbSet<LogAktivnosti> LogAktivnosti { get; set; }
        public virtual DbSet<PrijemiDobavljaci> PrijemiDobavljaci { get; set; }
        public virtual DbSet<PrijemiHederi> PrijemiHederi { get; set; }
        public virtual DbSet<PrijemiSignalling> PrijemiSignalling { get; set; }
        public virtual DbSet<PrijemiRedovi> PrijemiRedovi { get; set; }
        public virtual DbSet<Palete> Palete { get; set; }
        public virtual DbSet<PaleteArtikli> PaleteArtikli { get; set; }
        public virtual DbSet<PaleteSkidanja> PaleteSkidanja { get; set; }
        public virtual DbSet<DirektnoOdvajanje> DirektnoOdvajanje { get; set; }

        /// <summary>
        /// PorudzbineHederi is the principal of its one-to-one, so a signalling row is the
        /// dependent and needs a header with the same pID, while a header may exist without one.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();

            // Jedan prema jedan: signalni red porudžbine deli ključ pID sa hederom.
            modelBuilder.Entity<PorudzbineHederi>()
                .HasOptional(h => h.PorudzbineSignalling)
                .WithRequired();

            // KorisniciOvlascenja has no [Key] and no ID property EF would pick by convention, so
            // without this line the model could not be built; the pair also lets each user hold
            // each privilege only once.
            modelBuilder.Entity<KorisniciOvlascenja>().HasKey(o => new { o.uID, o.privID });
        }
    }
}

namespace MAMPCore.Model
{
    using System;
    using System.Data.Common;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity;
    using System.Data.Entity.Core.Common;
    using System.Data.Entity.Core.Metadata.Edm;
    using System.Data.Entity.Infrastructure;
    using System.Data.SQLite;
    using System.Data.SQLite.EF6;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Entity Framework 6 context over the per-user SQLite settings database,
    /// |DataDirectory|db\settings.sqlite. The programs set DataDirectory (AppDomain data) to the
    /// current user's folder before the first Model is created.
    /// </summary>
    [DbConfigurationType(typeof(ModelConfiguration))]
    public class Model : DbContext
    {
        static Model()
        {
            Database.SetInitializer(new CreateWhenMissing());
        }

        public Model()
            : base(new SQLiteConnection(GetConnectionString()), true)
        {
        }

        /// <summary>
        /// One row per configuration; Settings.GetActiveConfigurationId names the active one.
        /// </summary>
        public virtual DbSet<AppSettings> AppSettingsData { get; set; }

        // The main app's data: hosts with their aliases, databases and installed extras, the
        // PHP versions and cache modules, the DNS providers, assets and the cache data tables.
        public virtual DbSet<VirtualHosts> VirtualHosts { get; set; }
        public virtual DbSet<VirtualHostServerAlias> VirtualHostServerAlias { get; set; }
        public virtual DbSet<PackageInstalled> PackageInstalled { get; set; }
        public virtual DbSet<Databases> Databases { get; set; }
        public virtual DbSet<DatabasesMapper> DatabasesMapper { get; set; }
        public virtual DbSet<Tables> Tables { get; set; }
        public virtual DbSet<PHPVersion> PHPVersion { get; set; }
        public virtual DbSet<PHPCacheVersions> PHPCacheVersions { get; set; }
        public virtual DbSet<DNSProviders> DNSProviders { get; set; }
        public virtual DbSet<Assets> Assets { get; set; }
        public virtual DbSet<phpcachesdatael> phpcachesdatael { get; set; }
        public virtual DbSet<phpcachesdataelva> phpcachesdataelva { get; set; }

        // The Apache modules and the memcached choices that the main window lists.
        public virtual DbSet<ApacheModule> ApacheModule24 { get; set; }
        public virtual DbSet<memcacheMemoryType> memcacheMemoryTypes { get; set; }
        public virtual DbSet<memcacheLogType> memcacheLogTypes { get; set; }

        /// <summary>
        /// |DataDirectory| expanded here, with the separators of this system, because the SQLite
        /// engine opens the file itself.
        /// </summary>
        public static string GetConnectionString()
        {
            return "data source=" + GetDatabaseFile();
        }

        public static string GetDatabaseFile()
        {
            string path = AppDomain.CurrentDomain.GetData("DataDirectory") + Constants.pathtoCurrentUserSqlLiteDb;
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Ids are the configurations' numbers (Settings.Configurations), not generated.
            modelBuilder.Entity<AppSettings>().ToTable("AppSettings").HasKey(a => a.id);
            modelBuilder.Entity<AppSettings>().Property(a => a.id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            // The app addresses the cache data rows by their id (row 1), not generated either.
            modelBuilder.Entity<phpcachesdatael>().Property(a => a.id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            modelBuilder.Entity<phpcachesdataelva>().Property(a => a.id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);

            // Each table is named as its class; a host's aliases, databases and extras point at it
            // by its id.
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.PluralizingTableNameConvention>();
            modelBuilder.Entity<VirtualHosts>().HasMany(v => v.VirtualHostServerAliases).WithRequired().HasForeignKey(a => a.hostid);
            modelBuilder.Entity<VirtualHosts>().HasMany(v => v.VirtualHostDatabases).WithRequired().HasForeignKey(d => d.virtualhostid);
            modelBuilder.Entity<VirtualHosts>().HasMany(v => v.installedPackages).WithRequired().HasForeignKey(p => p.virtualhostid);
        }

        /// <summary>
        /// The SQLite provider cannot create databases. A user who has none yet (the main app makes
        /// it on its first start) gets an empty one, with a table for each set, so readers find no
        /// rows instead of failing. A database made before a set was added gets its table, and a
        /// table made before a column was added gets the column.
        /// </summary>
        private class CreateWhenMissing : IDatabaseInitializer<Model>
        {
            public void InitializeDatabase(Model context)
            {
                var file = GetDatabaseFile();
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                var workspace = ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace;
                foreach (var set in workspace.GetItems<EntityContainer>(DataSpace.SSpace).SelectMany(c => c.EntitySets))
                {
                    var present = context.Database.SqlQuery<string>("SELECT name FROM pragma_table_info(@p0)", set.Table).ToList();
                    var columns = set.ElementType.Properties.Where(p => !present.Contains(p.Name)).Select(p => Column(p, set.ElementType.KeyMembers.Contains(p))).ToList();
                    if (present.Count == 0)
                    {
                        context.Database.ExecuteSqlCommand("CREATE TABLE \"" + set.Table + "\" (" + string.Join(", ", columns) + ")");
                    }
                    else
                    {
                        columns.ForEach(c => context.Database.ExecuteSqlCommand("ALTER TABLE \"" + set.Table + "\" ADD COLUMN " + c));
                    }
                }
            }

            /// <summary>
            /// A generated key is the table's rowid (INTEGER PRIMARY KEY); a column added to a
            /// table with rows gives them the empty value of its type.
            /// </summary>
            private static string Column(EdmProperty p, bool key)
            {
                string column = "\"" + p.Name + "\" " + p.TypeName;
                if (key)
                {
                    return column.Replace(" int", " INTEGER") + " PRIMARY KEY";
                }
                if (!p.Nullable)
                {
                    column += p.TypeName == "datetime" ? " NOT NULL DEFAULT '0001-01-01 00:00:00'" : " NOT NULL DEFAULT 0";
                }
                return column;
            }
        }
    }

    /// <summary>
    /// Registers the SQLite provider in code, so no program needs it in its .config file.
    /// </summary>
    public class ModelConfiguration : DbConfiguration
    {
        public ModelConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(new FactoryResolver());
        }

        /// <summary>
        /// The .NET Standard build of System.Data.SQLite names no factory for its connections.
        /// </summary>
        private class FactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                return connection is SQLiteConnection ? SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
            }
        }
    }
}

/*
 * Maps three entity sets onto tables and columns of a password-protected SQLite file through EF
 * Core, and links borderos to their songs with a cascading one-to-many key. The static helpers
 * work outside normal context injection. One runs a raw SQL command through a scoped context taken
 * from the RPC service provider. The other two copy the whole database between the main file and a
 * backup file with SQLite's online backup, sharing connection builders that differ only in file
 * path, timeout and pooling.
 */
using Renrozo.Common.Utils.DataAccess.Models;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace Renrozo.Common.Utils.DataAccess
{
    public sealed class DatabaseContext : DbContext
    {
        internal DbSet<BorderoEntity> Borderos { get; set; }
        internal DbSet<SongEntity> Songs { get; set; }
        internal DbSet<PropertyEntity> Properties { get; set; }

        public DatabaseContext(DbContextOptions<DatabaseContext> options) : base(options)
        {
        }

        /// <summary>
        /// Opens nothing itself; callers must open and dispose the returned connection.
        /// DefaultTimeout of 60 makes commands on it wait up to 60 seconds.
        /// </summary>
        public static SqliteConnection InitializeSQLiteConnection()
        {
            SqliteConnectionStringBuilder joConnectionBuilder = new()
            {
                DataSource = PathUtils.DatabaseFilePath,
                DefaultTimeout = 60,
                Password = Constants.TheMightyKey
            };
            return new SqliteConnection(joConnectionBuilder.ToString());

        }
        /// <summary>
        /// Uses the same password as the main connection, so either file can be opened and copied
        /// into the other. With pooling off, closing this connection releases the backup file
        /// rather than parking it in a pool.
        /// </summary>
        private static SqliteConnection InitializeBackupSQLiteConnection()
        {
            SqliteConnectionStringBuilder joConnectionBuilder = new()
            {
                DataSource = PathUtils.DatabaseFileBackupPath,
                Pooling = false,
                Password = Constants.TheMightyKey
            };
            return new SqliteConnection(joConnectionBuilder.ToString());
        }
        /// <summary>
        /// These replacements run for every instance before base configuration, so migrations use
        /// the custom history table handling and SQL generator.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.ReplaceService<IHistoryRepository, Renrozo.Data.Migrations.DateTimeOffsetSqliteMigrationHistoryRepository>();
            optionsBuilder.ReplaceService<IMigrationsSqlGenerator, ClrTypedMigrationsSqlGenerator>();
            base.OnConfiguring(optionsBuilder);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Define our entities...

            // Songs related entity class.
            modelBuilder.Entity<BorderoEntity>().ToTable(Constants.TheBigPicture);

            modelBuilder.Entity<SongEntity>().ToTable(Constants.MightyLittleVariables);

            modelBuilder.Entity<PropertyEntity>().ToTable(Constants.UniverseDefyingConstants);

            // Columns are named as the migrations name them.
            modelBuilder.Entity<BorderoEntity>(e =>
            {
                // All three entities map Id through the same lookup, so their key columns share
                // one name.
                e.Property(b => b.Id).HasColumnName(a.xt.똲뙲());
                e.Property(b => b.BorderoUser).HasColumnName(a.xt.똲똇());
                e.Property(b => b.IsUploaded).HasColumnName(a.xt.똲똞());
                e.Property(b => b.LastModified).HasColumnName(a.xt.똲뙧());
                e.Property(b => b.Name).HasColumnName(a.xt.똲뙱());
                e.Property(b => b.SongsCount).HasColumnName(a.xt.똲뗶());
            });
            modelBuilder.Entity<PropertyEntity>(e =>
            {
                e.Property(p => p.Id).HasColumnName(a.xt.똲뙲());
                // IsRequired makes Key a NOT NULL column in the model; TrackTitle below gets the
                // same treatment.
                e.Property(p => p.Key).IsRequired().HasColumnName(a.xt.똜똏());
                e.Property(p => p.Value).HasColumnName(a.xt.똲똉());
            });
            modelBuilder.Entity<SongEntity>(e =>
            {
                e.Property(s => s.Id).HasColumnName(a.xt.똲뙲());
                e.Property(s => s.BorderoEntityId).HasColumnName(a.xt.똜똷());
                e.Property(s => s.FileName).HasColumnName(a.xt.똜똟());
                e.Property(s => s.SiaeTrackString).HasColumnName(a.xt.똲똼());
                e.Property(s => s.SongInsertType).HasColumnName(a.xt.똜똴());
                e.Property(s => s.TrackArtist).HasColumnName(a.xt.똲똪());
                e.Property(s => s.TrackCompositor).HasColumnName(a.xt.똲똿());
                e.Property(s => s.TrackTitle).IsRequired().HasColumnName(a.xt.똜뙁());
            });

            // Link us up
            modelBuilder.Entity<BorderoEntity>().HasMany(sc => sc.SongList).WithOne().HasForeignKey(sc => (object)sc.BorderoEntityId).OnDelete(DeleteBehavior.Cascade);
        }


        /// <summary>
        /// Returns without doing anything when no service provider is available. The scope and
        /// context are disposed when the method ends.
        /// </summary>
        public static async Task VacuumDatabase()
        {
            IServiceProvider joServiceProvider = RpcHelper.GetServiceProvider();
            if (joServiceProvider == null)
                return;

            using IServiceScope joServiceScope = joServiceProvider.CreateScope();
            await using DatabaseContext joContext = joServiceScope.ServiceProvider.GetRequiredService<DatabaseContext>();

            await joContext.Database.ExecuteSqlRawAsync(Constants.WipingCleaner);

            await joContext.SaveChangesAsync();
        }
        /// <summary>
        /// Returns true only when every step completes; any exception from opening, copying or
        /// closing is swallowed and reported as false.
        /// </summary>
        public static async Task<bool> BackupDatabase()
        {
            try
            {
                SqliteConnection joSource = InitializeSQLiteConnection();
                SqliteConnection joTarget = InitializeBackupSQLiteConnection();

                // Perform async calls
                await joSource.OpenAsync();
                await joTarget.OpenAsync();

                // The actual backup
                joSource.BackupDatabase(joTarget);

                // Close all connections
                await joSource.CloseAsync();
                await joTarget.CloseAsync();
                await joSource.DisposeAsync();
                await joTarget.DisposeAsync();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Mirrors BackupDatabase with the copy direction reversed, and reports failure the same
        /// way.
        /// </summary>
        public static async Task<bool> RestoreBackup()
        {
            try
            {
                // Idle pooled connections still hold the database open; the restore replaces it.
                SqliteConnection.ClearAllPools();
                SqliteConnection joSource = InitializeSQLiteConnection();
                SqliteConnection joTarget = InitializeBackupSQLiteConnection();

                // Perform async calls
                await joSource.OpenAsync();
                await joTarget.OpenAsync();

                // The actual restore
                joTarget.BackupDatabase(joSource);

                // Close all connections
                await joSource.CloseAsync();
                await joTarget.CloseAsync();
                await joSource.DisposeAsync();
                await joTarget.DisposeAsync();

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}

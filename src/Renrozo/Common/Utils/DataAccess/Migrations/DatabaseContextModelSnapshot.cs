using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Renrozo.Common.Utils.DataAccess.Migrations;

[DbContext(typeof(DatabaseContext))]
partial class DatabaseContextModelSnapshot : ModelSnapshot
{
    /// <summary>
    /// Migrations compare the current model against this snapshot to work out schema changes, so it
    /// must match the entity classes and is not edited by hand.
    /// </summary>
    protected override void BuildModel(ModelBuilder modelBuilder)
    {
        modelBuilder.HasAnnotation("ProductVersion", "9.0.12");

        // UserModel is configured before LobbySongModel because songs reference users through a
        // required foreign key.
        modelBuilder.Entity("Renrozo.Common.Models.EntityModels.UserModel", e =>
        {
            // Integer keys with ValueGeneratedOnAdd become SQLite autoincrementing row ids despite
            // the Guid name.
            e.Property<int>("Guid").ValueGeneratedOnAdd().HasColumnType("INTEGER");

            e.Property<string>("EmailAddress").HasColumnType("TEXT");

            // Booleans map to SQLite INTEGER as 0 or 1.
            e.Property<bool>("IsAdmin").HasColumnType("INTEGER");

            // SQLite has no native date type, so the expiry is stored as text; its offset is kept
            // separately in TokenExpiryUtcOffset.
            e.Property<DateTime>("TokenExpiry").HasColumnType("TEXT");

            e.Property<string>("TokenExpiryUtcOffset").HasColumnType("TEXT");

            e.Property<int>("UserGroup").HasColumnType("INTEGER");

            e.HasKey("Guid");

            e.ToTable("User", (string)null);
        });

        modelBuilder.Entity("Renrozo.Common.Models.EntityModels.LobbyCategoryModel", e =>
        {
            e.Property<int>("Guid").ValueGeneratedOnAdd().HasColumnType("INTEGER");

            e.Property<string>("CategoryLabel").HasColumnType("TEXT");

            e.Property<string>("MimeType").HasColumnType("TEXT");

            e.HasKey("Guid");

            e.ToTable("LobbyCategory", (string)null);
        });

        modelBuilder.Entity("Renrozo.Common.Models.EntityModels.LobbySongModel", e =>
        {
            e.Property<int>("Guid").ValueGeneratedOnAdd().HasColumnType("INTEGER");

            e.Property<string>("Artist").HasColumnType("TEXT");

            // Indexed below so that looking up and cascading deletes by uploader avoids a full
            // scan.
            e.Property<int>("UploadedByUserGuid").HasColumnType("INTEGER");

            e.Property<string>("PasswordedArchive").HasColumnType("TEXT");

            e.Property<string>("ServerFileChecksum").HasColumnType("TEXT");

            e.Property<string>("ServerFileName").HasColumnType("TEXT");

            // No relationship is configured for this column, so the database does not enforce that
            // the category exists.
            e.Property<int>("LobbyCategoryGuid").HasColumnType("INTEGER");

            e.Property<string>("ServerFilePath").HasColumnType("TEXT");

            e.Property<string>("Title").HasColumnType("TEXT");

            e.Property<string>("ZipCryptoPassword").HasColumnType("TEXT");

            e.HasKey("Guid");

            e.HasIndex("UploadedByUserGuid");

            e.ToTable("LobbySong", (string)null);
        });

        modelBuilder.Entity("Renrozo.Common.Models.EntityModels.LobbySongModel", e =>
        {
            // Deleting a user cascades and removes every song that user uploaded; a song cannot
            // exist without an uploader.
            e.HasOne("Renrozo.Common.Models.EntityModels.UserModel", null)
                .WithMany("UploadedLobbySongs")
                .HasForeignKey("UploadedByUserGuid")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();
        });

        // Navigation settings run after both entities are declared, letting UploadedLobbySongs
        // bind to the relationship above.
        modelBuilder.Entity("Renrozo.Common.Models.EntityModels.UserModel", e =>
        {
            e.Navigation("UploadedLobbySongs");
        });
    }
}

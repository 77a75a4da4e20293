/*
 * Records the schema EF Core expects: three tables for borderos, key/value properties and songs,
 * each keyed by a database-generated integer Id, plus a required one-to-many link from each song
 * to its bordero. EF Core compares the current model against this snapshot when a migration is
 * added, so the two must agree. Entity and property names are literal strings, while most column
 * names come from method calls.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Renrozo.Common.Utils.DataAccess.Migrations;

[DbContext(typeof(DatabaseContext))]
partial class DatabaseContextModelSnapshot : ModelSnapshot
{
    protected override void BuildModel(ModelBuilder modelBuilder)
    {
        modelBuilder.HasAnnotation("ProductVersion", "10.0.15");

        modelBuilder.Entity("Renrozo.Common.Utils.DataAccess.Models.BorderoEntity", e =>
        {
            e.Property<int>("Id").ValueGeneratedOnAdd().HasColumnName(a.xt.똲뙲());
            e.Property<string>("BorderoUser").HasColumnName(a.xt.똲똇());
            e.Property<bool>("IsUploaded").HasColumnName(a.xt.똲똞());
            e.Property<DateTime>("LastModified").HasColumnName(a.xt.똲뙧());
            e.Property<string>("Name").HasColumnName(a.xt.똲뙱());
            e.Property<int>("SongsCount").HasColumnName(a.xt.똲뗶());
            e.HasKey("Id");
            e.ToTable(a.xt.똜뙑());
        });

        modelBuilder.Entity("Renrozo.Common.Utils.DataAccess.Models.PropertyEntity", e =>
        {
            e.Property<int>("Id").ValueGeneratedOnAdd().HasColumnName(a.xt.똲뙲());
            e.Property<string>("Key").IsRequired().HasColumnName(a.xt.똜똏());
            e.Property<string>("Value").HasColumnName(a.xt.똲똉());
            e.HasKey("Id");
            e.ToTable(a.xt.똜똳());
        });

        modelBuilder.Entity("Renrozo.Common.Utils.DataAccess.Models.SongEntity", e =>
        {
            e.Property<int>("Id").ValueGeneratedOnAdd().HasColumnName(a.xt.똲뙲());
            // AppleMusicUrl and CoverImage set no column name, so by convention they map to
            // columns named after the properties.
            e.Property<string>("AppleMusicUrl");
            e.Property<int>("BorderoEntityId").HasColumnName(a.xt.똜똷());
            e.Property<string>("CoverImage");
            e.Property<string>("FileName").HasColumnName(a.xt.똜똟());
            e.Property<string>("SiaeTrackString").HasColumnName(a.xt.똲똼());
            e.Property<int>("SongInsertType").HasColumnName(a.xt.똜똴());
            e.Property<string>("TrackArtist").HasColumnName(a.xt.똲똪());
            e.Property<string>("TrackCompositor").HasColumnName(a.xt.똲똿());
            // TrackTitle is the one required song column; every other song string may be null.
            e.Property<string>("TrackTitle").IsRequired().HasColumnName(a.xt.똜뙁());
            e.HasKey("Id");
            // Indexes the foreign key so that finding the songs of one bordero does not need a
            // full table scan.
            e.HasIndex("BorderoEntityId");
            e.ToTable(a.xt.똜똎());
        });

        // A second Entity call with the same name returns the same entity builder, so the
        // relationship is added to the song configuration above.
        modelBuilder.Entity("Renrozo.Common.Utils.DataAccess.Models.SongEntity", e =>
        {
            // Passing null as the navigation means a song has no reference back to its bordero.
            // Cascade delete removes a bordero's songs along with it, and IsRequired ties every
            // song to exactly one bordero.
            e.HasOne("Renrozo.Common.Utils.DataAccess.Models.BorderoEntity", null)
                .WithMany("SongList")
                .HasForeignKey("BorderoEntityId")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();
        });

        modelBuilder.Entity("Renrozo.Common.Utils.DataAccess.Models.BorderoEntity", e =>
        {
            e.Navigation("SongList");
        });
    }
}

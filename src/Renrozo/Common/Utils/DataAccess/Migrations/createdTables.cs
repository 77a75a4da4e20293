/*
 * Builds the first schema: three tables, each keyed by an autoincrement integer Id. The song rows
 * point at a bordero row through a nullable foreign key that has an index on it. Down drops the
 * tables in reverse dependency order. Its Migration id has the earliest timestamp of these
 * migrations, so EF Core applies it before the one that adds song columns.
 */
using System;
using Renrozo.Common.Utils.DataAccess;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Renrozo.Common.Utils.DataAccess.Migrations
{
    /// <summary>
    /// Creates the borderos, their songs and the settings, named as the later migrations name them.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20220101000000_createdTables")]
    public class createdTables : Migration
    {
        protected override void Up(MigrationBuilder e)
        {
            // This table is created before the song table, whose foreign key references it.
            e.CreateTable(
                name: a.xt.똜뙑(),
                columns: table => new
                {
                    Id = table.Column<int>(name: a.xt.똲뙲(), type: a.xt.똜똖(), nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    BorderoUser = table.Column<string>(name: a.xt.똲똇(), type: a.xt.똜똗(), nullable: true),
                    IsUploaded = table.Column<bool>(name: a.xt.똲똞(), type: a.xt.똜똖(), nullable: false),
                    LastModified = table.Column<DateTime>(name: a.xt.똲뙧(), type: a.xt.똜똗(), nullable: false),
                    Name = table.Column<string>(name: a.xt.똲뙱(), type: a.xt.똜똗(), nullable: true),
                    SongsCount = table.Column<int>(name: a.xt.똲뗶(), type: a.xt.똜똖(), nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_" + a.xt.똜뙑(), x => x.Id));

            // A key/value table with no link to the other two; Key is required and Value may be
            // null.
            e.CreateTable(
                name: a.xt.똜똳(),
                columns: table => new
                {
                    Id = table.Column<int>(name: a.xt.똲뙲(), type: a.xt.똜똖(), nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Key = table.Column<string>(name: a.xt.똜똏(), type: a.xt.똜똗(), nullable: false),
                    Value = table.Column<string>(name: a.xt.똲똉(), type: a.xt.똜똗(), nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_" + a.xt.똜똳(), x => x.Id));

            // BorderoEntityId is nullable, so a song row may belong to one bordero or to none.
            e.CreateTable(
                name: a.xt.똜똎(),
                columns: table => new
                {
                    Id = table.Column<int>(name: a.xt.똲뙲(), type: a.xt.똜똖(), nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    BorderoEntityId = table.Column<int>(name: a.xt.똜똷(), type: a.xt.똜똖(), nullable: true),
                    SiaeTrackString = table.Column<string>(name: a.xt.똲똼(), type: a.xt.똜똗(), nullable: true),
                    TrackArtist = table.Column<string>(name: a.xt.똲똪(), type: a.xt.똜똗(), nullable: true),
                    TrackCompositor = table.Column<string>(name: a.xt.똲똿(), type: a.xt.똜똗(), nullable: true),
                    TrackTitle = table.Column<string>(name: a.xt.똜뙁(), type: a.xt.똜똗(), nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_" + a.xt.똜똎(), x => x.Id);
                    // With Cascade, deleting a bordero row also deletes the song rows whose
                    // BorderoEntityId points at it.
                    table.ForeignKey(
                        name: "FK_" + a.xt.똜똎() + "_" + a.xt.똜뙑(),
                        column: x => x.BorderoEntityId,
                        principalTable: a.xt.똜뙑(),
                        principalColumn: a.xt.똲뙲(),
                        onDelete: ReferentialAction.Cascade);
                });

            // An index on the foreign-key column, so finding a bordero's songs and the cascade
            // delete need no full table scan.
            e.CreateIndex(
                name: "IX_" + a.xt.똜똎() + "_" + a.xt.똜똷(),
                table: a.xt.똜똎(),
                column: a.xt.똜똷());
        }

        protected override void Down(MigrationBuilder e)
        {
            // Song rows are dropped first because they reference the bordero table; the settings
            // table could be dropped at any point.
            e.DropTable(name: a.xt.똜똎());
            e.DropTable(name: a.xt.똜똳());
            e.DropTable(name: a.xt.똜뙑());
        }
    }
}

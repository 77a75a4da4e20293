/*
 * Adds two nullable string columns to the table that createdTables builds for songs, and drops
 * them again on rollback. The timestamp in its Migration id sorts after createdTables, so EF Core
 * applies it later.
 */
using Renrozo.Common.Utils.DataAccess;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Renrozo.Common.Utils.DataAccess.Migrations
{
    /// <summary>
    /// Adds the two song columns that the context maps and the earlier migrations lack.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20261213000000_addedCoverImageAndAppleMusicUrlInSongs")]
    public class addedCoverImageAndAppleMusicUrlInSongs : Migration
    {
        protected override void Up(MigrationBuilder e)
        {
            // Nullable, so rows already in the table need no value when the column is added.
            e.AddColumn<string>(name: "CoverImage", table: a.xt.똜똎(), type: a.xt.똜똗(), nullable: true);
            e.AddColumn<string>(name: "AppleMusicUrl", table: a.xt.똜똎(), type: a.xt.똜똗(), nullable: true);
        }

        protected override void Down(MigrationBuilder e)
        {
            e.DropColumn(name: "CoverImage", table: a.xt.똜똎());
            e.DropColumn(name: "AppleMusicUrl", table: a.xt.똜똎());
        }
    }
}

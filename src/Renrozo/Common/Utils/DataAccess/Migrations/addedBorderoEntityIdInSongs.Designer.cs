using System;
using Renrozo.Common.Utils.DataAccess;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Renrozo.Common.Utils.DataAccess.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20220219124357_addedBorderoEntityIdInSongs")]
    public class addedBorderoEntityIdInSongs : Migration
    {
        protected override void BuildTargetModel(ModelBuilder e)
        {
            #pragma warning disable 612, 618
            e.HasAnnotation(a.xt.똜뗽(), a.xt.똜똬());

            e.Entity(a.xt.똜뙤(), e =>
                {
                    e.Property<int>(a.xt.똲뙲())
                        .ValueGeneratedOnAdd()
                        .HasColumnType(a.xt.똜똖());

                    e.Property<string>(a.xt.똲똇())
                        .HasColumnType(a.xt.똜똗());

                    e.Property<bool>(a.xt.똲똞())
                        .HasColumnType(a.xt.똜똖());

                    e.Property<DateTime>(a.xt.똲뙧())
                        .HasColumnType(a.xt.똜똗());

                    e.Property<string>(a.xt.똲뙱())
                        .HasColumnType(a.xt.똜똗());

                    e.Property<int>(a.xt.똲뗶())
                        .HasColumnType(a.xt.똜똖());

                    e.HasKey(a.xt.똲뙲());

                    e.ToTable(a.xt.똜뙑());
                });

            e.Entity(a.xt.똜똽(), e =>
                {
                    e.Property<int>(a.xt.똲뙲())
                        .ValueGeneratedOnAdd()
                        .HasColumnType(a.xt.똜똖());

                    e.Property<string>(a.xt.똜똏())
                        .IsRequired()
                        .HasColumnType(a.xt.똜똗());

                    e.Property<string>(a.xt.똲똉())
                        .HasColumnType(a.xt.똜똗());

                    e.HasKey(a.xt.똲뙲());

                    e.ToTable(a.xt.똜똳());
                });

            e.Entity(a.xt.똜뙚(), e =>
                {
                    e.Property<int>(a.xt.똲뙲())
                        .ValueGeneratedOnAdd()
                        .HasColumnType(a.xt.똜똖());

                    e.Property<int>(a.xt.똜똷())
                        .HasColumnType(a.xt.똜똖());

                    e.Property<string>(a.xt.똲똼())
                        .HasColumnType(a.xt.똜똗());

                    e.Property<string>(a.xt.똲똪())
                        .HasColumnType(a.xt.똜똗());

                    e.Property<string>(a.xt.똲똿())
                        .HasColumnType(a.xt.똜똗());

                    e.Property<string>(a.xt.똜뙁())
                        .IsRequired()
                        .HasColumnType(a.xt.똜똗());

                    e.HasKey(a.xt.똲뙲());

                    e.HasIndex(a.xt.똜똷());

                    e.ToTable(a.xt.똜똎());
                });

            e.Entity(a.xt.똜뙚(), e =>
                {
                    e.HasOne(a.xt.똜뙤())
                        .WithMany(a.xt.똲뙪())
                        .HasForeignKey(a.xt.똜똷())
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            e.Entity(a.xt.똜뙤(), e =>
                {
                    e.Navigation(a.xt.똲뙪());
                });
            #pragma warning restore 612, 618
        }

        protected override void Up(MigrationBuilder e)
        {
            e.AlterColumn<int>(
                name: a.xt.똜똷(),
                table: a.xt.똜똎(),
                type: a.xt.똜똖(),
                nullable: false,
                defaultValue: 0,
                oldClrType: typeof(int),
                oldType: a.xt.똜똖(),
                oldNullable: true);
        }

        protected override void Down(MigrationBuilder e)
        {
            e.AlterColumn<int>(
                name: a.xt.똜똷(),
                table: a.xt.똜똎(),
                type: a.xt.똜똖(),
                nullable: true,
                oldClrType: typeof(int),
                oldType: a.xt.똜똖());
        }
    }
}

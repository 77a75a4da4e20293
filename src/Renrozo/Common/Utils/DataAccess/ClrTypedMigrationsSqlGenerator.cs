using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Sqlite.Migrations.Internal;

namespace Renrozo.Common.Utils.DataAccess;

/// <summary>
/// Writes each column of a migration with the SQLite type of its CLR type. The migrations name their
/// column types through a.xt, whose stand-in gives names that SQLite would not read as INTEGER or
/// TEXT (an integer key must be declared INTEGER to be the row id).
/// </summary>
public class ClrTypedMigrationsSqlGenerator(MigrationsSqlGeneratorDependencies dependencies, IRelationalAnnotationProvider annotations)
    : SqliteMigrationsSqlGenerator(dependencies, annotations)
{
    protected override string? GetColumnType(string? schema, string tableName, string name, ColumnOperation operation, IModel? model)
    {
        // A table rebuilt by a migration gives no CLR type: the column of its target model does.
        var clrType = operation.ClrType ?? model?.GetRelationalModel().Tables.SelectMany(t => t.Columns)
            .FirstOrDefault(c => c.Name == name && c.StoreType == operation.ColumnType)?.ProviderClrType;
        return clrType == null ? operation.ColumnType : Dependencies.TypeMappingSource.FindMapping(clrType)?.StoreType;
    }

    protected override void ColumnDefinition(string? schema, string table, string name, ColumnOperation operation, IModel? model, MigrationCommandListBuilder builder)
    {
        operation.ColumnType = GetColumnType(schema, table, name, operation, model);
        base.ColumnDefinition(schema, table, name, operation, model, builder);
    }
}

/*
 * Applies pending Entity Framework migrations to the database through a scoped context taken from
 * the shared service provider.
 */
using System;
using System.Threading.Tasks;
using Renrozo.Common.Utils.DataAccess;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Renrozo;

public class DatabaseMigrator
{
    public static Task MigrateAsync()
        => RunMigrationAsync();

    private static async Task RunMigrationAsync()
    {
        using var scope = RpcHelper.GetServiceProvider()?.CreateScope();
        // With no service provider there is no scope, so the migration is skipped silently.
        if (scope == null)
            return;
        await using var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        await context.Database.MigrateAsync();
        await context.SaveChangesAsync();
    }
}

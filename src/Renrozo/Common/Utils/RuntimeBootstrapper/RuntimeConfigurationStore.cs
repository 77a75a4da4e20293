/*
 * Reads and writes key/value settings rows in the database's Properties set through static
 * methods. Each method asks RpcHelper for a service provider and does nothing, or returns null,
 * when there is none. Otherwise it opens its own DI scope and resolves a DatabaseContext that is
 * disposed when the call ends. No state is kept between calls apart from the database, so the
 * methods need no particular call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Renrozo.Common.Utils.DataAccess;
using Renrozo.Common.Utils.DataAccess.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Models;

namespace Renrozo.Common.Utils.RuntimeBootstrapper;

public class RuntimeConfigurationStore
{
    public static async Task RemovePropertyAsync(string key)
    {
        IServiceProvider? serviceProvider = RpcHelper.GetServiceProvider();
        if (serviceProvider == null)
            return;
        using IServiceScope serviceScope = serviceProvider.CreateScope();

        await using var dbContext = serviceScope.ServiceProvider.GetRequiredService<DatabaseContext>();
        // SingleOrDefaultAsync throws InvalidOperationException when more than one row has this
        // key, and this method does not catch it.
        PropertyEntity? entity = await dbContext.Properties.SingleOrDefaultAsync(p => p.Key.Equals(key));
        // ExecuteDeleteAsync deletes in the database directly, so no SaveChangesAsync call is
        // needed.
        if (entity != null)
            await dbContext.Properties.Where(p => p.Id == entity.Id).ExecuteDeleteAsync();
    }
    
    public static async Task SetPropertyAsync(string key, string value)
    {
        IServiceProvider? serviceProvider = RpcHelper.GetServiceProvider();
        if (serviceProvider == null)
            return;
        using IServiceScope serviceScope = serviceProvider.CreateScope();

        await using var dbContext = serviceScope.ServiceProvider.GetRequiredService<DatabaseContext>();
        PropertyEntity? entity;
        try
        {
            // When duplicate rows share the key, SingleOrDefaultAsync throws
            // InvalidOperationException, which sends control into the catch below.
            entity = await dbContext.Properties.SingleOrDefaultAsync(p => p.Key.Equals(key));
        }
        catch (InvalidOperationException)
        {
            // Loads every row with the key, removes all but the first one and reuses that one as
            // the row to update.
            List<PropertyEntity> duplicates = await dbContext.Properties.Where(p => p.Key.Equals(key)).ToListAsync();
            dbContext.Properties.RemoveRange(duplicates.Skip(1));
            await dbContext.SaveChangesAsync();
            // The first loaded row survives the cleanup, so the update below targets it.
            entity = duplicates.FirstOrDefault();
        }

        if (entity != null)
        {
            entity.Value = value;
            // ExecuteUpdateAsync writes straight to the database without change tracking. Key is
            // rewritten with its existing value, and Value gets the new one.
            await dbContext.Properties.Where(p => Equals(p.Id, entity.Id))
                .ExecuteUpdateAsync(u => u.SetProperty(p => p.Key, p => entity.Key).SetProperty(p => p.Value, p => value));
        }
        else
        {
            // Reached when no row has the key. For example, setting "a" with no "a" row in the
            // table inserts one new row.
            dbContext.Properties.Add(new PropertyEntity{Key =  key, Value = value});
            await dbContext.SaveChangesAsync();
        }
    }
    
    public static async Task ReplacePropertiesAsync(Dictionary<string, string> configurations)
    {
        IServiceProvider? serviceProvider = RpcHelper.GetServiceProvider();
        if (serviceProvider == null)
            return;
        using IServiceScope serviceScope = serviceProvider.CreateScope();

        await using var dbContext = serviceScope.ServiceProvider.GetRequiredService<DatabaseContext>();

        DbSet<PropertyEntity> existingProperties = dbContext.Properties;
        // Enumerating the DbSet loads every row and marks it deleted. The deletions and the
        // inserts below are sent together by the single SaveChangesAsync call. For example, a
        // table {a, b} replaced with {b} ends as a single newly inserted b row.
        dbContext.RemoveRange(existingProperties);
        
        List<PropertyEntity> newProperties = [];
        foreach ((string key, string value) in configurations) {
            PropertyEntity property = new() {
                Key = key,
                Value = value
            };
            newProperties.Add(property);
        }
        
        dbContext.Properties.AddRange(newProperties);
        await dbContext.SaveChangesAsync();
    }
    
    public static async Task<Dictionary<string, string>?> GetPropertiesAsync()
    {
        // Local variable to store and return result
        Dictionary<string, string> returnDictionary = new Dictionary<string, string>();

        IServiceProvider? serviceProvider = RpcHelper.GetServiceProvider();
        if (serviceProvider == null)
            return null;
        using IServiceScope serviceScope = serviceProvider.CreateScope();

        await using var dbContext = serviceScope.ServiceProvider.GetRequiredService<DatabaseContext>();

        try
        {
            foreach (var property in await dbContext.Properties.ToListAsync())
            {
                // TryAdd keeps the first value read for a duplicated key and ignores the later
                // ones.
                returnDictionary.TryAdd(property.Key, property.Value);
            }
        }
        catch (Exception ex)
        {
            // On a read failure only the stack trace is printed, and the partly filled or empty
            // dictionary is still returned. Null comes back only when there is no service
            // provider.
            Console.WriteLine(ex.StackTrace);
        }
        
        return returnDictionary;
    }
    
    public static async Task<PropertyEntity?> GetPropertyAsync(string key)
    {
        IServiceProvider? serviceProvider = RpcHelper.GetServiceProvider();
        if (serviceProvider == null)
            return null;
        using IServiceScope serviceScope = serviceProvider.CreateScope();

        await using var dbContext = serviceScope.ServiceProvider.GetRequiredService<DatabaseContext>();
        // FirstOrDefaultAsync does not throw on duplicate keys. With no ordering applied, which
        // duplicate is returned is not fixed.
        PropertyEntity? value = await dbContext.Properties.FirstOrDefaultAsync(p => p.Key.Equals(key));

        return value;
    }
}

/*
 * Checks a data cache from saving through filling to deleting. A cache copies a query's rows from
 * a stored PostgreSQL connection into a DuckDB table and has a Hangfire recurring job. CountRows
 * reads the DuckDB table directly, and the recurring jobs are read from Hangfire's process-wide
 * job storage, so the test sees both stores as the service leaves them.
 */
using Bridatec.Common.ServiceResult;
using Bridatec.Data;
using Bridatec.Data.Pocos;
using Bridatec.Data.ViewModels;
using Bridatec.Services;
using DuckDB.NET.Data;
using Hangfire;
using Hangfire.Storage;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Bridatec.Tests;

public class CachingTests : IClassFixture<BridatecFactory>
{
    private readonly BridatecFactory _factory;

    public CachingTests(BridatecFactory factory)
    {
        _factory = factory;
    }

    /// <summary>
    /// Opens its own DuckDB connection on CachingService's static connection string for each count.
    /// The table name is quoted, so it is used exactly as given.
    /// </summary>
    private static long CountRows(string table)
    {
        using var duckDb = new DuckDBConnection(CachingService.DuckDBConnectionString);
        duckDb.Open();
        using var command = duckDb.CreateCommand();
        command.CommandText = $"select count(*) from \"{table}\"";
        return Convert.ToInt64(command.ExecuteScalar());
    }

    [Fact]
    public async Task ACacheGetsItsDuckDbTableRowsOnEveryFillAndLosesItsJobWhenDeleted()
    {
        using var scope = _factory.SignedInScope();
        var connection = (await scope.ServiceProvider.GetRequiredService<IConnectionService>().Save(ConnectionTests.SampleDatabase())).Result;
        var caching = scope.ServiceProvider.GetRequiredService<ICachingService>();
        // Eight hex digits of a new GUID give each run its own table name in the DuckDB store,
        // which lies outside the per-run PostgreSQL database the factory drops.
        var table = "products_" + Guid.NewGuid().ToString("N")[..8];

        // The three columns match the query's select list, with each DuckDB type mapped from a
        // .NET type: short, string and float.
        var cacheOf = (string name, string cron) => new CacheViewModel
        {
            ConnectionId = connection.Id,
            TableName = name,
            Query = "select product_id, product_name, unit_price from products",
            Cron = cron,
            Dataset = new List<DuckDBColumn>
            {
                new() { COLUMN_NAME = "product_id", DATA_TYPE = typeof(short).DataTypeToDuckDBType() },
                new() { COLUMN_NAME = "product_name", DATA_TYPE = typeof(string).DataTypeToDuckDBType() },
                new() { COLUMN_NAME = "unit_price", DATA_TYPE = typeof(float).DataTypeToDuckDBType() }
            }
        };
        // An invalid cron is refused before the cache is stored.
        Assert.Equal(ServiceResultStatusEnum.Error, (await caching.Save(cacheOf(table + "_bad", "every minute"))).Status);
        Assert.DoesNotContain(await caching.GetList(), x => x.TableName == table + "_bad");

        // "0 3 * * *" is a valid five-field cron, 03:00 each day, so this save goes through.
        var saved = await caching.Save(cacheOf(table, "0 3 * * *"));

        // Accepted, and the table already exists with 0 rows, so saving creates the table without
        // filling it.
        Assert.Equal(ServiceResultStatusEnum.Accepted, saved.Status);
        Assert.Equal(0, CountRows(table));
        var cache = (await caching.GetList()).Single(x => x.TableName == table);
        Assert.Equal("Sample", cache.ConnectionName);

        // Two fills give 8 rows each time, not 8 and then 16, so a fill replaces the table's rows
        // instead of appending to them.
        await caching.FillCache(cache.Id.Value);
        Assert.Equal(8, CountRows(table));
        await caching.FillCache(cache.Id.Value);
        Assert.Equal(8, CountRows(table));
        // A refused edit leaves the filled table as it was.
        var badEdit = cacheOf(table, "every hour");
        badEdit.Id = cache.Id;
        Assert.Equal(ServiceResultStatusEnum.Error, (await caching.Save(badEdit)).Status);
        Assert.Equal(8, CountRows(table));

        // The job id is built by CachingService.RefreshJobId from the cache's id; Delete must
        // remove both the recurring job and the cache.
        var jobs = () => JobStorage.Current.GetConnection().GetRecurringJobs().Select(x => x.Id).ToList();
        Assert.Contains(CachingService.RefreshJobId(cache.Id.Value), jobs());
        await caching.Delete(cache.Id.Value);
        Assert.DoesNotContain(CachingService.RefreshJobId(cache.Id.Value), jobs());
        Assert.DoesNotContain(await caching.GetList(), x => x.Id == cache.Id);
    }
}

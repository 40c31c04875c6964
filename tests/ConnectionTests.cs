using Bridatec.Common.ServiceResult;
using Bridatec.Data.CustomExceptions;
using Bridatec.Data.Pocos;
using Bridatec.Data.ReportDal;
using Bridatec.Data.ViewModels;
using Bridatec.Services;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static Bridatec.Data.Enums.Enums;

namespace Bridatec.Tests;

public class ConnectionTests : IClassFixture<BridatecFactory>
{
    private readonly BridatecFactory _factory;

    public ConnectionTests(BridatecFactory factory)
    {
        _factory = factory;
    }

    public static ConnectionViewModel SampleDatabase(string name = "Sample", string password = "bridatec")
    {
        var vm = new ConnectionViewModel
        {
            Name = name,
            ConnectionSourceCodeId = ConnectionSource.PostgreSql.Id,
            ConnectionSourceTypeCodeId = ConnectionSourceType.Database.Id,
            ConnectionModel = new ConnectionModel { Host = "localhost", Port = 5432, DatabaseName = "bridatec_sample", Username = "bridatec", Password = password }
        };
        vm.ConnectionModel.ConnectionString = ConnectionStringGenerator.Instance.Generate(vm);
        return vm;
    }

    [Fact]
    public async Task ASavedConnectionIsStoredEncryptedListedByTypeAndHiddenWhenDeleted()
    {
        using var scope = _factory.SignedInScope();
        var service = scope.ServiceProvider.GetRequiredService<IConnectionService>();

        var saved = await service.Save(SampleDatabase("Stored", "secret-password"));
        Assert.Equal(ServiceResultStatusEnum.Ok, saved.Status);
        var id = saved.Result.Id.Value;

        using (var context = _factory.CreateContext())
        {
            var stored = context.Connection.Single(x => x.Id == id).ConnectionModel;
            Assert.DoesNotContain("secret-password", stored);
            Assert.DoesNotContain("bridatec_sample", stored);
        }
        var read = await service.Get(id);
        Assert.Equal("secret-password", read.ConnectionModel.Password);
        Assert.Equal("PostgreSQL", read.ConnectionSourceDisplayName);
        Assert.Contains(await service.GetList(ConnectionSourceType.Database.Id), x => x.Id == id);
        Assert.DoesNotContain(await service.GetList(ConnectionSourceType.AI.Id), x => x.Id == id);

        var deleted = await service.Delete(id);

        Assert.Equal(id, deleted.Result);
        Assert.DoesNotContain(await service.GetList(), x => x.Id == id);
    }

    [Fact]
    public async Task TestOpensPostgreSqlAndSqliteAndFailsOnAWrongPassword()
    {
        using var scope = _factory.SignedInScope();
        var service = scope.ServiceProvider.GetRequiredService<IConnectionService>();
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        using (var sqlite = new SqliteConnection("Data Source=" + file))
        {
            sqlite.Open();
            new SqliteCommand("create table t(x int)", sqlite).ExecuteNonQuery();
        }
        SqliteConnection.ClearAllPools();
        var sqliteVm = new ConnectionViewModel { ConnectionSourceCodeId = ConnectionSource.Sqlite.Id, ConnectionModel = new ConnectionModel { Path = file } };

        Assert.True(await service.Test(ConnectionSource.PostgreSql.Id, SampleDatabase().ConnectionModel.ConnectionString));
        Assert.True(await service.Test(ConnectionSource.Sqlite.Id, ConnectionStringGenerator.Instance.Generate(sqliteVm)));
        Assert.False(await service.Test(ConnectionSource.PostgreSql.Id, SampleDatabase(password: "wrong").ConnectionModel.ConnectionString));
    }

    [Fact]
    public async Task ReportDataAccessPagesCountsRunsThePriorQueryAndReportsABadQuery()
    {
        using var scope = _factory.SignedInScope();
        var dataAccess = scope.ServiceProvider.GetRequiredService<ReportDataAccess>();
        var cs = SampleDatabase().ConnectionModel.ConnectionString;

        var query = new QueryBuilder("select * from temp_products order by product_id", ConnectionSource.PostgreSql.Id)
            .WithPriorQuery("create temporary table temp_products as select * from products where unit_price > @minPrice")
            .WithPaging(2, 2, true)
            .Build();
        query.Params["minPrice"] = 24;
        var page = await dataAccess.GetResults(cs, ConnectionSource.PostgreSql.Id, "Sample", query);

        Assert.Equal(3, page.TotalItems);
        Assert.Single(page.Items);
        Assert.Equal("Ikura", ((IDictionary<string, object>)page.Items[0])["product_name"]);

        var bad = new QueryBuilder("select * from no_such_table", ConnectionSource.PostgreSql.Id).Build();
        var error = await Assert.ThrowsAsync<QueryException>(() => dataAccess.GetResults(cs, ConnectionSource.PostgreSql.Id, "Sample", bad));
        Assert.Same(bad, error.Query);
    }

    [Fact]
    public async Task QueryServiceRunsAStoredConnectionsQueryAndRefusesRestrictedWords()
    {
        using var scope = _factory.SignedInScope();
        var saved = await scope.ServiceProvider.GetRequiredService<IConnectionService>().Save(SampleDatabase());
        var queries = scope.ServiceProvider.GetRequiredService<IQueryService>();

        var rows = await queries.RunQuery(saved.Result.Id.Value, "select * from customers where country = @country",
            new List<ReportParameterViewModel> { new() { ProgrammaticName = "country", Value = "Germany", DataTypeCodeId = DataType.String.Id } });
        var limited = await queries.RunQuery(saved.Result.Id.Value, "select * from orders", new Limit { IsHaveLimit = true, LimitSize = 5 });

        Assert.Equal(3, rows.Count);
        Assert.Equal(5, limited.Count);
        await Assert.ThrowsAnyAsync<Exception>(() => queries.RunQuery(saved.Result.Id.Value, "delete from orders"));
        await Assert.ThrowsAnyAsync<Exception>(() => queries.RunQuery(saved.Result.Id.Value, "select * from customers where country = @country",
            new List<ReportParameterViewModel> { new() { ProgrammaticName = "country", Value = "x'; drop table orders; --" } }));
        using var context = new Npgsql.NpgsqlConnection(SampleDatabase().ConnectionModel.ConnectionString);
        context.Open();
        Assert.Equal(40L, new Npgsql.NpgsqlCommand("select count(*) from orders", context).ExecuteScalar());
    }
}

/*
 * Checks the connection service, the AES helper and the query service against the local sample
 * PostgreSQL database. SampleDatabase builds the connection view model that the other test classes
 * also save as their data source. The tests save and read connections in a signed-in scope and
 * look at the stored row through a separate DbContext. The last test counts orders over a plain
 * Npgsql connection to see the data unchanged.
 */
using Bridatec.Common.ServiceResult;
using Bridatec.Data.Pocos;
using Bridatec.Data.ReportDal;
using Bridatec.Data.ViewModels;
using Bridatec.Services;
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

    /// <summary>
    /// The password argument lets a test build a connection that cannot log in. The connection
    /// string is generated from the finished view model, so it carries the same host, database and
    /// credentials.
    /// </summary>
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

        // A distinctive password makes it possible to search the stored text for it.
        var saved = await service.Save(SampleDatabase("Stored", "secret-password"));
        Assert.Equal(ServiceResultStatusEnum.Ok, saved.Status);
        var id = saved.Result.Id.Value;

        // A fresh context reads the raw ConnectionModel column. Neither the password nor the
        // database name appears in it, so the model is not stored as plain text, while service.Get
        // gives the password back.
        using (var context = _factory.CreateContext())
        {
            var stored = context.Connection.Single(x => x.Id == id).ConnectionModel;
            Assert.DoesNotContain("secret-password", stored);
            Assert.DoesNotContain("bridatec_sample", stored);
        }
        var read = await service.Get(id);
        Assert.Equal("secret-password", read.ConnectionModel.Password);
        // The key pair is read from the Keys folder, not shipped inside the binary.
        Assert.DoesNotContain(typeof(Program).Assembly.GetManifestResourceNames(), x => x.EndsWith(".key"));
        Assert.Equal("PostgreSQL", read.ConnectionSourceDisplayName);
        // GetList filters by source type: the connection appears under Database and not under AI.
        Assert.Contains(await service.GetList(ConnectionSourceType.Database.Id), x => x.Id == id);
        Assert.DoesNotContain(await service.GetList(ConnectionSourceType.AI.Id), x => x.Id == id);

        // Delete returns the id it deleted, and afterwards the unfiltered list no longer shows
        // that id.
        var deleted = await service.Delete(id);

        Assert.Equal(id, deleted.Result);
        Assert.DoesNotContain(await service.GetList(), x => x.Id == id);
    }

    [Fact]
    public void AesEncrypterDecryptsWhatItEncryptsAndRepeatedBlocksLookDifferent()
    {
        var aes = new Bridatec.Utils.AesEncrypter("0123456789abcdef0123456789abcdef");
        // Thirty-two ASCII letters make two equal 16-byte blocks, and ü adds two UTF-8 bytes, 34
        // bytes in all. The data therefore runs past a block boundary, and the round trip must
        // keep a multibyte character.
        var plain = new string('A', 32) + "ü";

        var cipher = Convert.FromBase64String(aes.Encrypt(System.Text.Encoding.UTF8.GetBytes(plain)));

        Assert.Equal(plain, aes.Decrypt(cipher));
        // Two adjacent 16-byte slices of the cipher must differ, although the plain text begins
        // with two equal blocks; encrypting each block on its own with one key would repeat them.
        Assert.NotEqual(cipher[16..32], cipher[32..48]);
    }

    [Fact]
    public async Task TestOpensTheDatabaseAndFailsOnAWrongPassword()
    {
        using var scope = _factory.SignedInScope();
        var service = scope.ServiceProvider.GetRequiredService<IConnectionService>();

        // Test takes a source id and a connection string and returns a bool: true for the sample
        // credentials, and false rather than an exception for a wrong password.
        Assert.True(await service.Test(ConnectionSource.PostgreSql.Id, SampleDatabase().ConnectionModel.ConnectionString));
        Assert.False(await service.Test(ConnectionSource.PostgreSql.Id, SampleDatabase(password: "wrong").ConnectionModel.ConnectionString));
    }

    [Fact]
    public async Task QueryServiceRunsAStoredConnectionsQueryAndRefusesRestrictedWords()
    {
        using var scope = _factory.SignedInScope();
        var saved = await scope.ServiceProvider.GetRequiredService<IConnectionService>().Save(SampleDatabase());
        var queries = scope.ServiceProvider.GetRequiredService<IQueryService>();

        // The named parameter @country bound to Germany gives the 3 German customers, and the
        // Limit cuts the 40 orders to 5.
        var rows = await queries.RunQuery(saved.Result.Id.Value, "select * from customers where country = @country",
            new List<ReportParameterViewModel> { new() { ProgrammaticName = "country", Value = "Germany", DataTypeCodeId = DataType.String.Id } });
        var limited = await queries.RunQuery(saved.Result.Id.Value, "select * from orders", new Limit { IsHaveLimit = true, LimitSize = 5 });

        Assert.Equal(3, rows.Count);
        Assert.Equal(5, limited.Count);
        // A delete statement is refused with an exception whose message is Unsupported Query.
        Assert.Equal("Unsupported Query", (await Assert.ThrowsAsync<Exception>(() => queries.RunQuery(saved.Result.Id.Value, "delete from orders"))).Message);
        // A value holding a quote, a semicolon and a second statement is refused as an invalid
        // parameter value. This parameter has no data type set.
        Assert.Equal("Invalid Parameter Value", (await Assert.ThrowsAsync<Exception>(() => queries.RunQuery(saved.Result.Id.Value, "select * from customers where country = @country",
            new List<ReportParameterViewModel> { new() { ProgrammaticName = "country", Value = "x'; drop table orders; --" } }))).Message);
        // Text values are bound as typed, also where the query names them as {@name}.
        Assert.Single(await queries.RunQuery(saved.Result.Id.Value, "select * from customers where company_name = '{@name}'",
            new List<ReportParameterViewModel> { new() { ProgrammaticName = "name", Value = "Bon app'" } }));
        // An ampersand in a text value comes back unchanged; each row is read as a string-keyed
        // dictionary.
        var note = Assert.Single(await queries.RunQuery(saved.Result.Id.Value, "select @note as note",
            new List<ReportParameterViewModel> { new() { ProgrammaticName = "note", Value = "Weekend & more" } }));
        Assert.Equal("Weekend & more", ((IDictionary<string, object>)note)["note"]);
        // Counted over a plain Npgsql connection, orders still has 40 rows, so neither refused
        // query removed anything.
        using var context = new Npgsql.NpgsqlConnection(SampleDatabase().ConnectionModel.ConnectionString);
        context.Open();
        Assert.Equal(40L, new Npgsql.NpgsqlCommand("select count(*) from orders", context).ExecuteScalar());
    }
}

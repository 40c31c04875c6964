using System.Security.Claims;
using Bridatec.Data.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Bridatec.Tests;

/// <summary>
/// Starts the program on a database of its own, created empty on the local PostgreSQL and dropped
/// when the factory is disposed.
/// </summary>
public class BridatecFactory : WebApplicationFactory<Program>
{
    public const string Server = "Host=localhost;Port=5432;Username=bridatec;Password=bridatec";

    public string DatabaseName { get; } = "bridatec_test_" + Guid.NewGuid().ToString("N")[..12];

    public string ConnectionString => $"{Server};Database={DatabaseName}";

    public Dictionary<string, string> Settings { get; } = new();

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:DefaultConnection", ConnectionString);
        foreach (var setting in Settings)
            builder.UseSetting(setting.Key, setting.Value);
    }

    public IServiceScope Scope() => Services.CreateScope();

    /// <summary>A port free on the loopback address, for a listener a test starts.</summary>
    public static int FreePort()
    {
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public const string OwnerEmail = "owner@example.com";

    /// <summary>
    /// A scope whose requests run as the given user (the owner by default), signed in the way the
    /// sign-in page signs users in. Synchronous, so that the request it sets flows to the caller.
    /// </summary>
    public IServiceScope SignedInScope(string userName = OwnerEmail)
    {
        var scope = Services.CreateScope();
        var signInManager = scope.ServiceProvider.GetRequiredService<SignInManager<User>>();
        var user = signInManager.UserManager.FindByNameAsync(userName).GetAwaiter().GetResult();
        ClaimsPrincipal principal = signInManager.CreateUserPrincipalAsync(user).GetAwaiter().GetResult();
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { User = principal, RequestServices = scope.ServiceProvider };
        return scope;
    }

    public ApplicationDbContext CreateContext() => Services.GetRequiredService<IDbContextFactory<ApplicationDbContext>>().CreateDbContext();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        NpgsqlConnection.ClearAllPools();
        using var connection = new NpgsqlConnection(Server + ";Database=postgres");
        connection.Open();
        using var command = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{DatabaseName}\" WITH (FORCE)", connection);
        command.ExecuteNonQuery();
    }
}

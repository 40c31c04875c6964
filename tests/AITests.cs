using System.Net;
using System.Net.Sockets;
using System.Text;
using Bridatec.Common;
using Bridatec.Common.ServiceResult;
using Bridatec.Data.Pocos;
using Bridatec.Data.ViewModels;
using Bridatec.Services;
using Bridatec.Services.Integrations;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static Bridatec.Data.Enums.Enums;

namespace Bridatec.Tests;

/// <summary>The program with its OpenAI address pointed at a listener on this machine.</summary>
public class AIFactory : BridatecFactory
{
    public HttpListener Listener { get; } = new();
    public List<string> Requests { get; } = new();
    public string Answer { get; set; } = "{\"choices\":[{\"message\":{\"content\":\"```sql\\nselect count(*) from orders\\n```\"}}]}";
    public HttpStatusCode Status { get; set; } = HttpStatusCode.OK;

    public AIFactory()
    {
        var port = BridatecFactory.FreePort();
        Listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        Listener.Start();
        Settings["AIProviders:OpenAIBaseUrl"] = $"http://127.0.0.1:{port}";
        _ = Task.Run(async () =>
        {
            while (Listener.IsListening)
            {
                var context = await Listener.GetContextAsync();
                using (var reader = new StreamReader(context.Request.InputStream))
                    Requests.Add(context.Request.Url.AbsolutePath + " " + context.Request.Headers["Authorization"] + " " + await reader.ReadToEndAsync());
                context.Response.StatusCode = (int)Status;
                var body = Encoding.UTF8.GetBytes(Answer);
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });
    }

    protected override void Dispose(bool disposing)
    {
        Listener.Close();
        base.Dispose(disposing);
    }
}

public class AITests : IClassFixture<AIFactory>
{
    private readonly AIFactory _factory;

    public AITests(AIFactory factory)
    {
        _factory = factory;
    }

    private static async Task<ReportViewModel> SaveAIReport(IServiceProvider services)
    {
        var connections = services.GetRequiredService<IConnectionService>();
        var data = (await connections.Save(ConnectionTests.SampleDatabase())).Result;
        var ai = (await connections.Save(new ConnectionViewModel
        {
            Name = "OpenAI",
            ConnectionSourceCodeId = ConnectionSource.OpenAI.Id,
            ConnectionSourceTypeCodeId = ConnectionSourceType.AI.Id,
            ConnectionModel = new ConnectionModel { ApiKey = "test-key" }
        })).Result;
        var model = await services.GetRequiredService<IAIReportService>().GetModel(new Guid("f0ceee66-064d-4d67-9150-2c8e83d8f817"));
        var prompt = await services.GetRequiredService<PromptGenerator>().GeneratePrePrompt(await connections.Get(data.Id.Value), new List<string> { "orders", "customers" }, new List<string>(), model.PromptTemplate);

        var saved = await services.GetRequiredService<IReportService>().Save(new ReportViewModel
        {
            Name = "Ask orders",
            DataServeTypeCodeId = DataServeType.AI.Id,
            AIReport = new AIReportViewModel
            {
                DataConnectionId = data.Id,
                AIConnectionId = ai.Id,
                AIModelId = model.Id,
                SelectedTables = new[] { "orders", "customers" },
                SelectedViews = new string[0],
                Prompt = prompt
            }
        });
        Assert.Equal(ServiceResultStatusEnum.OK, saved.Status);
        return saved.Result;
    }

    [Fact]
    public async Task AnAIReportKeepsItsTablesPromptAndTokenCount()
    {
        using var scope = _factory.SignedInScope();
        var saved = await SaveAIReport(scope.ServiceProvider);

        var edit = (await scope.ServiceProvider.GetRequiredService<IReportService>().GetReport(saved.Id.Value, true)).Result.AIReport;

        Assert.Equal(new[] { "orders", "customers" }, edit.SelectedTables);
        Assert.Equal("[\"orders\",\"customers\"]", edit.Tables);
        Assert.Contains("orders(order_id smallint", edit.Prompt);
        Assert.Contains("customers(customer_id character varying", edit.Prompt);
        Assert.Contains("PostgreSQL", edit.Prompt);
        Assert.Equal(PromptGenerator.CountTokens(edit.Prompt), edit.TokenCount);
        Assert.True(edit.TokenCount > 0);
    }

    [Fact]
    public async Task SendMessageAsksTheProviderWithTheSchemaAndReturnsItsSql()
    {
        using var scope = _factory.SignedInScope();
        var saved = await SaveAIReport(scope.ServiceProvider);
        var service = scope.ServiceProvider.GetRequiredService<IAIReportService>();

        var (sql, prompt) = await service.SendMessage("How many orders are there?", saved.AIReport.Id.Value);

        Assert.Equal(ServiceResultStatusEnum.Ok, sql.Status);
        Assert.Equal("select count(*) from orders", sql.Result);
        Assert.Contains("How many orders are there?", prompt);
        var request = _factory.Requests.Last();
        Assert.StartsWith("/v1/chat/completions Bearer test-key", request);
        Assert.Contains("gpt-4-1106-preview", request);
        Assert.Contains("orders(order_id", request);
        Assert.Contains("How many orders are there?", request);

        _factory.Status = HttpStatusCode.Unauthorized;
        _factory.Answer = "{\"error\":{\"message\":\"bad key\"}}";
        var (failed, _) = await service.SendMessage("Again?", saved.AIReport.Id.Value);
        _factory.Status = HttpStatusCode.OK;

        Assert.Equal(ServiceResultStatusEnum.Error, failed.Status);
        Assert.Contains("bad key", failed.Message);
    }

    [Fact]
    public async Task TenantAdminsKeepTenantModelsButOnlyTheAdminRoleAddsGlobalOnes()
    {
        using var scope = _factory.SignedInScope();
        var service = scope.ServiceProvider.GetRequiredService<IAIReportService>();
        var model = new AIModelViewModel { Name = "Local llama", ProgrammaticName = "llama3", TokenLimit = 8000, AIConnectionSourceCodeId = ConnectionSource.Ollama.Id, PromptTemplate = "{Schema}" };

        var saved = await service.SaveModel(model);
        Assert.Equal(ServiceResultStatusEnum.Succeed, saved.Status);
        Assert.False(saved.Result.IsGlobalModel);

        model.IsGlobalModel = true;
        Assert.Equal(ServiceResultStatusEnum.Error, (await service.SaveModel(model)).Status);
        var global = await service.GetModel(new Guid("f0ceee66-064d-4d67-9150-2c8e83d8f817"));
        Assert.Equal(ServiceResultStatusEnum.Error, (await service.DeleteModel(global.Id.Value)).Status);

        Assert.Equal(ServiceResultStatusEnum.Succeed, (await service.DeleteModel(saved.Result.Id.Value)).Status);
        Assert.DoesNotContain(await service.GetModelList<AIModelViewModel>(), x => x.Id == saved.Result.Id);
        Assert.Contains(await service.GetModelList<AIModelViewModel>(), x => x.Id == global.Id);
    }
}

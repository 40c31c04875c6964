/*
 * Checks AI reports and AI models through the app's services in a signed-in scope. SaveAIReport
 * stores a sample PostgreSQL connection and an OpenAI connection. It then builds a prompt from the
 * sample schema with the template of the model that has a fixed id, and saves an AI report over
 * both connections. The first test reads that report back. The second test saves, refuses, deletes
 * and lists models as the signed-in owner.
 */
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

public class AITests : IClassFixture<BridatecFactory>
{
    private readonly BridatecFactory _factory;

    public AITests(BridatecFactory factory)
    {
        _factory = factory;
    }

    /// <summary>
    /// The prompt is built from the connection as connections.Get returns it after saving, for the
    /// tables orders and customers and an empty view list, so the saved prompt covers the same
    /// tables as SelectedTables.
    /// </summary>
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
        // Its PromptTemplate is read next, so this lookup must find a model in the new database;
        // the second test expects deleting the model with this same id to fail.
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

        // GetReport is called with true as its second argument. The AI part it returns holds the
        // selection twice, as the array SelectedTables and as the JSON text Tables, in the order
        // saved.
        var edit = (await scope.ServiceProvider.GetRequiredService<IReportService>().GetReport(saved.Id.Value, true)).Result.AIReport;

        Assert.Equal(new[] { "orders", "customers" }, edit.SelectedTables);
        Assert.Equal("[\"orders\",\"customers\"]", edit.Tables);
        // The prompt lists each table's columns in the form name(column type, with PostgreSQL's
        // own type names, and it names the database kind; a positive TokenCount is stored with it.
        Assert.Contains("orders(order_id smallint", edit.Prompt);
        Assert.Contains("customers(customer_id character varying", edit.Prompt);
        Assert.Contains("PostgreSQL", edit.Prompt);
        Assert.True(edit.TokenCount > 0);
    }

    [Fact]
    public async Task TenantAdminsKeepTenantModelsButOnlyTheAdminRoleAddsGlobalOnes()
    {
        using var scope = _factory.SignedInScope();
        var service = scope.ServiceProvider.GetRequiredService<IAIReportService>();
        // An Ollama model with an 8000-token limit and the template {Schema}; IsGlobalModel is
        // left false, so the first save is expected to succeed.
        var model = new AIModelViewModel { Name = "Local llama", ProgrammaticName = "llama3", TokenLimit = 8000, AIConnectionSourceCodeId = ConnectionSource.Ollama.Id, PromptTemplate = "{Schema}" };

        var saved = await service.SaveModel(model);
        Assert.Equal(ServiceResultStatusEnum.Succeed, saved.Status);
        Assert.False(saved.Result.IsGlobalModel);

        // The same view model, now flagged global, is refused for the owner this scope signs in
        // as, although that owner's non-global save went through.
        model.IsGlobalModel = true;
        Assert.Equal(ServiceResultStatusEnum.Error, (await service.SaveModel(model)).Status);
        // Deleting the model with the fixed id used by SaveAIReport is refused, while the owner's
        // own model deletes. Afterwards the list drops only the deleted model and still holds the
        // fixed one.
        var global = await service.GetModel(new Guid("f0ceee66-064d-4d67-9150-2c8e83d8f817"));
        Assert.Equal(ServiceResultStatusEnum.Error, (await service.DeleteModel(global.Id.Value)).Status);

        Assert.Equal(ServiceResultStatusEnum.Succeed, (await service.DeleteModel(saved.Result.Id.Value)).Status);
        Assert.DoesNotContain(await service.GetModelList<AIModelViewModel>(), x => x.Id == saved.Result.Id);
        Assert.Contains(await service.GetModelList<AIModelViewModel>(), x => x.Id == global.Id);
    }
}

/*
 * Each method opens its own unit of work from the context factory and limits data to the current
 * tenant. SendMessage loads an AI report the user may use and builds a system prompt from the
 * report's or model's template, plus a template for the data source type. It decrypts the AI
 * connection, calls the OpenAI or Google client, and returns the SQL without its fence along with
 * the text sent. The model methods read, save and soft-delete AI models. Global models have no
 * tenant, and only the admin role may change them.
 */
using System.Text.RegularExpressions;
using AutoMapper;
using Bridatec.Common;
using Bridatec.Common.ServiceResult;
using Bridatec.Data;
using Bridatec.Data.Models;
using Bridatec.Data.Pocos;
using Bridatec.Data.ViewModels;
using Bridatec.Services.Integrations;
using Bridatec.Utils;
using Bridatec.Utils.Identity;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using static Bridatec.Data.Enums.Enums;

namespace Bridatec.Services
{
    /// <summary>
    /// The AI chat's reports and AI models: a question is sent with the report's schema prompt to
    /// the provider of its AI connection, which answers with SQL.
    /// </summary>
    public class AIReportService : IAIReportService
    {
        private readonly IDbContextFactory<ApplicationDbContext> _dbFactory;
        private readonly IMapper _mapper;
        private readonly IIdentityHandler _identityHandler;
        private readonly IBridatecLogger _logger;
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly AIProviderSettings _providers;

        public AIReportService(IDbContextFactory<ApplicationDbContext> dbFactory, IMapper mapper, IIdentityHandler identityHandler,
            IBridatecLogger logger, IWebHostEnvironment webHostEnvironment, IOptions<AIProviderSettings> providers)
        {
            _dbFactory = dbFactory;
            _mapper = mapper;
            _identityHandler = identityHandler;
            _logger = logger;
            _webHostEnvironment = webHostEnvironment;
            _providers = providers.Value;
        }

        /// <summary>
        /// Read on each use, so it always reflects the identity handler's current user.
        /// </summary>
        private Guid TenantId => _identityHandler.GetCurrentTenantId();

        private bool IsTenantAdmin => _identityHandler.IsHaveAFeature(Constants.IsTenantAdmin, true.ToString());

        public async Task<List<ReportViewModel>> GetCurrentUsersReports()
        {
            await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            // User, tenant and admin flag go to the repository, which does the filtering.
            return _mapper.Map<List<ReportViewModel>>(await unitOfWork.ReportRepository.GetUsersAIReports(_identityHandler.GetCurrentUserId(), TenantId, IsTenantAdmin));
        }

        /// <summary>The SQL inside a ```sql fence of the answer, or the whole answer.</summary>
        public static string StripCodeFence(string answer)
        {
            // The match is non-greedy and single-line, so only the first fenced block is taken,
            // even across line breaks. The sql tag is optional and matched case-insensitively.
            // Example: "Here:\n```sql\nSELECT 1\n```" gives "SELECT 1".
            var match = Regex.Match(answer ?? "", @"```(?:sql)?\s*(.*?)```", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            // With no fence the whole answer is returned trimmed, and null becomes an empty
            // string.
            return (match.Success ? match.Groups[1].Value : answer ?? "").Trim();
        }

        public async Task<(ServiceResult<string>, string?)> SendMessage(string message, Guid aiReportId)
        {
            AIReport aiReport;
            var userId = _identityHandler.GetCurrentUserId();
            var isAdmin = IsTenantAdmin;
            // The context is disposed right after loading, so everything used later must come
            // through the Include chain.
            await using (var unitOfWork = new UnitOfWorkWrapper(_dbFactory))
            {
                // The report must belong to the current tenant and be active. Admins may use any
                // such report; others only published ones that are open to all users or list them.
                aiReport = await unitOfWork._context.AIReport
                    .Include(x => x.Report)
                    .Include(x => x.AIModel).ThenInclude(x => x.AIModelSourceSpesificTemplates)
                    .Include(x => x.AIConnection)
                    .Include(x => x.DataConnection).ThenInclude(x => x.ConnectionSourceCode)
                    .FirstOrDefaultAsync(x => x.Id == aiReportId && x.Report.TenantId == TenantId && x.Report.IsActive
                        && (isAdmin || (x.Report.IsPublished && (x.Report.AreAllUsersHavePermission || x.Report.Users.Any(u => u.Id == userId)))));
            }
            // A report that is missing, not permitted, or lacks an AI connection or model gets the
            // same NotAuthorized error and no prompt text.
            if (aiReport?.AIConnection == null || aiReport.AIModel == null)
                return (new ServiceResultBuilder<string>().BuildError(Resources.App.NotAuthorized), null);

            // Takes the first active template whose source code matches the data connection's.
            // With no data connection, the comparison is against null.
            var sourceTemplate = aiReport.AIModel.AIModelSourceSpesificTemplates
                .FirstOrDefault(x => x.IsActive && x.ConnectionSourceCodeId == aiReport.DataConnection?.ConnectionSourceCodeId)?.PromptTemplate;
            // The report's own prompt replaces the model's template when it is set, and blank
            // parts are dropped before joining. Example: prompt "P" and source template "S" give
            // "P\nS".
            var systemPrompt = string.Join("\n", new[] { string.IsNullOrWhiteSpace(aiReport.Prompt) ? aiReport.AIModel.PromptTemplate : aiReport.Prompt, sourceTemplate }
                .Where(x => !string.IsNullOrWhiteSpace(x)));

            // The stored connection model is encrypted and is decrypted here with an Encrypter
            // built from the host environment.
            var connection = new Encrypter<ConnectionModel>(_webHostEnvironment).Decrypt(aiReport.AIConnection.ConnectionModel);
            var source = aiReport.AIConnection.ConnectionSourceCodeId;
            // OpenAI and Google AI use the base URLs from the AIProviders settings; any other
            // source uses the host stored in the connection.
            var request = new AIRequest
            {
                ApiKey = connection.ApiKey,
                Host = source == ConnectionSource.OpenAI.Id ? _providers.OpenAIBaseUrl : source == ConnectionSource.GoogleAI.Id ? _providers.GoogleAIBaseUrl : connection.Host,
                Model = aiReport.AIModel.ProgrammaticName,
                SystemPrompt = systemPrompt,
                Message = message,
                ConnectionSourceCodeId = source,
                ConnectionName = aiReport.AIConnection.Name
            };
            // Every source other than OpenAI goes to the Google client.
            IAIService provider = source == ConnectionSource.OpenAI.Id
                ? new OpenAIService(_logger, _identityHandler)
                : new GoogleAIService(_logger, _identityHandler);

            var result = await provider.GenerateSQL(request);
            if (result.Status == ServiceResultStatusEnum.Success)
                result.Result = StripCodeFence(result.Result);
            // The second value is the full text sent: the system prompt, a blank line, then the
            // question.
            return (result, systemPrompt + "\n\n" + message);
        }

        public async Task<AIModelViewModel> GetModel(Guid id)
        {
            await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            var model = await unitOfWork.AIModelRepository.Get(id, TenantId);
            if (model == null)
                return null;
            var vm = _mapper.Map<AIModelViewModel>(model);
            // A model with no tenant is a global model shared by every tenant.
            vm.IsGlobalModel = model.TenantId == null;
            // Inactive source templates are left out of the view model.
            vm.AIModelSourceSpesificTemplates = _mapper.Map<List<AIModelSourceSpesificTemplateViewModel>>(model.AIModelSourceSpesificTemplates.Where(x => x.IsActive));
            return vm;
        }

        public async Task<List<T>> GetModelList<T>(Guid? sourceId = null)
        {
            await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            return _mapper.Map<List<T>>(await unitOfWork.AIModelRepository.GetList(sourceId, TenantId));
        }

        /// <summary>Only the admin role keeps the global models, which every tenant shares.</summary>
        private bool MayChange(AIModel model) => model.TenantId == TenantId || (model.TenantId == null && _identityHandler.IsHaveARole(Constants.AdminRole));

        public async Task<ServiceResult<AIModelViewModel>> SaveModel(AIModelViewModel vm)
        {
            await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            AIModel model;
            if (vm.Id.HasValue)
            {
                // An existing model is looked up within the tenant and must pass MayChange. A
                // missing model, or one the user may not change, gives NotAuthorized.
                model = await unitOfWork.AIModelRepository.Get(vm.Id.Value, TenantId);
                if (model == null || !MayChange(model))
                    return new ServiceResultBuilder<AIModelViewModel>().BuildError(Resources.App.NotAuthorized);
                // Maps onto the tracked entity, so Commit writes the changes.
                _mapper.Map(vm, model);
            }
            else
            {
                // A new global model needs the admin role; otherwise the model is stored under the
                // current tenant.
                if (vm.IsGlobalModel && !_identityHandler.IsHaveARole(Constants.AdminRole))
                    return new ServiceResultBuilder<AIModelViewModel>().BuildError(Resources.App.NotAuthorized);
                model = _mapper.Map<AIModel>(vm);
                model.TenantId = vm.IsGlobalModel ? null : TenantId;
                unitOfWork.AIModelRepository.Insert(model);
            }

            // Source templates are replaced as a whole: each existing one is removed and each from
            // the view model is inserted as a new row. ToList iterates over a copy while entries
            // are removed through the context.
            foreach (var stale in model.AIModelSourceSpesificTemplates.ToList())
                unitOfWork._context.AIModelSourceSpesificTemplate.Remove(stale);
            foreach (var template in vm.AIModelSourceSpesificTemplates)
            {
                var added = _mapper.Map<AIModelSourceSpesificTemplate>(template);
                added.AIModelId = model.Id;
                unitOfWork.AIModelRepository.Insert(added);
            }
            await unitOfWork.Commit();
            // Reads the model again through GetModel in a new unit of work, so the result shows
            // the saved state with only active templates.
            return new ServiceResultBuilder<AIModelViewModel>().BuildSuccess(await GetModel(model.Id));
        }

        public async Task<ServiceResult<Guid>> DeleteModel(Guid id)
        {
            await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            var model = await unitOfWork.AIModelRepository.Get(id, TenantId);
            if (model == null || !MayChange(model))
                return new ServiceResultBuilder<Guid>().BuildError(Resources.App.NotAuthorized);
            // Soft delete: the row stays with IsActive false and a modified time from the local
            // clock.
            model.IsActive = false;
            model.DateModified = DateTime.Now;
            await unitOfWork.Commit();
            return new ServiceResultBuilder<Guid>().BuildSuccess(id);
        }
    }
}

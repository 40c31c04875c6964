/*
 * Reads, saves, copies, exports and soft-deletes the current tenant's reports. Each method opens
 * its own UnitOfWorkWrapper from the context factory, so no database context lives across calls.
 * Reads go through ToViewModel, which orders parameters and sections and turns the AI part's JSON
 * table and view strings into lists. Save maps a view model onto a loaded or new Report, replaces
 * its users and tags, syncs its parameters and the one part its DataServeTypeCodeId selects,
 * registers the mail job for e-mail reports before committing, then reads the result back through
 * a second unit of work. CopyReport and ExportJson pass reports through AsNew so they carry no
 * ids. The tenant and user come from _identityHandler, which SetIdentityHandler can replace after
 * construction.
 */
using System.Text;
using System.Text.Json;
using AutoMapper;
using Bridatec.Common;
using Bridatec.Common.ServiceResult;
using Bridatec.Data;
using Bridatec.Data.Models;
using Bridatec.Data.ViewModels;
using Bridatec.Data.ViewModels.Filter;
using Bridatec.Utils.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using static Bridatec.Data.Enums.Enums;

namespace Bridatec.Services
{
    /// <summary>
    /// Reports of the current tenant with their AI, dashboard or e-mail part, parameters, tags and
    /// users. Deleting is soft; e-mail reports are scheduled under MailJobId.
    /// </summary>
    public class ReportService : IReportService
    {
        private readonly IDbContextFactory<ApplicationDbContext> _dbFactory;
        private readonly IMapper _mapper;
        private readonly IQueryService _queryService;
        private readonly IEmailReportService _emailReportService;
        /// <summary>
        /// Only Export uses it, to resolve IJSRuntime at call time instead of taking it in the
        /// constructor.
        /// </summary>
        private readonly IServiceProvider _services;
        /// <summary>
        /// Not readonly because SetIdentityHandler swaps it; TenantId, IsTenantAdmin and every user
        /// id lookup read whichever handler is set at that moment.
        /// </summary>
        private IIdentityHandler _identityHandler;

        public ReportService(IDbContextFactory<ApplicationDbContext> dbFactory, IMapper mapper, IIdentityHandler identityHandler,
            IQueryService queryService, IEmailReportService emailReportService, IServiceProvider services)
        {
            _dbFactory = dbFactory;
            _mapper = mapper;
            _identityHandler = identityHandler;
            _queryService = queryService;
            _emailReportService = emailReportService;
            _services = services;
        }

        /// <summary>The id of the recurring job that mails an e-mail report.</summary>
        public static string MailJobId(Guid reportId) => "mailreport-" + reportId;

        /// <summary>
        /// Read anew on each access, so a query that uses TenantId twice asks the handler twice;
        /// Save instead captures the tenant once in a local.
        /// </summary>
        private Guid TenantId => _identityHandler.GetCurrentTenantId();

        /// <summary>
        /// The feature value is compared with true.ToString(), which is "True", so only that exact
        /// value grants admin rights.
        /// </summary>
        private bool IsTenantAdmin => _identityHandler.IsHaveAFeature(Constants.IsTenantAdmin, true.ToString());

        /// <summary>Maps a report and puts its parts in order; the AI part's table lists are read back.</summary>
        private ReportViewModel ToViewModel(Report report)
        {
            var vm = _mapper.Map<ReportViewModel>(report);
            // Parameters come back sorted by their Order field, so callers get them in display
            // order whatever order the mapping produced.
            vm.ReportParameters = vm.ReportParameters.OrderBy(x => x.Order).ToList();
            if (vm.DashboardReport != null)
                vm.DashboardReport.DashboardSections = vm.DashboardReport.DashboardSections.OrderBy(x => x.Order).ToList();
            if (vm.AIReport != null)
            {
                // Tables and Views hold JSON string arrays; a null or empty string gives an empty
                // list instead of being deserialized.
                vm.AIReport.SelectedTables = string.IsNullOrEmpty(vm.AIReport.Tables) ? new List<string>() : JsonSerializer.Deserialize<List<string>>(vm.AIReport.Tables);
                vm.AIReport.SelectedViews = string.IsNullOrEmpty(vm.AIReport.Views) ? new List<string>() : JsonSerializer.Deserialize<List<string>>(vm.AIReport.Views);
            }
            return vm;
        }

        /// <summary>
        /// In edit mode the report is loaded through GetForEdit and the permission check, follow
        /// flag and parameter queries are all skipped; otherwise GetWithAllProperties loads it and
        /// all three run.
        /// </summary>
        public async Task<ServiceResult<ReportViewModel>> GetReport(Guid id, bool editMode, Dictionary<string, object>? externalParameters = null)
        {
            await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            var report = editMode
                ? await unitOfWork.ReportRepository.GetForEdit(id, TenantId)
                : await unitOfWork.ReportRepository.GetWithAllProperties(id, TenantId);
            // An inactive report is one Delete has soft-deleted, so it is reported as missing just
            // like an unknown id.
            if (report == null || !report.IsActive)
                return new ServiceResultBuilder<ReportViewModel>().BuildError("Report not found.");

            if (!editMode)
            {
                // Runs a separate query through UserHasPermissionToView; tenant admins pass
                // without it touching the database.
                var permission = await UserHasPermissionToView(id);
                if (permission.Status != ServiceResultStatusEnum.Success)
                    return new ServiceResultBuilder<ReportViewModel>().BuildError(permission.Message);
            }

            var vm = ToViewModel(report);
            if (!editMode)
            {
                vm.IsInFollowList = await unitOfWork.FollowRepository.CheckIsUserFollow(id, _identityHandler.GetCurrentUserId());
                // External values are filled first, so the ExternalParameter entries handed to
                // FillDropdownResult below already carry them.
                _queryService.FillExternalParameters(vm.ReportParameters, externalParameters);
                // A parameter's query runs on the report's own data connection.
                var connectionId = vm.DashboardReport?.DashboardSections.FirstOrDefault(x => x.ConnectionId.HasValue)?.ConnectionId
                    ?? (report.EmailReport != null ? report.EmailReport.DataConnectionId : null);
                // Only DropdownQuery and Autocomplete parameters get a connection; for example,
                // with no dashboard section having a ConnectionId and an e-mail part whose
                // DataConnectionId is set, both kinds get that e-mail connection.
                foreach (var parameter in vm.ReportParameters.Where(x => x.ParameterTypeCodeId == ReportParameterType.DropdownQuery.Id || x.ParameterTypeCodeId == ReportParameterType.Autocomplete.Id))
                {
                    // ??= keeps a connection the parameter already has and fills in the report's
                    // one only when it is null.
                    parameter.ConnectionId ??= connectionId;
                    // Autocomplete parameters only get the connection here; only dropdowns have
                    // their option list loaded now.
                    if (parameter.ParameterTypeCodeId == ReportParameterType.DropdownQuery.Id)
                        await _queryService.FillDropdownResult(parameter, vm.ReportParameters.Where(x => x.ParameterTypeCodeId == ReportParameterType.ExternalParameter.Id).ToList());
                }
            }
            return new ServiceResultBuilder<ReportViewModel>().BuildSuccess(vm);
        }

        public async Task<List<ReportViewModel>> GetList(ReportFilterViewModal vm)
        {
            var onlyFavorites = vm.OnlyFavorites;
            var dataServeTypeCodeId = vm.DataServeTypeCodeId;
            // Choosing the favorites entry as the type filter means "favorites of any type": it
            // becomes onlyFavorites = 1 and no type filter.
            if (dataServeTypeCodeId == Constants.FavoritesGuid)
            {
                onlyFavorites = 1;
                dataServeTypeCodeId = null;
            }
            await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            var userId = _identityHandler.GetCurrentUserId();
            var reports = await unitOfWork.ReportRepository.GetList(userId, vm.Name, vm.TagId, dataServeTypeCodeId, onlyFavorites, IsTenantAdmin, TenantId);
            // One query fetches every report id the user follows, and each mapped report is then
            // flagged by checking that list in memory.
            var followed = await unitOfWork._context.Follow.Where(x => x.UserId == userId).Select(x => x.ReportId).ToListAsync();
            var list = _mapper.Map<List<ReportViewModel>>(reports);
            list.ForEach(x => x.IsInFollowList = followed.Contains(x.Id));
            return list;
        }

        public async Task<List<ReportViewModel>> GetLatestNReports(int n)
        {
            await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            return _mapper.Map<List<ReportViewModel>>(await unitOfWork.ReportRepository.GetLatestN(n, TenantId));
        }

        public async Task<List<StandartDropdownViewModel>> GetListAsDropdown()
        {
            await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            return await unitOfWork.ReportRepository.GetListAsDropdownList(TenantId);
        }

        public async Task<ReportViewModel> GetModelWithConnection(Guid id)
        {
            await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            var report = await unitOfWork.ReportRepository.GetWithConnection(id, TenantId);
            // Returns null rather than an error result when the repository finds no report in this
            // tenant.
            return report == null ? null : ToViewModel(report);
        }

        public async Task<ReportViewModel> GetWithAllProperties(Guid id)
        {
            await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            var report = await unitOfWork.ReportRepository.GetWithAllProperties(id, TenantId);
            return report == null ? null : ToViewModel(report);
        }

        public async Task<ServiceResult<ReportViewModel>> Save(ReportViewModel vm, Guid? tenantId = null)
        {
            // A given tenantId overrides the current one; every lookup below, the user and tag
            // filters, the mail job and the stored TenantId all use it.
            tenantId ??= TenantId;
            await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            var context = unitOfWork._context;

            Report report;
            if (vm.Id.HasValue)
            {
                // An existing report is looked up within the tenant, and the view model is mapped
                // onto that loaded entity so the commit updates it.
                report = await unitOfWork.ReportRepository.GetForEdit(vm.Id.Value, tenantId.Value);
                if (report == null)
                    return new ServiceResultBuilder<ReportViewModel>().BuildError("Report not found.");
                _mapper.Map(vm, report);
            }
            else
            {
                report = _mapper.Map<Report>(vm);
                // A report without an id is always added as new.
                unitOfWork.ReportRepository.Insert(report);
            }
            // Set after mapping, so whatever the mapping wrote there never decides the tenant.
            report.TenantId = tenantId.Value;
            // New reports keep DateModified null; only updates are stamped.
            report.DateModified = vm.Id.HasValue ? DateTime.Now : null;

            // An e-mail report's users are its recipients, whatever its permission setting.
            var userIds = vm.AreAllUsersHavePermission && vm.DataServeTypeCodeId != DataServeType.Email.Id ? new List<Guid>() : vm.UserIds.Where(x => x.HasValue).Select(x => x.Value).ToList();
            // The list is replaced, not merged; ids that are unknown or belong to another tenant
            // are dropped without an error.
            report.Users.Clear();
            foreach (var user in await context.User.Where(x => userIds.Contains(x.Id) && x.TenantId == tenantId).ToListAsync())
                report.Users.Add(user);
            var tagIds = vm.TagIds.Where(x => x.HasValue).Select(x => x.Value).ToList();
            // Tags are replaced the same way, keeping only tags of this tenant.
            report.Tags.Clear();
            foreach (var tag in await context.Tag.Where(x => tagIds.Contains(x.Id) && x.TenantId == tenantId).ToListAsync())
                report.Tags.Add(tag);

            // A null parameter list counts as empty, so every stored parameter is removed.
            SaveParameters(unitOfWork, report, vm.ReportParameters ?? new List<ReportParameterViewModel>());

            // Only the part matching the type is written, and only when the view model carries it;
            // other stored parts are left as they were.
            if (vm.DataServeTypeCodeId == DataServeType.AI.Id && vm.AIReport != null)
            {
                report.AIReport = SavePart(unitOfWork, vm.AIReport, report.AIReport);
                // The token count is recomputed from the prompt on each save.
                report.AIReport.TokenCount = Integrations.PromptGenerator.CountTokens(report.AIReport.Prompt);
            }
            else if (vm.DataServeTypeCodeId == DataServeType.Dashboard.Id && vm.DashboardReport != null)
            {
                report.DashboardReport = SavePart(unitOfWork, vm.DashboardReport, report.DashboardReport);
                // Sections are synced after the dashboard part has been mapped or added, since
                // they are attached to it.
                SaveSections(unitOfWork, report.DashboardReport, vm.DashboardReport.DashboardSections);
            }
            else if (vm.DataServeTypeCodeId == DataServeType.Email.Id && vm.EmailReport != null)
                report.EmailReport = SavePart(unitOfWork, vm.EmailReport, report.EmailReport);

            // The job is registered before the report is stored, so an invalid cron stores nothing.
            try
            {
                // Checks the type after mapping, so a report switched to e-mail in this save gets
                // its job here.
                if (report.DataServeTypeCodeId == DataServeType.Email.Id && report.EmailReport != null)
                    _emailReportService.AddMailReportJob(MailJobId(report.Id), report.Id, report.EmailReport.Cron, tenantId);
            }
            catch (ArgumentException ex)
            {
                // The unit of work is disposed without Commit, so the report change is not stored
                // and the cron error message goes back to the caller.
                return new ServiceResultBuilder<ReportViewModel>().BuildError(ex.Message);
            }
            await unitOfWork.Commit();

            // A second unit of work reads the report back, so the result reflects the stored state
            // with ToViewModel's ordering applied.
            await using var readBack = new UnitOfWorkWrapper(_dbFactory);
            return new ServiceResultBuilder<ReportViewModel>().BuildSuccess(ToViewModel(await readBack.ReportRepository.GetForEdit(report.Id, tenantId.Value)));
        }

        /// <summary>Maps a report's AI, dashboard or e-mail part onto the stored one, or adds it as a new one.</summary>
        private T SavePart<TViewModel, T>(UnitOfWorkWrapper unitOfWork, TViewModel vm, T stored) where T : ModelBase
        {
            if (stored != null)
                return _mapper.Map(vm, stored);
            var added = _mapper.Map<T>(vm);
            // A missing part is created from the view model and registered for insert before the
            // caller attaches it to the report.
            unitOfWork.ReportRepository.Insert(added);
            return added;
        }

        /// <summary>Adds, updates and removes the report's parameters to match the given ones.</summary>
        private void SaveParameters(UnitOfWorkWrapper unitOfWork, Report report, List<ReportParameterViewModel> parameters)
        {
            // Stored parameters whose id is not among the given ones are removed; ToList takes a
            // snapshot first, because removing items while enumerating the live collection would
            // throw.
            foreach (var stale in report.ReportParameters.Where(x => !parameters.Any(p => p.Id == x.Id)).ToList())
                report.ReportParameters.Remove(stale);
            foreach (var parameter in parameters)
            {
                // The HasValue guard keeps a new parameter (null id) from matching anything, so it
                // always falls through to insert.
                var stored = report.ReportParameters.FirstOrDefault(x => parameter.Id.HasValue && x.Id == parameter.Id);
                if (stored != null)
                {
                    _mapper.Map(parameter, stored);
                    continue;
                }
                var added = _mapper.Map<ReportParameter>(parameter);
                unitOfWork.ReportRepository.Insert(added);
                // The new parameter is both inserted and added to the report's collection, so it
                // is tied to this report.
                report.ReportParameters.Add(added);
            }
        }

        /// <summary>Adds, updates and removes the dashboard's sections; a section keeps its user-defined reports.</summary>
        private void SaveSections(UnitOfWorkWrapper unitOfWork, DashboardReport dashboard, List<DashboardSectionViewModel> sections)
        {
            // Sections missing from the given list are removed, using the same snapshot as for
            // parameters.
            foreach (var stale in dashboard.DashboardSections.Where(x => !sections.Any(s => s.Id == x.Id)).ToList())
                dashboard.DashboardSections.Remove(stale);
            for (var i = 0; i < sections.Count; i++)
            {
                var section = sections[i];
                var stored = dashboard.DashboardSections.FirstOrDefault(x => section.Id.HasValue && x.Id == section.Id);
                if (stored != null)
                {
                    // The stored user-defined reports are put back after mapping, so whatever the
                    // mapping sets there does not replace them.
                    var userDefinedReports = stored.UserDefinedReports;
                    _mapper.Map(section, stored);
                    stored.UserDefinedReports = userDefinedReports;
                    // Order is the position in the given list; the third section, for example,
                    // gets Order 2 whether it is new or stored.
                    stored.Order = i;
                    continue;
                }
                var added = _mapper.Map<DashboardSection>(section);
                // A new section starts with no user-defined reports, whatever the view model
                // carried.
                added.UserDefinedReports = new List<UserDefinedReport>();
                unitOfWork.ReportRepository.Insert(added);
                added.Order = i;
                dashboard.DashboardSections.Add(added);
            }
        }

        /// <summary>
        /// A quick report is mapped to a full report view model and saved into the current tenant.
        /// </summary>
        public Task<ServiceResult<ReportViewModel>> Save(QuickReportViewModel vm) => Save(_mapper.Map<ReportViewModel>(vm));

        public async Task<ServiceResult<bool>> Delete(Guid id)
        {
            await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            var report = await unitOfWork.ReportRepository.GetReportRaw(id, TenantId);
            if (report == null)
                return new ServiceResultBuilder<bool>().BuildError("Report not found.");
            // Delete is soft: the report is marked inactive and stays in the database, and reads
            // that check IsActive then treat it as not found.
            report.IsActive = false;
            report.DateModified = DateTime.Now;
            await unitOfWork.Commit();
            // The mail job is removed only after the commit succeeds and only for e-mail reports.
            if (report.DataServeTypeCodeId == DataServeType.Email.Id)
                _emailReportService.DeleteMailReportJob(MailJobId(id));
            return new ServiceResultBuilder<bool>().BuildSuccess(true);
        }

        /// <summary>The report as a new one: every id is cleared, so saving it adds a report.</summary>
        private static ReportViewModel AsNew(ReportViewModel vm)
        {
            // Mutates and returns the same instance; clearing the report, part, section and
            // parameter ids makes Save take its insert branches.
            vm.Id = null;
            vm.IsSample = false;
            if (vm.AIReport != null)
                vm.AIReport.Id = null;
            if (vm.DashboardReport != null)
            {
                vm.DashboardReport.Id = null;
                vm.DashboardReport.DashboardSections.ForEach(x => x.Id = null);
            }
            vm.ReportParameters.ForEach(x => x.Id = null);
            return vm;
        }

        public async Task<ServiceResult<bool>> CopyReport(CopyReportViewModel vm)
        {
            // The copy is built from GetWithAllProperties and saved into the current tenant under
            // the requested name.
            var report = await GetWithAllProperties(vm.ReportId);
            if (report == null)
                return new ServiceResultBuilder<bool>().BuildError("Report not found.");
            report = AsNew(report);
            report.Name = vm.Name;
            var saved = await Save(report);
            // Save's result is reduced to a bool result, keeping its error message.
            return saved.Status == ServiceResultStatusEnum.Success
                ? new ServiceResultBuilder<bool>().BuildSuccess(true)
                : new ServiceResultBuilder<bool>().BuildError(saved.Message);
        }

        /// <summary>
        /// Shared by the section setters below: the section is found only when its dashboard's
        /// report belongs to the current tenant, and the change is stamped and committed.
        /// </summary>
        private async Task<ServiceResult<bool>> UpdateSection(Guid sectionId, Action<DashboardSection> update)
        {
            await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            // Captured once so the query uses a plain value instead of calling the handler.
            var tenantId = TenantId;
            var section = await unitOfWork._context.DashboardSection.FirstOrDefaultAsync(x => x.Id == sectionId && x.DashboardReport.Report.TenantId == tenantId);
            if (section == null)
                return new ServiceResultBuilder<bool>().BuildError("Section not found.");
            update(section);
            section.DateModified = DateTime.Now;
            await unitOfWork.Commit();
            return new ServiceResultBuilder<bool>().BuildSuccess(true);
        }

        public Task<ServiceResult<bool>> SaveSectionQuery(Guid sectionId, string query) => UpdateSection(sectionId, x => x.Query = query);

        public Task<ServiceResult<bool>> SavePivotDefaultDesign(Guid sectionId, string design) => UpdateSection(sectionId, x => x.PivotDefaultReportDesign = design);

        /// <summary>
        /// Toggles following: it returns false after unfollowing and true after following.
        /// </summary>
        public async Task<ServiceResult<bool>> SetFollowingState(Guid reportId)
        {
            await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            var userId = _identityHandler.GetCurrentUserId();
            var follows = await unitOfWork._context.Follow.Where(x => x.ReportId == reportId && x.UserId == userId).ToListAsync();
            // Every matching follow row is removed at once, so duplicates are cleared too;
            // unfollowing does not need the report to exist.
            if (follows.Count > 0)
            {
                unitOfWork._context.Follow.RemoveRange(follows);
                await unitOfWork.Commit();
                return new ServiceResultBuilder<bool>().BuildSuccess(false);
            }
            // Only following checks that the report exists in the current tenant.
            if (await unitOfWork.ReportRepository.GetReportRaw(reportId, TenantId) == null)
                return new ServiceResultBuilder<bool>().BuildError("Report not found.");
            unitOfWork.FollowRepository.Insert(new Follow { ReportId = reportId, UserId = userId });
            await unitOfWork.Commit();
            return new ServiceResultBuilder<bool>().BuildSuccess(true);
        }

        public async Task<ServiceResult<bool>> UpdateLastExecution(Guid reportId)
        {
            await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            var report = await unitOfWork.ReportRepository.GetReportRaw(reportId, TenantId);
            if (report == null)
                return new ServiceResultBuilder<bool>().BuildError("Report not found.");
            // Records when the report was last generated and by which user.
            report.LastGenerationDate = DateTime.Now;
            report.LastGeneratedByUserId = _identityHandler.GetCurrentUserId();
            await unitOfWork.Commit();
            return new ServiceResultBuilder<bool>().BuildSuccess(true);
        }

        /// <summary>The report as the JSON file the import dialog reads, without its ids.</summary>
        public async Task<string> ExportJson(Guid id)
        {
            await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            var report = await unitOfWork.ReportRepository.GetForExport(id, TenantId);
            // Null when the report is not in the tenant; AsNew strips the ids so an import adds a
            // new report.
            return report == null ? null : JsonSerializer.Serialize(AsNew(ToViewModel(report)));
        }

        /// <summary>Hands the report's JSON file to the browser.</summary>
        public async Task Export(Guid id)
        {
            var json = await ExportJson(id);
            // An unknown report leaves the browser untouched.
            if (json == null)
                return;
            var fileName = $"report-{id}.json";
            // The JSON is sent as Base64 of its UTF-8 bytes to the browser function downloadFile,
            // named report-{id}.json with the JSON MIME type.
            await _services.GetRequiredService<IJSRuntime>().InvokeVoidAsync("downloadFile", fileName, "application/json", Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));
        }

        public void AddAllEmailReportsToQueue()
        {
            // The method is synchronous: the wrapper's context is disposed as a plain DbContext.
            var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            // Registers a job for each e-mail report that has an e-mail part, across all tenants,
            // each under its own report's tenant id and job id.
            using (unitOfWork._context)
                foreach (var report in unitOfWork.ReportRepository.GetEmailReportList().Where(x => x.EmailReport != null))
                    _emailReportService.AddMailReportJob(MailJobId(report.Id), report.Id, report.EmailReport.Cron, report.TenantId);
        }

        public async Task<ServiceResult> UserHasPermissionToView(Guid id)
        {
            // Tenant admins may view any report, with no check of publishing, activity or user
            // list.
            if (IsTenantAdmin)
                return new ServiceResultBuilder().BuildSuccess();
            await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
            var userId = _identityHandler.GetCurrentUserId();
            // Everyone else needs an active, published report of the current tenant that is either
            // open to all users or lists them.
            var allowed = await unitOfWork._context.Report.AnyAsync(x => x.Id == id && x.TenantId == TenantId && x.IsActive && x.IsPublished
                && (x.AreAllUsersHavePermission || x.Users.Any(u => u.Id == userId)));
            return allowed ? new ServiceResultBuilder().BuildSuccess() : new ServiceResultBuilder().BuildError(Resources.App.NotAuthorized);
        }

        public void SetIdentityHandler(IIdentityHandler identityHandler)
        {
            // Later tenant, admin and user lookups in this instance use the new handler.
            _identityHandler = identityHandler;
        }
    }
}

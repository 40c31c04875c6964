/*
 * Loads reports for one tenant through the context inherited from RepositoryBase, each method
 * building its own query on the Report set or on the AIReport, DashboardReport and EmailReport
 * sets. GetList and GetUsersAIReports add publication and per-user permission checks unless the
 * caller is an admin. Single-report loaders return null when the id is missing or belongs to
 * another tenant, and they differ mainly in which related data they eager-load, so callers must
 * pick the loader whose graph they read.
 */
using Microsoft.EntityFrameworkCore;
using Bridatec.Data.Enums;
using Bridatec.Data.Models;
using Bridatec.Data.ViewModels;

namespace Bridatec.Data.Repositories;

public class ReportRepository : RepositoryBase<Report>
{
    public ReportRepository(ApplicationDbContext context) : base(context) { }

    /// <summary>
    /// Every filter sits in one Where. A null tagId or dataServeTypeCodeId, an empty name or an
    /// onlyFavorites of 0 switches its filter off, and any other onlyFavorites value keeps only
    /// reports the user follows. Names match case-insensitively as substrings, so "sal" finds
    /// "Sales Q1".
    /// </summary>
    public async Task<List<Report>> GetList(
        Guid userId,
        string name,
        Guid? tagId,
        Guid? dataServeTypeCodeId,
        int onlyFavorites,
        bool isAdmin,
        Guid tenantId)
    {
        var query = _context.Report.Include(x => x.Tags)
            .Where(x =>
            x.IsActive
            && x.TenantId == tenantId
            && (tagId == null || x.Tags.Any(y => y.Id == tagId))
            && (dataServeTypeCodeId == null || x.DataServeTypeCodeId == dataServeTypeCodeId)
            && (onlyFavorites == 0 || x.Follows.Any(y => y.UserId == userId))
            && (string.IsNullOrEmpty(name) || x.Name.ToLower().Contains(name.ToLower())));

        // Non-admins see only published reports that are open to all users or list this user among
        // Users; admins also see unpublished ones.
        if (!isAdmin)
        {
            query = query.Where(x => x.IsPublished && (x.AreAllUsersHavePermission || x.Users.Any(y => y.Id == userId)));
        }

        return await query.OrderBy(x => x.Name).ToListAsync();
    }


    /// <summary>
    /// Keeps active reports that have been generated at least once and returns up to n of them,
    /// newest generation first, with tags and the user who last generated each.
    /// </summary>
    public async Task<List<Report>> GetLatestN(int n, Guid tenantId)
    {
        return await _context.Report.Include(x => x.Tags).Include(x => x.LastGeneratedByUser)
            .Where(x =>
            x.IsActive && x.TenantId == tenantId
            && x.LastGenerationDate != null)
            .OrderByDescending(x => x.LastGenerationDate).Take(n).ToListAsync();
    }

    /// <summary>
    /// Projects to name and id only, so no full Report entities are loaded.
    /// </summary>
    public async Task<List<StandartDropdownViewModel>> GetListAsDropdownList(Guid tenantId)
    {
        var list = await _context.Report
            .Where(x => x.IsActive && x.TenantId == tenantId)
            .Select(x => new StandartDropdownViewModel
            {
                Name = x.Name,
                Id = x.Id,
            }).OrderBy(x => x.Name).ToListAsync();
        return list;
    }

    /// <summary>
    /// Runs synchronously and spans all tenants, returning every active email-type report with its
    /// EmailReport loaded.
    /// </summary>
    public List<Report> GetEmailReportList()
    {
        return _context.Report.Include(x => x.EmailReport).Where(x => x.IsActive && x.DataServeTypeCodeId == Enums.Enums.DataServeType.Email.Id).ToList();
    }

    /// <summary>
    /// Does not filter on IsActive, so inactive reports load too. The string path loads each
    /// dashboard's sections, and the AIReport chain reaches the data connection's source code.
    /// </summary>
    public async Task<Report> GetForEdit(Guid id, Guid tenantId)
    {
        return await _context.Report.Include(x => x.AIReport)
            .ThenInclude(x => x.DataConnection)
            .ThenInclude(x => x.ConnectionSourceCode)
            .Include("DashboardReport.DashboardSections")
            .Include(x => x.EmailReport)
            .Include(x => x.ReportParameters)
            .Include(x => x.Users)
            .Include(x => x.Tags).FirstOrDefaultAsync(x => x.Id == id && x.TenantId == tenantId);
    }

    /// <summary>
    /// Unlike GetForEdit, skips the AI connections but loads each section's component type and each
    /// parameter's type.
    /// </summary>
    public async Task<Report> GetWithAllProperties(Guid id, Guid tenantId)
    {
        return await _context.Report.Include(x => x.AIReport)
            .Include(x => x.EmailReport)
            .Include("DashboardReport.DashboardSections.ReportComponentTypeCode")
            .Include("ReportParameters.ParameterTypeCode")
            .Include(x => x.Users)
            .Include(x => x.Tags).FirstOrDefaultAsync(x => x.Id == id && x.TenantId == tenantId);
    }

    /// <summary>
    /// Returns only an active report and loads each dashboard section's connection.
    /// </summary>
    public async Task<Report> GetWithConnection(Guid id, Guid tenantId)
    {
        return await _context.Report
            .Include("DashboardReport.DashboardSections.Connection")
            .FirstOrDefaultAsync(x => x.IsActive && x.Id == id && x.TenantId == tenantId);
    }

    /// <summary>
    /// Loads the same graph as GetWithAllProperties, minus users and tags.
    /// </summary>
    public async Task<Report> GetForExport(Guid id, Guid tenantId)
    {
        return await _context.Report.Include(x => x.AIReport)
            .Include(x => x.EmailReport)
            .Include("DashboardReport.DashboardSections.ReportComponentTypeCode")
            .Include("ReportParameters.ParameterTypeCode")
            .FirstOrDefaultAsync(x => x.Id == id && x.TenantId == tenantId);
    }

    public async Task<Report> GetEmailReport(Guid id, Guid tenantId)
    {
        return await _context.Report.Include(x => x.Users)
            .Include(x => x.EmailReport)
            .Include("ReportParameters.ParameterTypeCode")
            .Include("DashboardReport.DashboardSections.Connection")
            .FirstOrDefaultAsync(x => x.IsActive && x.Id == id && x.TenantId == tenantId);
    }

    /// <summary>
    /// AIReport is included twice so that both its AIConnection and DataConnection branches load. A
    /// tenant admin gets every active AI report; other users need it published and either open to
    /// all or assigned to them, with their user row active in this tenant.
    /// </summary>
    public async Task<List<Report>> GetUsersAIReports(Guid userId, Guid tenantId, bool isTenantAdmin)
    {
        return await _context.Report
            .Include(x => x.AIReport).ThenInclude(x => x.AIConnection)
            .Include(x => x.AIReport).ThenInclude(x => x.DataConnection)
            .Where(x => x.IsActive && x.TenantId == tenantId
            && x.DataServeTypeCodeId == Enums.Enums.DataServeType.AI.Id
            && (isTenantAdmin || (x.IsPublished && (x.AreAllUsersHavePermission || x.Users.Any(y => y.Id == userId && y.IsActive && y.TenantId == tenantId))))
            )
            .ToListAsync();
    }
    /// <summary>
    /// Uses no includes and no IsActive filter, returning only the bare report row.
    /// </summary>
    public async Task<Report> GetReportRaw(Guid id, Guid tenantId)
    {
        return await _context.Report.FirstOrDefaultAsync(x => x.Id == id && x.TenantId == tenantId);
    }
    /// <summary>
    /// Matches through the Report navigation, so the tenant check applies to the owning report; the
    /// dashboard and email lookups below use the same pattern.
    /// </summary>
    public async Task<AIReport> GetAIReportByReportIdRaw(Guid reportId, Guid tenantId)
    {
        return await _context.AIReport.FirstOrDefaultAsync(x => x.Report.Id == reportId && x.Report.TenantId == tenantId);
    }

    public async Task<DashboardReport> GetDashboardReportByReportIdRaw(Guid reportId, Guid tenantId)
    {
        return await _context.DashboardReport.FirstOrDefaultAsync(x => x.Report.Id == reportId && x.Report.TenantId == tenantId);
    }

    public async Task<EmailReport> GetEmailReportByReportIdRaw(Guid reportId, Guid tenantId)
    {
        return await _context.EmailReport.FirstOrDefaultAsync(x => x.Report.Id == reportId && x.Report.TenantId == tenantId);
    }

}

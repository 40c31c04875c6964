using Bridatec.Data.Models;
using Bridatec.Services.BackgroundJobs.Jobs;
using Hangfire;
using Microsoft.EntityFrameworkCore;

namespace Bridatec.Services.BackgroundJobs;

/// <summary>
/// Registers the recurring jobs at start: job storage is in memory, so they are lost when the
/// program stops.
/// </summary>
public class InitializeScheduledJobs(ICleanShareFolderJob cleanShareFolderJob, ICheckSaasLicenseJob checkSaasLicenseJob,
    IReportService reportService, IDbContextFactory<ApplicationDbContext> dbFactory) : IInitializeScheduledJobs
{
    public void Init()
    {
        cleanShareFolderJob.Run();
        checkSaasLicenseJob.Run();
        reportService.AddAllEmailReportsToQueue();

        using var context = dbFactory.CreateDbContext();
        foreach (var cache in context.Cache.Where(x => x.IsActive && x.Cron != null && x.Cron != "").ToList())
            RecurringJob.AddOrUpdate<CachingService>(CachingService.RefreshJobId(cache.Id), x => x.FillCache(cache.Id), cache.Cron);
    }
}

/*
 * Gives TenantSettings records the shared data access of RepositoryBase and adds no queries of its
 * own.
 */
using Microsoft.EntityFrameworkCore;
using Bridatec.Data.Models;
using Bridatec.Data.ViewModels;

namespace Bridatec.Data.Repositories
{
    public class ApplicationSettingsRepository : RepositoryBase<TenantSettings>
    {
        public ApplicationSettingsRepository(ApplicationDbContext context) : base(context)
        {

        }
    }
}

/*
 * Loads AI model records through the context inherited from RepositoryBase, eager-loading each
 * model's connection source code. The single-record lookups also load the source-specific
 * templates. When a tenant is given, a null TenantId marks a model shared by all tenants, so
 * queries return both shared models and those owned by that tenant.
 */
using Microsoft.EntityFrameworkCore;
using Bridatec.Data.Models;
using Bridatec.Data.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bridatec.Data.Repositories
{
    public class AIModelRepository : RepositoryBase<AIModel>
    {
        public AIModelRepository(ApplicationDbContext context) : base(context)
        {

        }

        /// <summary>
        /// No tenant filter is applied, unlike the overload below, so any model with this id is
        /// returned.
        /// </summary>
        public async Task<AIModel> Get(Guid id)
        {
            return await _context.AIModel
                .Include(x => x.AIConnectionSourceCode)
                .Include(x => x.AIModelSourceSpesificTemplates)
                .FirstOrDefaultAsync(x => x.Id == id);
        }
        /// <summary>
        /// A model matches when it is shared (null TenantId) or owned by tenantId, so a null
        /// tenantId yields only shared models.
        /// </summary>
        public async Task<AIModel> Get(Guid id, Guid? tenantId)
        {
            return await _context.AIModel
                .Include(x => x.AIConnectionSourceCode)
                .Include(x => x.AIModelSourceSpesificTemplates)
                .FirstOrDefaultAsync(x => x.Id == id && (x.TenantId == null || x.TenantId == tenantId));
        }

        public async Task<List<AIModel>> GetList(Guid? sourceId, Guid tenantId)
        {
            // A null sourceId turns off the source filter. The ordering groups rows by TenantId,
            // then sorts by the source's DisplayName_EN and then by model name.
            return await _context.AIModel.Include(x => x.AIConnectionSourceCode)
                .Where(x => x.IsActive && (sourceId == null || x.AIConnectionSourceCodeId == sourceId) && (x.TenantId == null || x.TenantId == tenantId))
                .OrderBy(x => x.TenantId)
                .ThenBy(x => x.AIConnectionSourceCode.DisplayName_EN)
                .ThenBy(x => x.Name)
                .ToListAsync();
        }
    }
}

/*
 * Reads cache entries for one tenant, each with its Connection loaded, through the context
 * inherited from RepositoryBase.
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
    public class CacheRepository : RepositoryBase<Cache>
    {
        public CacheRepository(ApplicationDbContext context) : base(context)
        {

        }

        public async Task<List<Cache>> GetList(Guid tenantId)
        {
            return await _context.Cache.Include(x => x.Connection).Where(x => x.IsActive && x.TenantId == tenantId).ToListAsync();
        }
        /// <summary>
        /// Unlike GetList, this lookup ignores IsActive, so an inactive entry is still returned
        /// when its id and tenant match. It returns null when nothing matches.
        /// </summary>
        public async Task<Cache> Get(Guid id, Guid tenantId)
        {
            return await _context.Cache.Include(x => x.Connection).FirstOrDefaultAsync(x => x.Id == id && x.TenantId == tenantId);
        }
    }
}

/*
 * Reads connections belonging to a single tenant, and both queries load the source type code and
 * source code navigations.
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
    public class ConnectionRepository : RepositoryBase<Connection>
    {
        public ConnectionRepository(ApplicationDbContext context) : base(context)
        {

        }

        /// <summary>
        /// When connectionSourceTypeCodeId is null, the type filter drops out and every active
        /// connection of the tenant is returned. Otherwise only connections with that source type
        /// are returned.
        /// </summary>
        public async Task<List<Connection>> GetList(Guid tenantId, Guid? connectionSourceTypeCodeId = null)
        {
            return await _context.Connection
                .Include(x => x.ConnectionSourceTypeCode)
                .Include(x => x.ConnectionSourceCode)
                .Where(x =>
                    x.IsActive &&
                    x.TenantId == tenantId &&
                    (!connectionSourceTypeCodeId.HasValue || x.ConnectionSourceTypeCodeId == connectionSourceTypeCodeId.Value)
                )
                .ToListAsync();
        }

        /// <summary>
        /// Ignores IsActive, so an inactive connection is returned if its id and tenant match. It
        /// returns null when none does.
        /// </summary>
        public async Task<Connection> Get(Guid id, Guid tenantId)
        {
            return await _context.Connection
                .Include(x => x.ConnectionSourceTypeCode)
                .Include(x => x.ConnectionSourceCode)
                .AsQueryable()
                .FirstOrDefaultAsync(x => x.Id == id && x.TenantId == tenantId);
        }

    }
}

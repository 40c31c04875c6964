/*
 * Returns a tenant's active tags sorted by TagName, querying the shared context from
 * RepositoryBase; all other operations come from the base class.
 */
using Microsoft.EntityFrameworkCore;
using Bridatec.Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bridatec.Data.Repositories;

public class TagRepository : RepositoryBase<Tag>
{
    public TagRepository(ApplicationDbContext context) : base(context) { }

    public async Task<List<Tag>> GetList(Guid tenantId)
    {
        return await _context.Tag.Where(x => x.IsActive && x.TenantId == tenantId).OrderBy(x => x.TagName).ToListAsync();
    }
}

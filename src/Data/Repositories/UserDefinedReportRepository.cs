/*
 * Reads user-defined reports through the context inherited from RepositoryBase: GetList filters by
 * owner and report section, while Get looks up a single row by id.
 */
using Microsoft.EntityFrameworkCore;
using Bridatec.Common;
using Bridatec.Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Bridatec.Data.Repositories;

public class UserDefinedReportRepository : RepositoryBase<UserDefinedReport>
{
    public UserDefinedReportRepository(ApplicationDbContext context) : base(context) { }

    public async Task<List<UserDefinedReport>> GetList(Guid userId, Guid reportSectionId)
    {
        return await _context.UserDefinedReport.Where(x => x.IsActive
        && x.UserId == userId
        && x.ReportSectionId == reportSectionId).ToListAsync();
    }

    /// <summary>
    /// Returns the row whatever its IsActive flag or owner, or null if the id is unknown.
    /// </summary>
    public async Task<UserDefinedReport> Get(Guid id)
    {
        return await _context.UserDefinedReport.FirstOrDefaultAsync(x => x.Id == id);
    }
}

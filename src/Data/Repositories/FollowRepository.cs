/*
 * Looks up follow records that link a user to a report.
 */
using Microsoft.EntityFrameworkCore;
using Bridatec.Data.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bridatec.Data.Repositories
{
    public class FollowRepository : RepositoryBase<Follow>
    {
        public FollowRepository(ApplicationDbContext context) : base(context)
        {

        }

        /// <summary>
        /// Only follows with IsActive set are found here, while CheckIsUserFollow counts inactive
        /// ones too, so the two can disagree for the same user and report.
        /// </summary>
        public async Task<Follow> Get(Guid? reportId, Guid userId)
        {
            return await _context.Follow.AsQueryable().FirstOrDefaultAsync(x => x.IsActive && x.UserId == userId && x.ReportId == reportId);
        }

        public async Task<bool> CheckIsUserFollow(Guid reportId, Guid userId)
        {
            return await _context.Follow.AsQueryable().AnyAsync(x => x.UserId == userId && x.ReportId == reportId);
        }
    }
}

/*
 * Reads report parameters and user parameters, along with the UserParameterUser rows that link a
 * user to a user parameter.
 */
using Microsoft.EntityFrameworkCore;
using Bridatec.Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bridatec.Data.Repositories
{
    public class ReportParameterRepository : RepositoryBase<ReportParameter>
    {
        public ReportParameterRepository(ApplicationDbContext context) : base(context)
        {

        }

        /// <summary>
        /// A null typeId returns every active report parameter. Otherwise only those with that
        /// ParameterTypeCodeId are returned, each with its ParameterTypeCode loaded.
        /// </summary>
        public async Task<List<ReportParameter>> GetList(Guid? typeId)
        {
            return await _context.ReportParameter
                .Include(x => x.ParameterTypeCode)
                .Where(x => x.IsActive && (typeId == null || x.ParameterTypeCodeId == typeId))
                .ToListAsync();
        }

        /// <summary>
        /// Returns all link rows for the user, with no IsActive filter.
        /// </summary>
        public async Task<List<UserParameterUser>> GetUserParameterList(Guid userId)
        {
            return await _context.UserParameterUser.AsQueryable().Where(x => x.UserId == userId).ToListAsync();
        }
        /// <summary>
        /// Returns null when the user has no link to that parameter.
        /// </summary>
        public async Task<UserParameterUser> GetUserParameter(Guid userId,Guid parameterId)
        {
            return await _context.UserParameterUser.AsQueryable().FirstOrDefaultAsync(x => x.UserId == userId && x.UserParameterId == parameterId);
        }
        /// <summary>
        /// Looks up by id without an IsActive check, unlike the list below, which returns only
        /// active parameters.
        /// </summary>
        public async Task<UserParameter> GetUserParameter(Guid id)
        {
            return await _context.UserParameter.AsQueryable().FirstOrDefaultAsync(x => x.Id == id);
        }

        public async Task<List<UserParameter>> GetUserParameterList()
        {
            return await _context.UserParameter.AsQueryable().Where(x => x.IsActive).ToListAsync();
        }
    }
}

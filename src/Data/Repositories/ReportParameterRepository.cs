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

        public async Task<List<ReportParameter>> GetList(Guid? typeId)
        {
            // A null typeId returns every active report parameter, with its type code loaded.
            var codeList = await _context.ReportParameter
                .Include(x => x.ParameterTypeCode)
                .Where(x => x.IsActive && (typeId == null || x.ParameterTypeCodeId == typeId))
                .ToListAsync();

            return codeList;
        }

        public async Task<List<UserParameterUser>> GetUserParameterList(Guid userId)
        {
            // All of this user's parameter values are returned, with no IsActive filter.
            var data = await _context.UserParameterUser.AsQueryable().Where(x => x.UserId == userId).ToListAsync();


            return data;
        }
        public async Task<UserParameterUser> GetUserParameter(Guid userId,Guid parameterId)
        {
            // FirstOrDefaultAsync gives null when the user has no value stored for this parameter.
            var data = await _context.UserParameterUser.AsQueryable().FirstOrDefaultAsync(x => x.UserId == userId && x.UserParameterId == parameterId);


            return data;
        }
        public async Task<UserParameter> GetUserParameter(Guid id)
        {
            var data = await _context.UserParameter.AsQueryable().FirstOrDefaultAsync(x => x.Id == id);


            return data;
        }

        public async Task<List<UserParameter>> GetUserParameterList()
        {
            var data = await _context.UserParameter.AsQueryable().Where(x => x.IsActive).ToListAsync();


            return data;
        }
    }
}

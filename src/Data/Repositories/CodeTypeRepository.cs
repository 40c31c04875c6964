/*
 * Reads code types and their codes, two lookup tables in which each Code points to its CodeType
 * through CodeTypeId. The code lists built here hold only active codes sorted by DisplayOrder. The
 * single-record lookups by id do not check IsActive.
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
    public class CodeTypeRepository : RepositoryBase<CodeType>
    {
        public CodeTypeRepository(ApplicationDbContext context) : base(context)
        {

        }

        public async Task<CodeType> Get(Guid id)
        {
            return await _context.CodeType.AsQueryable().FirstOrDefaultAsync(x => x.Id == id);
        }
        public async Task<Code> GetCode(Guid id)
        {
            return await _context.Code.AsQueryable().FirstOrDefaultAsync(x => x.Id == id);
        }

        /// <summary>
        /// Only the types are filtered by IsActive and sorted by DisplayName_TR. The included Code
        /// collection holds every code of each type, active or not.
        /// </summary>
        public async Task<List<CodeType>> GetList()
        {
            return await _context.CodeType.Include(x => x.Code).Where(x => x.IsActive).OrderBy(x => x.DisplayName_TR).ToListAsync();
        }

        public async Task<CodeType> GetCodeTypeByProgrammaticName(string name)
        {
            // FirstOrDefaultAsync yields null when no code type has this name, and null is returned.
            var codelist = await _context.CodeType.AsQueryable().FirstOrDefaultAsync(x => x.ProgrammaticName == name);
            if (codelist is null)
                return null;


            // Replaces the Code collection with a separate query so that only active codes, in
            // DisplayOrder, are attached. The type itself was found without checking its IsActive
            // flag.
            codelist.Code = await _context.Code.AsQueryable().Where(x => x.CodeTypeId == codelist.Id && x.IsActive).OrderBy(x => x.DisplayOrder).ToListAsync();


            return codelist;
        }

        public async Task<List<Code>> GetCodeListByCodeTypeId(Guid codeTypeId)
        {
            return await _context.Code.AsQueryable().Where(x => x.CodeTypeId == codeTypeId && x.IsActive).OrderBy(x => x.DisplayOrder).ToListAsync();
        }
        /// <summary>
        /// Narrows the type's active codes to those whose ValueAsGuid equals the given value. An
        /// empty list means there was no match.
        /// </summary>
        public async Task<List<Code>> GetCodeListByCodeTypeIdAndValueAsGuid(Guid codeTypeId, Guid valueAsGuid)
        {
            return await _context.Code.AsQueryable().Where(x => x.CodeTypeId == codeTypeId && x.ValueAsGuid == valueAsGuid && x.IsActive).OrderBy(x => x.DisplayOrder).ToListAsync();
        }


    }
}

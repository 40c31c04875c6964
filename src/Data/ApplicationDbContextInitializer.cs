/*
 * Brings the database up to date and seeds it when the app starts. Pending migrations are applied
 * first. Code types, codes and AI models are then read from JSON setup files, and only entries
 * whose Id is not already stored are added. A default country code is added if none exists. All of
 * this is committed with one save. Three roles are then created by name through the role manager
 * if they are missing.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Bridatec.Common;
using Bridatec.Data.Enums;
using Bridatec.Data.Models;
using Bridatec.Utils;

namespace Bridatec.Data;

public class ApplicationDbContextInitializer : IApplicationDbContextInitializer
{
    private readonly ApplicationDbContext _context;
    private readonly SetupFileHandler _setupFileHandler;
    private readonly RoleManager<IdentityRole<Guid>> _roleManager;

    public ApplicationDbContextInitializer(ApplicationDbContext context, IWebHostEnvironment hostingEnvironment, RoleManager<IdentityRole<Guid>> roleManager)
    {
        _context = context;
        // The setup file reader is built here from the hosting environment rather than injected.
        _setupFileHandler = new SetupFileHandler(hostingEnvironment);
        _roleManager = roleManager;
    }

    public void Initialize()
    {
        // Migrating before any seeding query matters, because the seeded tables may not exist yet.
        if (_context.Database.GetPendingMigrations().Any())
            _context.Database.Migrate();

        //Load CodeTypes
        var codeTypes = _setupFileHandler.GetFileContent<List<CodeType>>("codetypes.json");
        foreach (var item in codeTypes)
        {
            // The check is by Id only, so on later runs an entry whose Id is already stored is
            // skipped, even if its file content changed.
            if (_context.CodeType.Any(x => x.Id == item.Id) == false)
            {
                _context.CodeType.Add(item);
            }
        }

        //Load Codes
        var codes = _setupFileHandler.GetFileContent<List<Code>>("codes.json");
        foreach (var item in codes)
        {
            if (_context.Code.Any(x => x.Id == item.Id) == false)
            {
                _context.Code.Add(item);
            }
        }

        if (_context.Code.Any(x => x.CodeTypeId == Enums.Enums.Country.CodeListType.CodelistTypeId) == false)
        {
            var code = new Code
            {
                Id = Guid.NewGuid(),
                CodeTypeId = Enums.Enums.Country.CodeListType.CodelistTypeId,
                DisplayName_EN = "Turkey",
                DisplayName_TR = "Türkiye",
                IsActive = true
            };
            _context.Code.Add(code);
        }

        //Load AIModel
        var aimodels = _setupFileHandler.GetFileContent<List<AIModel>>("aimodels.json");
        foreach (var item in aimodels)
        {
            if (_context.AIModel.Any(x => x.Id == item.Id) == false)
            {
                _context.AIModel.Add(item);
            }
        }

        // One save commits every seeded item from this method together, before any role work
        // starts.
        _context.SaveChanges();

        // create Roles
        if (_roleManager.FindByNameAsync(Constants.TenantUserRole).Result == null)
        {
            var identityRole = new IdentityRole<Guid>()
            {
                Id = Guid.NewGuid(),
                Name = Constants.TenantUserRole
            };
            // Result blocks until the async role creation finishes, so each role exists before the
            // next lookup.
            IdentityResult roleResult = _roleManager.CreateAsync(identityRole).Result;
        }

        // create Editor Role
        if (_roleManager.FindByNameAsync(Constants.EditorRole).Result == null)
        {
            var identityRole = new IdentityRole<Guid>()
            {
                Id = Guid.NewGuid(),
                Name = Constants.EditorRole
            };
            IdentityResult roleResult = _roleManager.CreateAsync(identityRole).Result;
        }

        // create Tenant Admin Role
        if (_roleManager.FindByNameAsync(Constants.TenantAdminRole).Result == null)
        {
            var identityRole = new IdentityRole<Guid>()
            {
                Id = Guid.NewGuid(),
                Name = Constants.TenantAdminRole
            };
            IdentityResult roleResult = _roleManager.CreateAsync(identityRole).Result;
        }

    }
}

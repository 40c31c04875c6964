/*
 * Looks up users by token and answers role and claim membership questions from the database. Each
 * method builds its own wrapper from the injected context factory and disposes it on return, so
 * calls share no context state. Token lookups consider only active, non-deleted users and read
 * without change tracking.
 */
using System.Security.Claims;
using AutoMapper;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Bridatec.Data;
using Bridatec.Data.Models;

namespace Bridatec.Services;

public class WidgetService : IWidgetService
{

    private readonly IDbContextFactory<ApplicationDbContext> _dbFactory;

    public WidgetService(IDbContextFactory<ApplicationDbContext> dbFactory)
    {
        _dbFactory = dbFactory;
    } 
    public async Task<User> Get(string token)
    {
         
        
        await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);

        // Yields null when no active, non-deleted user holds the token.
        return await unitOfWork._context.User.AsNoTracking().FirstOrDefaultAsync(x => x.Token == token && x.IsActive == true && x.IsDeleted == false);
        
   
    }

    public async Task<bool> CheckToken(string token)
    {
        await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);

        var user = await unitOfWork._context.User.AsNoTracking().FirstOrDefaultAsync(x=> x.Token == token && x.IsDeleted == false && x.IsActive == true);

        if (user == null)
            return false;

        // Expiry must lie strictly after the local current time, so a token expiring exactly now
        // is rejected.
        return user.TokenExpireDate > DateTime.Now;
    }
    
    public async Task<bool> IsInRole(Guid userId, string roleName)
    {
        
        await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);


        var roleId =await (from userRole in unitOfWork._context.UserRoles
                    join role in unitOfWork._context.Roles on userRole.RoleId equals role.Id
                    where userRole.UserId == userId && role.Name == roleName
                    select role.Id).FirstOrDefaultAsync();
        
       
        // With no matching joined row, FirstOrDefaultAsync returns Guid.Empty, which therefore
        // means the user lacks the role.
        return roleId != Guid.Empty;
    }

    public async Task<bool> IsHaveAFeature(Guid userId, string claimName, string claimValue)
    {
        
        await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);

        // Claim type and value must both match for this user; any one matching row suffices.
        var claim = await unitOfWork._context.UserClaims
            .FirstOrDefaultAsync(x => x.UserId == userId && x.ClaimType == claimName && x.ClaimValue == claimValue);

        return claim != null;
        
    }
}

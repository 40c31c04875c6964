/*
 * Manages the current tenant's users, with UserManager doing account writes and
 * ApplicationDbContext, through UnitOfWorkWrapper, doing reads and parameter values. The tenant
 * admin and owner flags live as user claims valued "True"; FillClaims reads them in one query to
 * set view-model flags, and SetTenantAdmin keeps the admin claim and its role in step. Save
 * updates or creates the account, then sets admin state, replaces parameter values in a separate
 * unit of work, and returns the user re-read through Get. The tenant owner cannot be deleted and,
 * unless the Truncate setting is on, cannot be edited.
 */
using System.Security.Claims;
using AutoMapper;
using Bridatec.Common;
using Bridatec.Common.ServiceResult;
using Bridatec.Data;
using Bridatec.Data.Models;
using Bridatec.Data.Pocos;
using Bridatec.Data.ViewModels;
using Bridatec.Utils.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Bridatec.Services;

/// <summary>
/// The users of the current tenant. The tenant admin and owner flags are user claims with the
/// value "True"; deleting is soft.
/// </summary>
public class UserService : IUserService
{
    private readonly IDbContextFactory<ApplicationDbContext> _dbFactory;
    private readonly UserManager<User> _userManager;
    private readonly IMapper _mapper;
    private readonly IIdentityHandler _identityHandler;
    private readonly AppSettings _settings;

    public UserService(IDbContextFactory<ApplicationDbContext> dbFactory, UserManager<User> userManager, IMapper mapper, IIdentityHandler identityHandler, IOptions<AppSettings> options)
    {
        _dbFactory = dbFactory;
        _userManager = userManager;
        _mapper = mapper;
        _identityHandler = identityHandler;
        _settings = options.Value;
    }

    /// <summary>
    /// true.ToString() gives "True", the claim value every flag check compares against.
    /// </summary>
    private static readonly string True = true.ToString();

    /// <summary>Sets the admin and owner flags of the view models from the users' claims.</summary>
    private static async Task FillClaims(UnitOfWorkWrapper unitOfWork, IEnumerable<UserViewModel> users)
    {
        var ids = users.Select(x => x.Id.Value).ToList();
        // One query fetches both flag claims for all the given users, keeping only claims whose
        // value is exactly "True".
        var claims = await unitOfWork._context.UserClaims
            .Where(x => ids.Contains(x.UserId) && x.ClaimValue == True && (x.ClaimType == Constants.IsTenantAdmin || x.ClaimType == Constants.IsTenantOwner))
            .ToListAsync();
        foreach (var user in users)
        {
            // For example, a user with only an IsTenantAdmin claim valued "True" gets
            // IsTenantAdmin true and TenantOwner false.
            user.IsTenantAdmin = claims.Any(x => x.UserId == user.Id && x.ClaimType == Constants.IsTenantAdmin);
            user.TenantOwner = claims.Any(x => x.UserId == user.Id && x.ClaimType == Constants.IsTenantOwner);
        }
    }

    public async Task<UserViewModel> Get(Guid id)
    {
        await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
        // Deleted users and users of other tenants give null, and the user is loaded with its
        // parameter values.
        var user = await unitOfWork._context.User.AsNoTracking()
            .Include(x => x.UserParameters)
            .FirstOrDefaultAsync(x => x.Id == id && x.TenantId == _identityHandler.GetCurrentTenantId() && !x.IsDeleted);
        if (user == null)
            return null;

        var vm = _mapper.Map<UserViewModel>(user);
        await FillClaims(unitOfWork, new[] { vm });
        return vm;
    }

    public Task<UserViewModel> GetCurrentUser() => Get(_identityHandler.GetCurrentUserId());

    public async Task<List<T>> GetList<T>()
    {
        await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
        var tenantId = _identityHandler.GetCurrentTenantId();
        var users = await unitOfWork._context.User.AsNoTracking()
            .Where(x => x.TenantId == tenantId && !x.IsDeleted)
            .OrderBy(x => x.NameSurname)
            .ToListAsync();

        // Users come ordered by name; the flags are filled only when T is UserViewModel, and other
        // target types get none.
        var list = _mapper.Map<List<T>>(users);
        if (list is List<UserViewModel> userViewModels)
            await FillClaims(unitOfWork, userViewModels);
        return list;
    }

    public async Task<ServiceResult<UserViewModel>> Save(UserViewModel vm)
    {
        var tenantId = _identityHandler.GetCurrentTenantId();
        User user;
        if (vm.Id.HasValue)
        {
            // Only a non-deleted user of the current tenant can be edited.
            user = await _userManager.Users.FirstOrDefaultAsync(x => x.Id == vm.Id && x.TenantId == tenantId && !x.IsDeleted);
            if (user == null)
                return new ServiceResultBuilder<UserViewModel>().BuildError("User not found.");
            var claims = await _userManager.GetClaimsAsync(user);
            // An account holding the owner claim can be edited only when the Truncate setting is
            // on.
            if (!_settings.Truncate && claims.Any(x => x.Type == Constants.IsTenantOwner && x.Value == True))
                return new ServiceResultBuilder<UserViewModel>().BuildError("The tenant owner cannot be edited.");

            user.NameSurname = vm.NameSurname;
            user.Email = vm.Email;
            // The login name follows the e-mail address.
            user.UserName = vm.Email;
            user.IsActive = vm.IsActive;
            user.IntegrationUserId = vm.IntegrationUserId;
            var updated = await _userManager.UpdateAsync(user);
            if (!updated.Succeeded)
                return Error(updated);
            // An empty password keeps the current one.
            if (!string.IsNullOrEmpty(vm.Password))
            {
                // A reset token is generated and used at once, so the new password is set without
                // the old one.
                var reset = await _userManager.ResetPasswordAsync(user, await _userManager.GeneratePasswordResetTokenAsync(user), vm.Password);
                if (!reset.Succeeded)
                    return Error(reset);
            }
        }
        else
        {
            user = new User
            {
                UserName = vm.Email,
                Email = vm.Email,
                EmailConfirmed = true,
                NameSurname = vm.NameSurname,
                IntegrationUserId = vm.IntegrationUserId,
                TenantId = tenantId,
                IsActive = vm.IsActive
            };
            // A missing password is passed as empty, leaving UserManager's password validation to
            // accept or reject it.
            var created = await _userManager.CreateAsync(user, vm.Password ?? string.Empty);
            if (!created.Succeeded)
                return Error(created);
        }

        // Runs for new and existing users alike once the account write has succeeded and user.Id
        // is known; these steps are separate writes.
        await SetTenantAdmin(user, vm.IsTenantAdmin);
        await SaveParameters(user.Id, vm.UserParameters);

        // The result is re-read through Get, so its flags come from the stored claims.
        return new ServiceResultBuilder<UserViewModel>().BuildSuccess(await Get(user.Id));
    }

    /// <summary>
    /// All Identity error descriptions are joined with spaces into one message.
    /// </summary>
    private static ServiceResult<UserViewModel> Error(IdentityResult result)
        => new ServiceResultBuilder<UserViewModel>().BuildError(string.Join(" ", result.Errors.Select(x => x.Description)));

    /// <summary>Sets or removes the tenant admin claim with its matching role.</summary>
    private async Task SetTenantAdmin(User user, bool isTenantAdmin)
    {
        var claims = await _userManager.GetClaimsAsync(user);
        var adminClaims = claims.Where(x => x.Type == Constants.IsTenantAdmin).ToList();
        // Every existing admin claim is removed before at most one is added, so repeated saves
        // leave no duplicates.
        if (adminClaims.Count > 0)
            await _userManager.RemoveClaimsAsync(user, adminClaims);
        if (isTenantAdmin)
            await _userManager.AddClaimAsync(user, new Claim(Constants.IsTenantAdmin, True));

        var role = isTenantAdmin ? Constants.TenantAdminRole : Constants.TenantUserRole;
        var otherRole = isTenantAdmin ? Constants.TenantUserRole : Constants.TenantAdminRole;
        // For example, making a user admin removes TenantUserRole if present and adds
        // TenantAdminRole if missing; revoking does the reverse.
        if (await _userManager.IsInRoleAsync(user, otherRole))
            await _userManager.RemoveFromRoleAsync(user, otherRole);
        if (!await _userManager.IsInRoleAsync(user, role))
            await _userManager.AddToRoleAsync(user, role);
    }

    /// <summary>Replaces the user's parameter values with the given ones.</summary>
    private async Task SaveParameters(Guid userId, List<UserParameterUserViewModel> parameters)
    {
        await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
        var stored = await unitOfWork._context.UserParameterUser.Where(x => x.UserId == userId).ToListAsync();
        // Values are replaced, not merged: all stored ones are removed and the given ones added in
        // the same commit.
        unitOfWork._context.UserParameterUser.RemoveRange(stored);
        // Entries without a UserParameterId are skipped.
        foreach (var parameter in parameters.Where(x => x.UserParameterId.HasValue))
        {
            var value = new NewEntityBuilder<UserParameterUser>().WithId().WithDates().Build();
            value.UserId = userId;
            value.UserParameterId = parameter.UserParameterId.Value;
            value.Value = parameter.Value;
            unitOfWork._context.UserParameterUser.Add(value);
        }
        await unitOfWork.Commit();
    }

    public async Task<ServiceResult<bool>> Delete(Guid id)
    {
        var user = await _userManager.Users.FirstOrDefaultAsync(x => x.Id == id && x.TenantId == _identityHandler.GetCurrentTenantId() && !x.IsDeleted);
        if (user == null)
            return new ServiceResultBuilder<bool>().BuildError("User not found.");
        // Self-deletion and deleting the tenant owner are refused before any change.
        if (user.Id == _identityHandler.GetCurrentUserId())
            return new ServiceResultBuilder<bool>().BuildError("You cannot delete yourself.");
        if ((await _userManager.GetClaimsAsync(user)).Any(x => x.Type == Constants.IsTenantOwner && x.Value == True))
            return new ServiceResultBuilder<bool>().BuildError("The tenant owner cannot be deleted.");

        // Delete is soft: the user is flagged deleted and deactivated, and tenant-scoped lookups
        // that check IsDeleted then skip it.
        user.IsDeleted = true;
        user.IsActive = false;
        await _userManager.UpdateAsync(user);
        return new ServiceResultBuilder<bool>().BuildSuccess(true);
    }

    public async Task<IEnumerable<string>> GenerateTwoFactoreAuthRecoveryCodes(Guid userId)
    {
        var user = await _userManager.Users.FirstOrDefaultAsync(x => x.Id == userId && x.TenantId == _identityHandler.GetCurrentTenantId());
        // Returns 10 new recovery codes, or none when the user is not in the current tenant.
        return user == null ? Enumerable.Empty<string>() : await _userManager.GenerateNewTwoFactorRecoveryCodesAsync(user, 10);
    }

    public async Task<bool> CheckToken(Guid userId)
    {
        await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
        var user = await unitOfWork._context.User.AsNoTracking().FirstOrDefaultAsync(x => x.Id == userId && x.IsActive && !x.IsDeleted);
        // A token counts only for an active, non-deleted user whose token is non-empty and expires
        // after now.
        return user != null && !string.IsNullOrEmpty(user.Token) && user.TokenExpireDate > DateTime.Now;
    }

    public async Task<bool> CheckLoggedInWithToken(Guid userId)
    {
        await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
        return await unitOfWork._context.User.AnyAsync(x => x.Id == userId && x.IsLoggedInWithToken);
    }

    public async Task MakeAllUsersPassiveExceptTenantOwner(Guid? tenantId = null)
    {
        tenantId ??= _identityHandler.GetCurrentTenantId();
        await using var unitOfWork = new UnitOfWorkWrapper(_dbFactory);
        // This query is left unexecuted, so it becomes a subquery of the user query below; users
        // holding an owner claim are excluded.
        var owners = unitOfWork._context.UserClaims.Where(x => x.ClaimType == Constants.IsTenantOwner && x.ClaimValue == True).Select(x => x.UserId);
        var users = await unitOfWork._context.User.Where(x => x.TenantId == tenantId && !owners.Contains(x.Id)).ToListAsync();
        // Users are only deactivated, not deleted.
        users.ForEach(x => x.IsActive = false);
        await unitOfWork.Commit();
    }
}

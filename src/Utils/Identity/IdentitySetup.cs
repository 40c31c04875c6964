/*
 * Adapts ASP.NET Core Identity for User and seeds the first tenant. The sign-in manager puts the
 * user's own active and deleted flags ahead of the base checks. The claims factory adds tenant and
 * name claims under the claim types that IdentityHandler reads back. FirstTenantInitializer acts
 * only on a database with no users: it saves a Tenant, creates its owner from FirstTenantSettings,
 * grants the admin and owner claims and the admin role, then saves the owner's id on the tenant.
 */
using System.Security.Claims;
using Bridatec.Common;
using Bridatec.Data.Models;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Bridatec.Utils.Identity;

/// <summary>
/// Refuses sign-in to users who are inactive or deleted.
/// </summary>
public class BridatecSignInManager(UserManager<User> userManager, IHttpContextAccessor contextAccessor, IUserClaimsPrincipalFactory<User> claimsFactory,
    IOptions<IdentityOptions> optionsAccessor, ILogger<SignInManager<User>> logger, IAuthenticationSchemeProvider schemes, IUserConfirmation<User> confirmation)
    : SignInManager<User>(userManager, contextAccessor, claimsFactory, optionsAccessor, logger, schemes, confirmation)
{
    /// <summary>
    /// The user's flags are tested first and &amp;&amp; short-circuits, so an inactive or deleted
    /// user is refused before the base confirmation checks run.
    /// </summary>
    public override async Task<bool> CanSignInAsync(User user)
        => user.IsActive && !user.IsDeleted && await base.CanSignInAsync(user);
}

/// <summary>
/// Adds the user's tenant and name to the signed-in principal, beside Identity's claims and roles.
/// </summary>
public class BridatecClaimsPrincipalFactory(UserManager<User> userManager, RoleManager<IdentityRole<Guid>> roleManager, IOptions<IdentityOptions> options)
    : UserClaimsPrincipalFactory<User, IdentityRole<Guid>>(userManager, roleManager, options)
{
    protected override async Task<ClaimsIdentity> GenerateClaimsAsync(User user)
    {
        // The base call supplies the id, user name, stored user claims and roles; the claims below
        // are added on top of them.
        var identity = await base.GenerateClaimsAsync(user);
        // A user with no tenant gets no TenantId claim, so GetCurrentTenantId gives Guid.Empty for
        // them.
        if (user.TenantId.HasValue)
            identity.AddClaim(new Claim(IdentityHandler.TenantIdClaim, user.TenantId.Value.ToString()));
        // A null or empty name adds no claim, and GetCurrentNameSurname then returns null.
        if (!string.IsNullOrEmpty(user.NameSurname))
            identity.AddClaim(new Claim(IdentityHandler.NameSurnameClaim, user.NameSurname));
        return identity;
    }
}

/// <summary>The "FirstTenant" settings: the tenant and owner created when the database holds no user.</summary>
public class FirstTenantSettings
{
    public string TenantName { get; set; }
    public string OwnerEmail { get; set; }
    public string OwnerPassword { get; set; }
    public string OwnerNameSurname { get; set; }
}

/// <summary>
/// Creates the first tenant and its owner, who is also its administrator, when no user exists.
/// </summary>
public class FirstTenantInitializer(ApplicationDbContext context, UserManager<User> userManager, IOptions<FirstTenantSettings> settings)
{
    public async Task Initialize()
    {
        // Any user in any tenant skips seeding, so calling this again once a user exists does
        // nothing.
        if (await context.Users.AnyAsync())
            return;

        var owner = settings.Value;
        // The Id is made here, not by the database, so tenant.Id is known for the owner below;
        // DateTime.Now is the server's local time.
        var tenant = new Tenant { Id = Guid.NewGuid(), Name = owner.TenantName, IsActive = true, DateCreated = DateTime.Now };
        context.Tenant.Add(tenant);
        await context.SaveChangesAsync();

        var user = new User
        {
            UserName = owner.OwnerEmail,
            Email = owner.OwnerEmail,
            EmailConfirmed = true,
            NameSurname = owner.OwnerNameSurname,
            TenantId = tenant.Id,
            IsActive = true
        };
        // CreateAsync runs Identity's user and password validators; a failure throws, with every
        // error description joined by single spaces.
        var result = await userManager.CreateAsync(user, owner.OwnerPassword);
        if (!result.Succeeded)
            throw new InvalidOperationException("The first tenant's owner could not be created: " + string.Join(" ", result.Errors.Select(x => x.Description)));

        // bool.ToString() gives "True", which becomes the value of both claims.
        await userManager.AddClaimAsync(user, new Claim(Constants.IsTenantAdmin, true.ToString()));
        await userManager.AddClaimAsync(user, new Claim(Constants.IsTenantOwner, true.ToString()));
        // AddToRoleAsync does not create the role, so Constants.TenantAdminRole must already
        // exist.
        await userManager.AddToRoleAsync(user, Constants.TenantAdminRole);

        // The owner link needs user.Id, which is set only by CreateAsync, so a second save
        // follows.
        tenant.OwnerUserId = user.Id;
        await context.SaveChangesAsync();
    }
}

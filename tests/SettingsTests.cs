/*
 * Service- and validator-level checks of the settings area run against one shared
 * NotTruncatedFactory fixture, which xUnit creates once for the class. Every test therefore sees
 * what earlier tests saved, such as users and the finance tag. The first test creates, edits and
 * deletes users through IUserService, then checks the stored result through Identity's
 * SignInManager. Other tests call the form validators directly. The last test switches
 * CurrentUICulture to check that rendered screens and validator messages follow it.
 */
using System.Globalization;
using Bridatec.Common;
using Bridatec.Common.ServiceResult;
using Bridatec.Data.Models;
using Bridatec.Data.ViewModels;
using Bridatec.Services;
using FluentValidation;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Bunit;
using Xunit;

namespace Bridatec.Tests;

/// <summary>The program in its SaaS mode, where the tenant owner can't be edited.</summary>
public class NotTruncatedFactory : BridatecFactory
{
    /// <summary>
    /// Overrides one configuration key in the constructor, so every test class that takes this
    /// fixture gets Truncate turned off.
    /// </summary>
    public NotTruncatedFactory()
    {
        Settings["AppSettings:Truncate"] = "false";
    }
}

/// <summary>
/// The fixture is shared across the tests in this class, so its database keeps what each test
/// writes.
/// </summary>
public class SettingsTests : IClassFixture<NotTruncatedFactory>
{
    private readonly NotTruncatedFactory _factory;

    public SettingsTests(NotTruncatedFactory factory)
    {
        _factory = factory;
    }

    [Fact]
    public async Task UsersAreCreatedAsAdminsRefusedBadPasswordsAndDeletedForGood()
    {
        using var scope = _factory.SignedInScope();
        var users = scope.ServiceProvider.GetRequiredService<IUserService>();
        var signIn = scope.ServiceProvider.GetRequiredService<SignInManager<User>>();

        var weak = await users.Save(new UserViewModel { Email = "weak@example.com", NameSurname = "Weak", Password = "123", IsActive = true });
        Assert.Equal(ServiceResultStatusEnum.Error, weak.Status);
        // Matched by substring, so this depends on the wording of the password-length message
        // under the current UI culture.
        Assert.Contains("at least 6 characters", weak.Message);

        // IsTenantAdmin is set on the view model; the claim check below shows it is also stored as
        // an Identity claim.
        var admin = (await users.Save(new UserViewModel { Email = "admin2@example.com", NameSurname = "Second Admin", Password = "secret1", IsActive = true, IsTenantAdmin = true })).Result;
        Assert.True(admin.IsTenantAdmin);
        var stored = await signIn.UserManager.FindByNameAsync("admin2@example.com");
        Assert.True((await signIn.CheckPasswordSignInAsync(stored, "secret1", false)).Succeeded);
        // The claim value is the capitalised form that bool.ToString produces.
        Assert.Contains(await signIn.UserManager.GetClaimsAsync(stored), x => x.Type == Constants.IsTenantAdmin && x.Value == "True");

        // An administrator's edit with a password sets it; one without keeps it.
        admin.Password = "changed1";
        Assert.Equal(ServiceResultStatusEnum.Ok, (await users.Save(admin)).Status);
        admin.Password = null;
        await users.Save(admin);
        // Reloaded after both saves: changed1 still working shows that the save with a null
        // password left the hash alone.
        stored = await signIn.UserManager.FindByNameAsync("admin2@example.com");
        Assert.True((await signIn.CheckPasswordSignInAsync(stored, "changed1", false)).Succeeded);

        // Single throws unless exactly one listed user is the tenant owner.
        var owner = (await users.GetList<UserViewModel>()).Single(x => x.TenantOwner);
        owner.NameSurname = "Renamed";
        Assert.Equal(ServiceResultStatusEnum.Error, (await users.Save(owner)).Status);
        Assert.Equal(ServiceResultStatusEnum.Error, (await users.Delete(owner.Id.Value)).Status);

        Assert.Equal(ServiceResultStatusEnum.Ok, (await users.Delete(admin.Id.Value)).Status);
        Assert.DoesNotContain(await users.GetList<UserViewModel>(), x => x.Id == admin.Id);
        stored = await signIn.UserManager.FindByNameAsync("admin2@example.com");
        // The password that worked before the delete now fails, so deleting takes away sign-in and
        // not only the list entry.
        Assert.False((await signIn.CheckPasswordSignInAsync(stored, "changed1", false)).Succeeded);
    }

    [Fact]
    public async Task TheTagFormRefusesAnEmptyNameAndAValidTagIsListed()
    {
        using var scope = _factory.SignedInScope();
        var validator = scope.ServiceProvider.GetRequiredService<IValidator<TagViewModel>>();

        // Only Color is set, so the missing TagName is the field expected to fail.
        var empty = validator.Validate(new TagViewModel { Color = "#000000" });
        Assert.Contains(empty.Errors, x => x.PropertyName == nameof(TagViewModel.TagName));

        var tags = scope.ServiceProvider.GetRequiredService<ITagService>();
        var tag = new TagViewModel { TagName = "finance", Color = "#00ff00" };
        Assert.True(validator.Validate(tag).IsValid);
        await tags.Save(tag);
        Assert.Contains(await tags.GetList(), x => x.TagName == "finance");
    }

    [Fact]
    public void TheAIModelFormRefusesAnEmptyModel()
    {
        using var scope = _factory.SignedInScope();
        var empty = scope.ServiceProvider.GetRequiredService<IValidator<AIModelViewModel>>().Validate(new AIModelViewModel());

        // Assert.Equal compares the sequences in order, so the validator's rules must report these
        // five properties in exactly this order.
        Assert.Equal(new[] { nameof(AIModelViewModel.AIConnectionSourceCodeId), nameof(AIModelViewModel.Name), nameof(AIModelViewModel.ProgrammaticName), nameof(AIModelViewModel.TokenLimit), nameof(AIModelViewModel.PromptTemplate) },
            empty.Errors.Select(x => x.PropertyName));
    }

    [Fact]
    public void ScreensAndValidatorsReadTurkishTextsUnderTurkishAndEnglishOnesUnderEnglish()
    {
        using var scope = _factory.SignedInScope();
        // The UI culture is saved and restored in finally, so a failing assertion cannot leave the
        // thread in tr-TR for later tests.
        var culture = CultureInfo.CurrentUICulture;
        try
        {
            foreach (var (name, connections, required) in new[] { ("tr-TR", "Bağlantılar", "Ad zorunludur."), ("en-US", "Connections", "Name is required.") })
            {
                CultureInfo.CurrentUICulture = new CultureInfo(name);
                // A new rendering context is built for each culture, so the menu renders under the
                // culture just set.
                using var context = Rendering.Context(scope, true);
                // Find takes the first anchor in the menu's markup.
                Assert.Equal(connections, context.Render<Bridatec.Pages.Settings.SettingsMenu>().Find("a").TextContent.Trim());
                // The validator is created with new rather than taken from DI, so its message
                // follows the culture at validation time; Single requires exactly one error.
                Assert.Equal(required, new TagViewModelValidator().Validate(new TagViewModel { Color = "#000000" }).Errors.Single().ErrorMessage);
            }
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
        }
    }
}

namespace Bridatec.Common;

/// <summary>
/// Claim types, role names, culture names and fixed ids shared across the application.
/// </summary>
public static class Constants
{
    /// <summary>Claim type of the tenant administrator flag (value "True").</summary>
    public const string IsTenantAdmin = "IsTenantAdmin";

    /// <summary>Claim type of the tenant owner flag (value "True").</summary>
    public const string IsTenantOwner = "IsTenantOwner";

    public const string AdminRole = "Admin";
    public const string TenantAdminRole = "TenantAdmin";
    public const string TenantUserRole = "TenantUser";
    public const string EditorRole = "Editor";

    public const string Culture_TR = "tr-TR";
    public const string tr = "tr";

    /// <summary>Waiting messages of the AI chat: {0} is the delay group, {1} the culture postfix ("" or "tr.").</summary>
    public const string AskToAIMessagesPath = "/js/askai/{0}.{1}json";

    /// <summary>The pseudo category of the reports the user follows.</summary>
    public static readonly Guid FavoritesGuid = new("6f1c2a53-9a4e-4c57-b8a3-2f0d6f6b1e01");
}

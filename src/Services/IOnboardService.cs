namespace Bridatec.Services;

/// <summary>
/// The first-run onboarding of a tenant.
/// </summary>
public interface IOnboardService
{
}

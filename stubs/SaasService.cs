// Stand-in for the SaaS/licence server client behind ISaasService, which can't be had here. It
// makes no call and stores nothing; every call answers with an error (or false).
using Bridatec.Common.ServiceResult;
using Bridatec.Services;

namespace Bridatec.Stubs;

public class SaasService : ISaasService
{
    private const string Refused = "The licence server is not available.";

    private static Task<ServiceResult> Error() => Task.FromResult(new ServiceResultBuilder().BuildError(Refused));

    private static Task<ServiceResult<T>> Error<T>() => Task.FromResult(new ServiceResultBuilder<T>().BuildError(Refused));

    public Task<ServiceResult> UpdateJwtToken(string token, Guid tenantId) => Error();

    public Task<ServiceResult> UpdateKey(string key, Guid tenantId) => Error();

    public Task<ServiceResult<string>> GetJwtToken(Guid tenantId) => Error<string>();

    public Task<ServiceResult> InitTenant(string fingerprint, string username, string password) => Error();

    public Task<ServiceResult> Login(string fingerprint, string username, string password, Guid tenantId) => Error();

    public Task<ServiceResult<string>> RefreshJwtToken(Guid tenantId, string fingerprint) => Error<string>();

    public Task<ServiceResult<string>> SwitchToFreemium(Guid tenantId, string fingerprint) => Error<string>();

    public Task<ServiceResult<bool>> IsFreemiumPlanOpen(Guid tenantId, string fingerprint) => Error<bool>();

    public Task<ServiceResult<string>> GetLatestVersionNumber(Guid tenantId, string fingerprint) => Error<string>();

    public Task<bool> ForgotPassword(string email, string code) => Task.FromResult(false);
}

// Stand-in for the licence server behind ILicenseHandler, which can't be had here. It holds no
// licence and refuses every check: no key, setting or date makes it accept.
using Bridatec.Common.License;
using Bridatec.Utils;

namespace Bridatec.Stubs;

public class LicenseHandler : ILicenseHandler
{
    private readonly IFingerprintGenerator _fingerprintGenerator;

    public LicenseHandler(IFingerprintGenerator fingerprintGenerator)
    {
        _fingerprintGenerator = fingerprintGenerator;
    }

    public Task<bool> CheckLicense() => Task.FromResult(false);

    public Task<bool> CheckLicense(LicenseDefinition license) => Task.FromResult(false);

    /// <summary>An id of this installation, derived from its fingerprint.</summary>
    public async Task<Guid> GetMachineId()
    {
        var fingerprint = await _fingerprintGenerator.Generate();
        return new Guid(Convert.FromHexString(fingerprint)[..16]);
    }

    public Task<LicenseDefinition> GetLicense() => Task.FromResult<LicenseDefinition>(null);

    public bool IsProven(string key) => false;
}

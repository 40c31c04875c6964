using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Bridatec.Utils;

namespace Bridatec.Common.Fingerprint;

/// <summary>
/// A stable fingerprint of this installation: the SHA-256 of the machine name, the operating
/// system and the processor architecture.
/// </summary>
public class FingerprintGenerator : IFingerprintGenerator
{
    public Task<string> Generate()
    {
        var source = $"{Environment.MachineName}|{RuntimeInformation.OSDescription}|{RuntimeInformation.OSArchitecture}";
        return Task.FromResult(Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source))));
    }
}

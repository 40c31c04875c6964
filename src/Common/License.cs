namespace Bridatec.Common.License;

/// <summary>
/// A licence as the licence handler reports it: its end date and the packages it grants.
/// </summary>
public class LicenseDefinition
{
    public DateTime? EndDate { get; set; }
    public List<LicensePackage> Packages { get; set; } = new();
}

public class LicensePackage
{
    public string Code { get; set; }
}

namespace Bridatec.Data.ViewModels
{
    /// <summary>What the tenant uses the application for, asked at first-run setup.</summary>
    public enum UsageType
    {
        Personal,
        Business
    }
}

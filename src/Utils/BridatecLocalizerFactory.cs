using System.Reflection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace Bridatec.Utils;

/// <summary>
/// Finds each marker type's texts under its full name. IStringLocalizer&lt;App&gt; written inside
/// Bridatec namespaces names the root component Bridatec.App; it reads the same
/// Bridatec.Resources.App texts as the resource class.
/// </summary>
public class BridatecLocalizerFactory(IOptions<LocalizationOptions> options, ILoggerFactory loggerFactory)
    : ResourceManagerStringLocalizerFactory(options, loggerFactory)
{
    protected override string GetResourcePrefix(TypeInfo typeInfo)
        => typeInfo.AsType() == typeof(App) ? typeof(Resources.App).FullName : base.GetResourcePrefix(typeInfo);
}

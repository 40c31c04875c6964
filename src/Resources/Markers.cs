// Marker types of the localized texts: each names the .resx file of the same path under
// Resources. Bridatec.Resources.App is generated from Resources/App.resx.
namespace Bridatec.Resources.Pages
{
    public class Error { }
    public class Index { }
    public class ReportDesigner { }
    public class Users { }
}

namespace Bridatec.Resources.Pages.Components
{
    public class AddConnection { }
    public class AddTag { }
    public class DynamicGrid { }
    public class HelpModal { }
    public class ImportModal { }
    public class Pagination { }
}

namespace Bridatec.Resources.Pages.Settings
{
    public class AIModels { }
    public class Caching { }
    public class Email { }
    public class Tags { }
}

namespace Bridatec.Resources.Pages.Widgets
{
    public class NotFoundWidget { }
}

namespace Bridatec.Resources.Shared
{
    public class LoginDisplay { }
    public class NavMenu { }
}

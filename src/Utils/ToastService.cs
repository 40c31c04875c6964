using Radzen;

namespace Bridatec.Utils;

/// <summary>
/// Shows toasts through Radzen's notifications; the layouts render the host that draws them.
/// </summary>
public class ToastService(NotificationService notificationService) : IToastService
{
    private void Show(NotificationSeverity severity, string message)
        => notificationService.Notify(new NotificationMessage { Severity = severity, Detail = message, Duration = 5000 });

    public void ShowError(string message) => Show(NotificationSeverity.Error, message);

    public void ShowSuccess(string message) => Show(NotificationSeverity.Success, message);

    public void ShowInfo(string message) => Show(NotificationSeverity.Info, message);
}

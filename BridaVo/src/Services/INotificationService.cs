/*
 * Contract for posting titled notifications and hiding those already shown.
 */
namespace BridaVo.Services
{
    public interface INotificationService
    {
        void AddNotification(string title, string message);
        void HideNotifications();
    }
}

using System.Threading.Tasks;

namespace Weltenex.Saas.UserNotifications
{
    public interface IUserNotificationManager
    {
        /// <summary>
        /// Stores the notification for its user in the target tenant.
        /// </summary>
        Task SendUserNotificationAsync(SendUserNotificationDo notification);
    }
}

/*
 * Stores one notification per call as a tenant-owned item. The target tenant is made current, the
 * message object is serialized to JSON, any {{Id}} in the page link is filled with the new item's
 * Id, and the item is inserted through the repository with the local creation time.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace Weltenex.Saas.UserNotifications
{
    public class UserNotificationManager : IUserNotificationManager, ITransientDependency
    {
        private readonly IRepository<UserNotifyItem, Guid> _repository;
        private readonly ICurrentTenant _currentTenant;

        public UserNotificationManager(IRepository<UserNotifyItem, Guid> repository, ICurrentTenant currentTenant)
        {
            _repository = repository;
            _currentTenant = currentTenant;
        }

        public async Task SendUserNotificationAsync(SendUserNotificationDo notification)
        {
            // The Id is made before the insert so the same value can go into both the item's Id
            // and the page link. For example, "detail?id={{Id}}" becomes "detail?id=" followed by
            // this Guid.
            var id = Guid.NewGuid();
            // The repository works in the target tenant rather than the caller's, and disposing
            // the scope brings back the previous tenant, even when the insert throws.
            using (_currentTenant.Change(notification.TargetTenantId))
            {
                // A null MiniProgramPage stays null. CreationTime is local time, not UTC.
                await _repository.InsertAsync(new UserNotifyItem
                {
                    Id = id,
                    TenantId = notification.TargetTenantId,
                    UserId = notification.TargetUserId,
                    Message = JsonSerializer.Serialize(notification.Message),
                    NotifyType = notification.NotifyType,
                    Title = notification.Title,
                    WechatTemplateId = notification.WechatTemplateId,
                    MiniProgramPage = notification.MiniProgramPage?.Replace("{{Id}}", id.ToString()),
                    CreationTime = DateTime.Now
                });
            }
        }
    }
}

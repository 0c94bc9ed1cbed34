/*
 * Declares an application service that takes a target user and optional tenant, and returns a page
 * of notification item DTOs for a paging request.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Weltenex.Saas.UserNotifications
{
    public interface IUserNotificationAppService : IApplicationService
    {
        Task SentNotificationAsync(Guid targetUserId, Guid? targetTenantId);

        Task<PagedResultDto<UserNotifyItemDto>> GetPagedAsync(UserNotificationGetPagedRequestDto input);
    }
}

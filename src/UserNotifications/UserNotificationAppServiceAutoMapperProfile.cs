/*
 * Registers the AutoMapper map from stored notification items to the DTO returned by paged
 * queries.
 */
using AutoMapper;

namespace Weltenex.Saas.UserNotifications
{
    /// <summary>
    /// 用户通知逻辑映射
    /// </summary>
    public class UserNotificationAppServiceAutoMapperProfile : Profile
    {
        public UserNotificationAppServiceAutoMapperProfile()
        {
            CreateMap<UserNotifyItem, UserNotifyItemDto>();
        }
    }
}

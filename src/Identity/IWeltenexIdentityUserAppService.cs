/*
 * User app service contract that adds one paged query taking the extended user filters.
 */
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Identity;

namespace Weltenex.Saas.Identity
{
    public interface IWeltenexIdentityUserAppService : IIdentityUserAppService
    {
        Task<PagedResultDto<IdentityUserDto>> GetPagedAsync(WeltenexGetIdentityUsersInputDto input);
    }
}

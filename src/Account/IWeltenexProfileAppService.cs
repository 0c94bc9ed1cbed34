/*
 * Declares one profile update that takes an UpdateProfileDto and returns a ProfileDto.
 */
using System.Threading.Tasks;
using Volo.Abp.Account;
using Volo.Abp.Application.Services;

namespace Weltenex.Saas.Account
{
    public interface IWeltenexProfileAppService : IApplicationService
    {
        Task<ProfileDto> UpdateAsync(UpdateProfileDto input);
    }
}

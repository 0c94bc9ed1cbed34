/*
 * Replaces the framework's account application service in dependency injection with this subclass.
 * It adds no members and passes every constructor dependency straight to AccountAppService, and
 * RemoteService(false) keeps it from being exposed as an automatic HTTP API.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using Volo.Abp;
using Volo.Abp.Account;
using Volo.Abp.Account.Emailing;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Identity;

namespace Weltenex.Saas
{
    [RemoteService(false)]
    [Dependency(ReplaceServices =true)]
    public class MireRoAccountAppSerivce:AccountAppService
    {
        public MireRoAccountAppSerivce(IdentityUserManager userManager, IIdentityRoleRepository roleRepository, IAccountEmailer accountEmailer, IdentitySecurityLogManager identitySecurityLogManager, IOptions<IdentityOptions> identityOptions) : base(userManager, roleRepository, accountEmailer, identitySecurityLogManager, identityOptions)
        {
        
        }

        


    }
}

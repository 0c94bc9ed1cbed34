/*
 * Replaces the framework's profile update with one that changes only the fields the caller
 * actually supplies. The constructor hands the user manager and identity options to the base
 * ProfileAppService. `ReplaceServices = true` lets this class replace the base service in the
 * container. `RemoteService(IsEnabled = false)` keeps it from being exposed as its own remote
 * endpoint. UpdateAsync loads the signed-in user and applies the changes in this order: user name,
 * email, phone, name, surname, then extra properties. It then updates the user, saves the unit of
 * work and maps the user to a ProfileDto.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Account;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Identity;
using Volo.Abp.Identity.Settings;
using Volo.Abp.ObjectExtending;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Settings;
using Volo.Abp.Users;

namespace Weltenex.Saas.Account
{
    [Dependency(ReplaceServices = true)]
    [RemoteService(IsEnabled = false)]
    public class WeltenexProfileAppService : ProfileAppService, IWeltenexProfileAppService
    {
        public WeltenexProfileAppService(
            IdentityUserManager userManager,
            IOptions<IdentityOptions> identityOptions) : base(userManager, identityOptions)
        {

        }

        public async override Task<ProfileDto> UpdateAsync(UpdateProfileDto input)
        {
            // Identity options are loaded from settings first, so the user name and email checks
            // below run against the current configured rules.
            await IdentityOptions.SetAsync().ConfigureAwait(false);

            var user = await UserManager.GetByIdAsync(CurrentUser.GetId()).ConfigureAwait(false);
            // A null stamp leaves the stored stamp unchanged. A non-null one takes part in the
            // optimistic concurrency check when the user is updated below.
            user.SetConcurrencyStampIfNotNull(input.ConcurrencyStamp);

            // A blank value keeps the old user name. A change only in case, such as "Alice" to
            // "alice", counts as unchanged and is skipped.
            if (!input.UserName.IsNullOrWhiteSpace() && !string.Equals(user.UserName, input.UserName, System.StringComparison.InvariantCultureIgnoreCase))
            {
                // When this setting is off, a new user name is ignored without any error.
                if (await SettingProvider.IsTrueAsync(IdentitySettingNames.User.IsUserNameUpdateEnabled).ConfigureAwait(false))
                {
                    (await UserManager.SetUserNameAsync(user, input.UserName).ConfigureAwait(false)).CheckErrors();
                }
            }

            if (!input.Email.IsNullOrWhiteSpace() && !string.Equals(user.Email, input.Email, System.StringComparison.InvariantCultureIgnoreCase))
            {
                if (await SettingProvider.IsTrueAsync(IdentitySettingNames.User.IsEmailUpdateEnabled).ConfigureAwait(false))
                {
                    (await UserManager.SetEmailAsync(user, input.Email).ConfigureAwait(false)).CheckErrors();
                }
            }

            // Unlike user name and email, a phone number change is not gated by a setting.
            if (!input.PhoneNumber.IsNullOrWhiteSpace() && !string.Equals(user.PhoneNumber, input.PhoneNumber, System.StringComparison.InvariantCultureIgnoreCase))
            {
                (await UserManager.SetPhoneNumberAsync(user, input.PhoneNumber).ConfigureAwait(false)).CheckErrors();
            }

            // Name and surname cannot be cleared here: a blank value keeps the stored one.
            if (!input.Name.IsNullOrWhiteSpace()) user.Name = input.Name;
            if (!input.Surname.IsNullOrWhiteSpace()) user.Surname = input.Surname;

            input.MapExtraPropertiesTo(user);

            (await UserManager.UpdateAsync(user).ConfigureAwait(false)).CheckErrors();

            // Flushing here makes any concurrency or validation failure surface inside this call,
            // before the result is built.
            await CurrentUnitOfWork.SaveChangesAsync().ConfigureAwait(false);

            return ObjectMapper.Map<IdentityUser, ProfileDto>(user);
        }
    }
}

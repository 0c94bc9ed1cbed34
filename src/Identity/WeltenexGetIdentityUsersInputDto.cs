/*
 * Adds role, text and status filters on top of the standard user list input. The nullable role id
 * and flags let null stand for a filter that is not set, while true or false states a requested
 * value.
 */
using System;
using Volo.Abp.Identity;

namespace Weltenex.Saas.Identity
{
    /// <summary>
    /// User list filters; a blank text filter filters nothing.
    /// </summary>
    public class WeltenexGetIdentityUsersInputDto : GetIdentityUsersInput
    {
        public Guid? RoleId { get; set; }

        public string UserName { get; set; }

        public string PhoneNumber { get; set; }

        public string EmailAddress { get; set; }

        public string Name { get; set; }

        public bool? IsLockedOut { get; set; }

        public bool? NotActive { get; set; }

        public bool? IsExternal { get; set; }
    }
}

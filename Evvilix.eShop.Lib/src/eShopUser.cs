/*
 * Holds the identity, contact numbers, design, lock state and group membership of a shop user.
 * Assigning UserGroups also recomputes UserGroupsHash, an MD5 hash of the groups joined with
 * semicolons, so the hash always follows the current array; IsMemberOfGroup and Clone both work
 * from that array.
 */
using System;
using System.Linq;
using Evvilix.Sys.Lib.Cryptography;

namespace Evvilix.eShop.Lib
{
    /// <summary>
    /// A class representing an eShop user.
    /// Use this class to compare with an eShopWeb user.
    /// </summary>
    [Serializable()]
    public class eShopUser
    {

        private string[] _userGroups;
        private string _userGroupsHash;

        /// <param name="userId"></param>
        /// <param name="name"></param>
        /// <param name="email"></param>
        /// <param name="design"></param>
        /// <param name="isLocked"></param>
        /// <param name="userGroups"></param>
        public eShopUser(string userId, string name, string email, string design, string isLocked, string[] userGroups)
        {
            UserId = userId;
            Name = name;
            Email = email;
            Design = design;
            UserGroups = userGroups;
            IsLocked = isLocked;
        }

        /// <summary>
        /// Used by Clone, which fills every property through its setters.
        /// </summary>
        private eShopUser()
        {
        }

        public string UserGroupsHash
        {
            get { return _userGroupsHash; }
        }

        public string UserId { get; set; }

        public string Name { get; set; }

        public string[] UserGroups
        {
            get { return _userGroups; }
            set
            {
                _userGroups = value;
                // The hash depends on order: groups A then B hash differently from B then A. A
                // null array makes String.Join throw, so UserGroups cannot be set to null, in the
                // constructor either.
                _userGroupsHash = Crypto.GetMd5Hash(String.Join("; ", _userGroups));
            }
        }

        public string Email { get; set; }

        public string Design { get; set; }

        public string IsLocked { get; set; }

        public int CustomerNo { get; set; }

        public int ActorNo { get; set; }

        public int WebUserNo { get; set; }

        public int ContactNo { get; set; }

        /// <param name="group"></param>
        public bool IsMemberOfGroup(string group)
        {
            // Case-insensitive ordinal match; false when no groups are set.
            return _userGroups != null && (_userGroups.Contains(group, StringComparer.OrdinalIgnoreCase));
        }

        public eShopUser Clone()
        {
            // The clone shares the same groups array rather than copying it, and its setter
            // recomputes the hash from that array.
            return new eShopUser
                {
                    ActorNo = ActorNo,
                    ContactNo = ContactNo,
                    CustomerNo = CustomerNo,
                    Design = Design,
                    Email = Email,
                    IsLocked = IsLocked,
                    Name = Name,
                    UserGroups = UserGroups,
                    UserId = UserId,
                    WebUserNo = WebUserNo
                };
        }
    }
}

/*
 * Account-wide user record built from auth-service replies. The From factories copy profile and
 * player fields into one flat object. The Preserve attributes keep these members from being
 * removed by Unity's code stripping.
 */
using System;
using BraroNia.Services.UserAuthService;
using UnityEngine.Scripting;

namespace BraroNia.Services.Accounts.Sdk
{
    [Preserve]
    public partial class User
    {
        [Preserve]
        public long Id;

        [Preserve]
        public DateTimeOffset CreatedAt;

        [Preserve]
        public string AccountName;

        [Preserve]
        public string Email;

        [Preserve]
        public string Phone;

        [Preserve]
        public bool IsEmailValidated;

        [Preserve]
        public GooglePlayProfile GooglePlay;

        [Preserve]
        public AppleProfile Apple;

        [Preserve]
        public AppleGameCenterProfile AppleGameCenter;

        [Preserve]
        public NativeUserInfo NativeUserInfo;

        [Preserve]
        public LegacyGateway LegacyGateway;

        /// <summary>
        /// Set only by the LoginReply factory. Users built from a profile and a player keep the
        /// default false.
        /// </summary>
        private bool _isNewUser;

        [Preserve]
        public bool IsNewUser
        {
            get => _isNewUser;
            set => _isNewUser = value;
        }

        [Preserve]
        public long PlayerId;

        [Preserve]
        public bool BetaAccess;

        [Preserve]
        public bool Banned;

        [Preserve]
        public long RemainingBanTime;

        /// <summary>
        /// Copies the profile's identity, contact and linked-platform fields and the nested Player_
        /// fields. LegacyGateway, AppleGameCenter and IsNewUser are left unset. Both arguments and
        /// player.Player_ must be non-null.
        /// </summary>
        [Preserve]
        public static User From(UserProfile userProfile, Player player)
        {
            var user = new User();
            user.Id = userProfile.Id;
            // CreatedAt is converted with ToDateTimeOffset, so it is stored as a DateTimeOffset.
            user.CreatedAt = userProfile.CreatedAt.ToDateTimeOffset();
            user.AccountName = userProfile.AccountName;
            user.Email = userProfile.Email;
            user.IsEmailValidated = userProfile.IsEmailValidated;
            user.Phone = userProfile.Phone;
            user.GooglePlay = userProfile.GooglePlay;
            user.Apple = userProfile.Apple;
            user.NativeUserInfo = userProfile.NativeUserInfo;

            user.PlayerId = player.Player_.Id;
            user.BetaAccess = player.Player_.BetaAccess;
            user.Banned = player.Player_.Banned;
            user.RemainingBanTime = player.Player_.RemainingBanTime;

            return user;
        }

        /// <summary>
        /// Builds through the two-argument overload and then adds the legacy gateway, so the field
        /// mapping stays in one place.
        /// </summary>
        [Preserve]
        public static User From(UserProfile userProfile, Player player, LegacyGateway legacyGateway)
        {
            var user = From(userProfile, player);
            user.LegacyGateway = legacyGateway;
            return user;
        }

        /// <summary>
        /// Uses the same field mapping as the profile-and-player overload, read from the reply's
        /// UserProfile and Player, and adds the reply's new-user flag. LoginReply.UserProfile and
        /// Player must be present.
        /// </summary>
        [Preserve]
        public static User From(LoginReply loginReply)
        {
            var user = new User();
            user.Id = loginReply.UserProfile.Id;
            user.CreatedAt = loginReply.UserProfile.CreatedAt.ToDateTimeOffset();
            user.AccountName = loginReply.UserProfile.AccountName;
            user.Email = loginReply.UserProfile.Email;
            user.IsEmailValidated = loginReply.UserProfile.IsEmailValidated;
            user.Phone = loginReply.UserProfile.Phone;
            user.GooglePlay = loginReply.UserProfile.GooglePlay;
            user.Apple = loginReply.UserProfile.Apple;
            user.NativeUserInfo = loginReply.UserProfile.NativeUserInfo;

            user.IsNewUser = loginReply.IsNewUser;

            user.PlayerId = loginReply.Player.Player_.Id;
            user.BetaAccess = loginReply.Player.Player_.BetaAccess;
            user.Banned = loginReply.Player.Player_.Banned;
            user.RemainingBanTime = loginReply.Player.Player_.RemainingBanTime;

            return user;
        }
    }
}

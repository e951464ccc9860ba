/*
 * Epic Online Services as the module sees it: login state and nickname, events for authentication
 * changes and accepted invites, overlay invites and joinable presence, and external login and
 * logout answered through Async<bool>.
 */
using System;
using Epic.OnlineServices.Auth;
using Fennelia.Utilities;

namespace Fennelia.SocialPlatforms.EGS
{
    public interface IEpicWrapper
    {
        string Nickname { get; }
        bool IsLoggedIn { get; }
        Action OnAuthenticationChanged { get; set; }
        Action<string> OnGameInviteAccepted { get; set; }
        void InviteFriendWithOverlay(string connectString);
        void SetAsJoinable(string connectString);
        void SetAsNotJoinable();
        Async<bool> LoginExternal(LoginCredentialType credentialType, ExternalCredentialType externalType, string token);
        Async<bool> Logout();
    }
}

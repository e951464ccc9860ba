/*
 * The platform-neutral social layer that callers use: identity and login state, capability checks
 * that go with nickname changes, invites and joinable presence, launch arguments, DLC queries and
 * linking with Epic Online Services. Slow answers come back as Async results, and two events
 * report authentication changes and accepted game invites as connect strings.
 */
using System;
using Fennelia.Utilities;

namespace Fennelia.SocialPlatforms
{
    public interface ISocialManager
    {
        Action OnAuthenticationChanged { get; set; }
        Action<string> OnGameInviteAccepted { get; set; }
        string userId { get; }
        string GetNickname();
        string EpicUserName { get; }
        bool IsLoggedIn { get; }
        void SetNickname(string nickname);
        bool CanSetNickname();
        string PlatformName { get; }
        bool CanInviteFriends { get; }
        bool CanSetAsJoinable { get; }
        void InviteFriendWithOverlay(string connectString);
        void SetAsJoinable(string connectString);
        void SetAsNotJoinable();
        string[] CommandLineArguments { get; }
        Async<bool> IsDLCInstalledAsync(string addonIdentifier);
        Async<string> GetAllInstalledDLC();
        bool IsLoggedIntoEpicOnlineServices();
        bool CanLinkWithEpicOnlineServices();
        Async<bool> LinkWithEpicOnlineServices();
        Async<bool> LogoutFromEpicOnlineServices();
    }
}

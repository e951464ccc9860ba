/*
 * xUnit tests of SteamSocialManager, used only through ISocialManager, over the client state that
 * SteamTestBase sets up fresh for each test and an EpicWrapperStandIn. The tests show Steam events
 * and ticket answers arriving only after a Tick, which runs the wrapper and then the task
 * processor, while Epic calls complete at once. Results are read with ResultOf, which fails the
 * test if the Async has not completed yet.
 */
using System;
using System.Collections.Generic;
using Epic.OnlineServices.Auth;
using Fennelia.SocialPlatforms.EGS;
using Fennelia.SocialPlatforms.Steam;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Fennelia.SocialPlatforms.Tests
{
    public class SteamSocialManagerTests : SteamTestBase
    {
        /// <summary>
        /// Its display name becomes EpicUserName once the manager is logged into Epic.
        /// </summary>
        private readonly EpicWrapperStandIn _epic = new EpicWrapperStandIn("EpicPlayer");
        private readonly ISocialManager _social;

        /// <summary>
        /// Built before StartOwned, so each test can check the manager before Steam starts.
        /// </summary>
        public SteamSocialManagerTests() => _social = new SteamSocialManager(SteamWrapper, _epic);

        /// <summary>
        /// The token is non-empty hexadecimal text, so the login succeeds. Its Async completes at
        /// once and is ignored.
        /// </summary>
        private void LogIntoEpic() => _epic.LoginExternal(LoginCredentialType.ExternalAuth, ExternalCredentialType.SteamAppTicket, "0AFF");

        [Fact]
        public void Identity_FollowsTheSteamStart()
        {
            // Before Initialize there is no user id, the nickname is a placeholder and every
            // capability is off.
            Assert.Equal("", _social.userId);
            Assert.Equal("SteamNotInitialized", _social.GetNickname());
            Assert.False(_social.IsLoggedIn);
            Assert.False(_social.CanInviteFriends);
            Assert.False(_social.CanLinkWithEpicOnlineServices());

            StartOwned();

            // The user id is the logged-on CSteamID as decimal text.
            Assert.Equal(SteamID, _social.userId);
            Assert.Equal("Player", _social.GetNickname());
            Assert.True(_social.IsLoggedIn);
            Assert.True(_social.CanSetAsJoinable);
            Assert.True(_social.CanLinkWithEpicOnlineServices());
            // Empty because the Epic wrapper's Nickname is empty while it is logged out.
            Assert.Equal("", _social.EpicUserName);
        }

        [Fact]
        public void SetNickname_IsRefused()
        {
            StartOwned();

            Assert.False(_social.CanSetNickname());
            Assert.Throws<InvalidOperationException>(() => _social.SetNickname("Other"));
        }

        [Fact]
        public void SetAsJoinable_AdvertisesOnSteamAndOnEpicOnceLoggedIn()
        {
            StartOwned();
            _social.SetAsJoinable("lobby-1");
            Assert.Equal("lobby-1", SteamClientState.RichPresence["connect"]);
            // Epic gets no presence before the Epic login.
            Assert.Null(_epic.PresenceConnectString);

            LogIntoEpic();
            _social.SetAsJoinable("lobby-2");
            Assert.Equal("lobby-2", SteamClientState.RichPresence["connect"]);
            Assert.Equal("lobby-2", _epic.PresenceConnectString);

            _social.SetAsNotJoinable();
            // Not joinable clears the connect key on Steam and the presence on Epic.
            Assert.False(SteamClientState.RichPresence.ContainsKey("connect"));
            Assert.Null(_epic.PresenceConnectString);
        }

        /// <summary>
        /// Rows: no Epic login uses the Steam overlay; an Epic login on Windows uses the Epic
        /// overlay; an Epic login on Mac still uses Steam.
        /// </summary>
        [Theory]
        [InlineData(false, RuntimePlatform.LinuxPlayer, false)]
        [InlineData(true, RuntimePlatform.WindowsPlayer, true)]
        [InlineData(true, RuntimePlatform.OSXPlayer, false)]
        public void InviteFriendWithOverlay_OpensEpicOverlayWhenLoggedInExceptOnMac(bool isLoggedIntoEpic, RuntimePlatform platform, bool opensEpicOverlay)
        {
            StartOwned();
            // Set after StartOwned; the base class restores the platform in Dispose.
            Application.platform = platform;
            if (isLoggedIntoEpic)
                LogIntoEpic();

            _social.InviteFriendWithOverlay("lobby-1");

            Assert.Equal(opensEpicOverlay ? "lobby-1" : null, _epic.OverlayInviteConnectString);
            Assert.Equal(opensEpicOverlay ? null : "lobby-1", SteamClientState.OverlayInviteConnectString);
        }

        [Fact]
        public void OnGameInviteAccepted_ForwardsSteamJoinsOnTickAndEpicInvites()
        {
            StartOwned();
            var accepted = new List<string>();
            _social.OnGameInviteAccepted += accepted.Add;

            // Queues a Steam join callback that no handler sees before the Tick; the Epic invite
            // is forwarded at once, which fixes the order of the list.
            SteamClientState.JoinThroughInvite("steam-lobby");
            Assert.Empty(accepted);
            Tick();
            _epic.AcceptInvite("epic-lobby");

            Assert.Equal(new[] { "steam-lobby", "epic-lobby" }, accepted);
        }

        [Fact]
        public void CommandLineArguments_HoldsTheLaunchCommandLine()
        {
            StartOwned();
            // An empty launch command line gives an empty array, not one empty string. The next
            // assert shows the line is read again on each access.
            Assert.Empty(_social.CommandLineArguments);

            SteamClientState.LaunchCommandLine = "+connect lobby-1";
            Assert.Equal(new[] { "+connect lobby-1" }, _social.CommandLineArguments);
        }

        [Fact]
        public void IsDLCInstalledAsync_ChecksOwnershipOfTheMappedDLC()
        {
            // The soundtrack is mapped and owned. The artbook is mapped but not owned, and
            // "unknown" has no mapping, so both report false.
            SteamClientState.MarkOwned(SoundtrackId);
            StartOwned();

            Assert.True(ResultOf(_social.IsDLCInstalledAsync("soundtrack")));
            Assert.False(ResultOf(_social.IsDLCInstalledAsync("artbook")));
            Assert.False(ResultOf(_social.IsDLCInstalledAsync("unknown")));
        }

        [Fact]
        public void GetAllInstalledDLC_ListsTheDLCOfTheApp()
        {
            SteamClientState.DLC.Add((SoundtrackId, "Soundtrack", true));
            SteamClientState.DLC.Add((ArtbookId, "Artbook", false));
            // Before Initialize the answer is "No steamworks", even though the client lists DLC.
            Assert.Equal("No steamworks", ResultOf(_social.GetAllInstalledDLC()));

            StartOwned();

            // One line per DLC in client order, each ending in Environment.NewLine, including the
            // last. Availability comes from the client's flag and not from ownership.
            Assert.Equal(
                "(appId: 867211), (available:True), (name: Soundtrack)" + Environment.NewLine +
                "(appId: 867212), (available:False), (name: Artbook)" + Environment.NewLine,
                ResultOf(_social.GetAllInstalledDLC()));
        }

        [Fact]
        public void LinkWithEpicOnlineServices_LogsInWithTheSteamTicketAndLogsOut()
        {
            StartOwned();
            var authenticationChanges = 0;
            _social.OnAuthenticationChanged += () => authenticationChanges++;

            // The link waits for the Steam ticket, which arrives on the Tick; the Epic login then
            // counts as one authentication change.
            var link = _social.LinkWithEpicOnlineServices();
            Tick();

            Assert.True(ResultOf(link));
            Assert.True(_social.IsLoggedIntoEpicOnlineServices());
            Assert.Equal("EpicPlayer", _social.EpicUserName);
            Assert.Equal(1, authenticationChanges);
            // The ticket is a hash of app id and user, so a second request yields the same bytes
            // that Epic received.
            var ticketRequest = SteamWrapper.GetEncryptedAppTicket();
            Tick();
            Assert.Equal(ResultOf(ticketRequest).encryptedTicket, _epic.ExternalTicket);
            // Linking again while already logged in still succeeds.
            Assert.True(ResultOf(_social.LinkWithEpicOnlineServices()));

            Assert.True(ResultOf(_social.LogoutFromEpicOnlineServices()));
            Assert.False(_social.IsLoggedIntoEpicOnlineServices());
            Assert.Equal(2, authenticationChanges);
            // Logging out while logged out completes false.
            Assert.False(ResultOf(_social.LogoutFromEpicOnlineServices()));
        }

        [Fact]
        public void LinkWithEpicOnlineServices_FailsWithoutATicket()
        {
            // Offline, the ticket request fails with no ticket issued, so the link completes
            // false.
            SteamClientState.IsOffline = true;
            StartOwned();

            var link = _social.LinkWithEpicOnlineServices();
            Tick();

            Assert.False(ResultOf(link));
            Assert.False(_social.IsLoggedIntoEpicOnlineServices());
        }

        [Fact]
        public void Dispose_StopsForwardingEvents()
        {
            StartOwned();
            var events = 0;
            _social.OnGameInviteAccepted += _ => events++;
            _social.OnAuthenticationChanged += () => events++;

            ((IDisposable)_social).Dispose();
            SteamClientState.JoinThroughInvite("steam-lobby");
            Tick();
            _epic.AcceptInvite("epic-lobby");
            LogIntoEpic();

            Assert.Equal(0, events);
        }
    }
}

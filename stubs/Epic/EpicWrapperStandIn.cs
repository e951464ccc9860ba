// Stand-in for Epic Online Services (its sign-in, overlay and presence service) behind
// IEpicWrapper. Logs in whoever brings a Steam app ticket, as the display name it was created with.
using System;
using Epic.OnlineServices.Auth;
using Fennelia.Utilities;

namespace Fennelia.SocialPlatforms.EGS
{
    public class EpicWrapperStandIn : IEpicWrapper
    {
        private readonly string _displayName;

        public EpicWrapperStandIn(string displayName) => _displayName = displayName;

        public bool IsLoggedIn { get; private set; }
        public string Nickname => IsLoggedIn ? _displayName : "";
        public Action OnAuthenticationChanged { get; set; }
        public Action<string> OnGameInviteAccepted { get; set; }

        /// <summary>The ticket of the last external login, decoded.</summary>
        public byte[] ExternalTicket { get; private set; }
        public string OverlayInviteConnectString { get; private set; }
        public string PresenceConnectString { get; private set; }

        /// <summary>
        /// Logs in when the token is non-empty hexadecimal text; otherwise completes false and
        /// stays logged out.
        /// </summary>
        public Async<bool> LoginExternal(LoginCredentialType credentialType, ExternalCredentialType externalType, string token)
        {
            byte[] ticket;
            try
            {
                ticket = Convert.FromHexString(token ?? "");
            }
            catch (FormatException)
            {
                ticket = new byte[0];
            }
            if (ticket.Length == 0)
                return Async.MakePrecompleted(false);
            ExternalTicket = ticket;
            return SetLoggedIn(true);
        }

        public Async<bool> Logout() => IsLoggedIn ? SetLoggedIn(false) : Async.MakePrecompleted(false);

        public void InviteFriendWithOverlay(string connectString) => OverlayInviteConnectString = connectString;

        public void SetAsJoinable(string connectString) => PresenceConnectString = connectString;

        public void SetAsNotJoinable() => PresenceConnectString = null;

        /// <summary>A friend's Epic invite is accepted.</summary>
        public void AcceptInvite(string connectString) => OnGameInviteAccepted.SafeInvoke(connectString);

        private Async<bool> SetLoggedIn(bool isLoggedIn)
        {
            IsLoggedIn = isLoggedIn;
            OnAuthenticationChanged.SafeInvoke();
            return Async.MakePrecompleted(true);
        }
    }
}

/*
 * Presents Steam through ISocialManager, with an optional Epic Online Services session alongside
 * it. Identity and login state come from Steam. Joinability is mirrored to Epic whenever Epic is
 * logged in. The auth-change and invite-accepted callbacks of both wrappers are forwarded to this
 * object's own callbacks, so subscribers hear either source; Dispose removes those subscriptions.
 * Linking to Epic requests an encrypted Steam app ticket, hex-encodes it and passes it to the Epic
 * wrapper's external login, reporting the outcome through an Async<bool>.
 */
using System;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;
using Fennelia.SocialPlatforms.EGS;
using Fennelia.Utilities;
using UnityEngine;

namespace Fennelia.SocialPlatforms.Steam
{
    public class SteamSocialManager : ISocialManager, IDisposable
    {
        private readonly ISteamWrapper _steamWrapper;
        private readonly IEpicWrapper _epicWrapper;

        public Action OnAuthenticationChanged { get; set; }

        public Action<string> OnGameInviteAccepted { get; set; }

        public SteamSocialManager(ISteamWrapper steamWrapper, IEpicWrapper epicWrapper)
        {
            _steamWrapper = steamWrapper;
            _epicWrapper = epicWrapper;
            // These subscriptions make each wrapper hold a delegate referencing this object, so
            // Dispose must run to detach them.
            _steamWrapper.OnAuthenticationChanged += HandleAuthenticationChanged;
            _steamWrapper.OnGameInviteAccepted += HandleGameInviteAccepted;
            _epicWrapper.OnAuthenticationChanged += HandleAuthenticationChanged;
            _epicWrapper.OnGameInviteAccepted += HandleGameInviteAccepted;
        }

        public void Dispose()
        {
            _steamWrapper.OnAuthenticationChanged -= HandleAuthenticationChanged;
            _steamWrapper.OnGameInviteAccepted -= HandleGameInviteAccepted;
            _epicWrapper.OnAuthenticationChanged -= HandleAuthenticationChanged;
            _epicWrapper.OnGameInviteAccepted -= HandleGameInviteAccepted;
        }

        public string userId => _steamWrapper.SteamID;
        
        public string GetNickname() => _steamWrapper.Nickname;

        public string EpicUserName => _epicWrapper.Nickname;

        /// <summary>
        /// True only when the Steam SDK initialized; Epic login state is tracked separately by
        /// IsLoggedIntoEpicOnlineServices.
        /// </summary>
        public bool IsLoggedIn => _steamWrapper.IsInitialized;

        public void SetNickname(string nickname) =>
            throw new InvalidOperationException("You cannot set the nickname of a steam user. Check CanSetNickname first.");

        public bool CanSetNickname() => false;

        public string PlatformName => "Steam";

        public bool CanInviteFriends => IsLoggedIn;

        public bool CanSetAsJoinable => CanInviteFriends;

        /// <summary>
        /// When Epic is logged in on a macOS player, the Steam overlay is still used.
        /// </summary>
        public void InviteFriendWithOverlay(string connectString)
        {
            // NOTE: Steam does not support showing overlay with an EGS session
            if (IsLoggedIntoEpicOnlineServices() && Application.platform != RuntimePlatform.OSXPlayer)
            {
                _epicWrapper.InviteFriendWithOverlay(connectString);
            }
            else
            {
                _steamWrapper.InviteFriendWithOverlay(connectString);   
            }
        }

        /// <summary>
        /// Steam is always updated, while Epic is updated only if logged in at the moment of the
        /// call.
        /// </summary>
        public void SetAsJoinable(string connectString)
        {
            _steamWrapper.SetAsJoinable(connectString);
            if (IsLoggedIntoEpicOnlineServices())
                _epicWrapper.SetAsJoinable(connectString);
        }

        public void SetAsNotJoinable()
        {
            _steamWrapper.SetAsNotJoinable();
            if (IsLoggedIntoEpicOnlineServices())
                _epicWrapper.SetAsNotJoinable();
        }

        public string[] CommandLineArguments
        {
            get
            {
                // The whole launch command line becomes a single element with no splitting, e.g.
                // "+connect abc 1" gives {"+connect abc 1"}; null or empty gives an empty array.
                var commandLine = _steamWrapper.GetLaunchArgs();
                if(!string.IsNullOrEmpty(commandLine))
                    return new[] {commandLine};
                return new string[0];
            }
        }

        /// <summary>
        /// Steam answers synchronously, so the value is wrapped in an already completed Async to
        /// fit the asynchronous interface.
        /// </summary>
        public Async<bool> IsDLCInstalledAsync(string addonIdentifier)
        {
            return Async<bool>.MakePrecompleted(_steamWrapper.IsDLCInstalled(addonIdentifier));
        }

        public Async<string> GetAllInstalledDLC()
        {
            return Async<string>.MakePrecompleted(_steamWrapper.GetAllInstalledDLC());
        }

        public bool IsLoggedIntoEpicOnlineServices() => _epicWrapper.IsLoggedIn;

        public bool CanLinkWithEpicOnlineServices() => _steamWrapper.IsInitialized;
        
        public Async<bool> LinkWithEpicOnlineServices()
        {
            // An existing Epic session short-circuits to true without requesting a Steam ticket.
            if (_epicWrapper.IsLoggedIn)
            {
                return Async<bool>.MakePrecompleted(true);
            }
            
            var linkAsync = new Async<bool>();

            // linkAsync is returned at once and completed later inside this continuation: false if
            // the ticket request failed, otherwise whatever the Epic login reports.
            _steamWrapper.GetEncryptedAppTicket().Wait(appTicketTuple =>
                {
                    var (success, encryptedTicket, ticketSize) = appTicketTuple;

                    if (success)
                    {
                        // BitConverter.ToString yields text like "0A-FF-12"; removing the dashes
                        // leaves "0AFF12", the uppercase hex form sent as the Steam app ticket
                        // credential.
                        var hexEncodedTicket = BitConverter.ToString(encryptedTicket).Replace("-", "");
                        _epicWrapper.LoginExternal(LoginCredentialType.ExternalAuth, ExternalCredentialType.SteamAppTicket, hexEncodedTicket)
                            .Wait(loginSucceeded => linkAsync.Complete(loginSucceeded));
                    }
                    else
                    {
                        linkAsync.Complete(false);
                    }
                }
            );

            return linkAsync;
        }

        public Async<bool> LogoutFromEpicOnlineServices() => _epicWrapper.Logout();

        
        /// <summary>
        /// Both wrappers feed the same handlers, so subscribers cannot tell which platform raised
        /// the event.
        /// </summary>
        private void HandleGameInviteAccepted(string connectString) => OnGameInviteAccepted.SafeInvoke(connectString);

        private void HandleAuthenticationChanged() => OnAuthenticationChanged.SafeInvoke();
    }
}

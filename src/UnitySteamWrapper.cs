/*
 * Adapts SteamworksSDKRunner to ISteamWrapper for Zenject, which drives Initialize, Tick and
 * Dispose through the interfaces it implements. Most members forward straight to the runner.
 * SteamID and Nickname are read from Steam directly, with fallbacks when the SDK is not
 * initialized. The runner's auth-change and invite callbacks are re-raised through this object's
 * own delegates.
 */
using System;
using Fennelia.Utilities;
using Steamworks;
using UnityEngine;
using Zenject;

namespace Fennelia.SocialPlatforms.Steam
{
    public class UnitySteamWrapper : ISteamWrapper, IInitializable, ITickable, IDisposable
    {
        private SteamworksSDKRunner _sdkRunner;

        public Action OnAuthenticationChanged { get; set; }
        public Action<string> OnGameInviteAccepted { get; set; }

        /// <summary>
        /// The runner is created and subscribed here, but Steam starts only when Initialize is
        /// called.
        /// </summary>
        public UnitySteamWrapper(ICompressionUtility compressionUtility, byte[][] buildSettings, IAsyncTaskProcessor taskProcessor)
        {
            _sdkRunner = new SteamworksSDKRunner(compressionUtility, buildSettings, taskProcessor);
            _sdkRunner.OnAuthenticationChanged += HandleAuthenticationChanged;
            _sdkRunner.OnGameInviteAccepted += HandleInviteReceived;
        }

        public bool IsInitialized => _sdkRunner.IsInitialized;

        public string SteamID =>
            _sdkRunner.IsInitialized
                ? SteamUser.GetSteamID().ToString()
                : ""; // appears as if not logged in

        /// <summary>
        /// Falls back to a fixed placeholder, not the empty string that SteamID uses.
        /// </summary>
        public string Nickname =>
            _sdkRunner.IsInitialized
                ? SteamFriends.GetPersonaName()
                : "SteamNotInitialized";

        public void UpdateRichPresenceStatus(string key, string status) => _sdkRunner.UpdateRichPresenceStatus(key, status);

        public void InviteFriendWithOverlay(string connectString) => _sdkRunner.InviteFriendWithOverlay(connectString);

        public void SetAsJoinable(string connectString) => _sdkRunner.SetAsJoinable(connectString);

        public void SetAsNotJoinable() => _sdkRunner.SetAsNotJoinable();

        public string GetLaunchArgs() => _sdkRunner.GetLaunchArgs();

        public bool IsDLCInstalled(string addonIdentifier) => _sdkRunner.IsDLCInstalled(addonIdentifier);

        public string GetAllInstalledDLC() => _sdkRunner.GetAllInstalledDLC();

        public void Initialize() => _sdkRunner.Initialize();
        public void Tick() => _sdkRunner.Tick();

        /// <summary>
        /// Handlers are detached before shutdown, so runner callbacks no longer reach this wrapper.
        /// </summary>
        public void Dispose()
        {
            _sdkRunner.OnGameInviteAccepted -= HandleInviteReceived;
            _sdkRunner.OnAuthenticationChanged -= HandleAuthenticationChanged;
            _sdkRunner.Dispose();
        }

        private void HandleInviteReceived(string connectString) => OnGameInviteAccepted.SafeInvoke(connectString);

        private void HandleAuthenticationChanged() => OnAuthenticationChanged.SafeInvoke();

        public Async<(bool isSuccess, byte[] encryptedTicket, uint ticketSize)> GetEncryptedAppTicket() => _sdkRunner.GetEncryptedAppTicket();
    }
}

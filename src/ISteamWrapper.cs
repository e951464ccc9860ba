/*
 * Declares the Steam operations a social manager relies on: initialization state, identity, rich
 * presence and joinability, overlay invites, launch arguments, DLC queries and an asynchronous
 * encrypted app ticket request. It also exposes callback slots for authentication changes and
 * accepted invites.
 */
using System;
using Fennelia.Utilities;

namespace Fennelia.SocialPlatforms.Steam
{
    public interface ISteamWrapper
    {
        bool IsInitialized { get; }
        string SteamID { get; }
        Action OnAuthenticationChanged { get; set; }
        string Nickname { get; }
        void UpdateRichPresenceStatus(string key, string status);
        void InviteFriendWithOverlay(string connectString);
        Action<string> OnGameInviteAccepted { get; set; }
        void SetAsJoinable(string connectString);
        void SetAsNotJoinable();
        string GetLaunchArgs();
        bool IsDLCInstalled(string addonIdentifier);
        string GetAllInstalledDLC();
        Async<(bool isSuccess, byte[] encryptedTicket, uint ticketSize)> GetEncryptedAppTicket();
    }
}

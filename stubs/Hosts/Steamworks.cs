// Stand-in for Steamworks.NET and the Steam client behind it: only the members that the module
// calls, working on a small state of the client (SteamClientState) that the example or a test
// sets. It answers unpaid: no app or DLC is owned until a test's own call marks it so.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultNoConnection = 3,
        k_EResultNotLoggedOn = 21
    }

    public struct AppId_t
    {
        public uint m_AppId;
        public static explicit operator AppId_t(uint value) => new AppId_t { m_AppId = value };
        public override string ToString() => m_AppId.ToString();
    }

    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong steamID) => m_SteamID = steamID;
        public override string ToString() => m_SteamID.ToString();
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
    }

    public struct GameRichPresenceJoinRequested_t
    {
        public string m_rgchConnect;
    }

    public struct EncryptedAppTicketResponse_t
    {
        public EResult m_eResult;
    }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    /// <summary>
    /// What the Steam client knows: set by the example or a test, as the client would be.
    /// </summary>
    public static class SteamClientState
    {
        /// <summary>The app id that the client launched this process for; 0 when it did not.</summary>
        public static uint LaunchedAppId;
        /// <summary>The logged-on user; 0 when nobody is logged on.</summary>
        public static CSteamID LoggedOnUser;
        public static string PersonaName = "";
        public static bool IsOffline;
        public static bool FailsWithIOFailure;
        public static string LaunchCommandLine = "";
        public static readonly List<(uint appId, string name, bool available)> DLC = new List<(uint, string, bool)>();
        public static readonly Dictionary<string, string> RichPresence = new Dictionary<string, string>();
        public static string OverlayInviteConnectString { get; internal set; }
        public static bool IsSessionRunning { get; internal set; }

        internal static readonly HashSet<uint> OwnedApps = new HashSet<uint>();
        internal static readonly List<Delegate> Callbacks = new List<Delegate>();
        internal static readonly Dictionary<ulong, Action<object, bool>> CallResults = new Dictionary<ulong, Action<object, bool>>();
        internal static readonly Queue<Action> Pending = new Queue<Action>();
        internal static SteamAPIWarningMessageHook_t WarningMessageHook;
        internal static byte[] IssuedTicket;
        internal static ulong LastCall;

        /// <summary>Marks an app or DLC as owned; only a test's own call does.</summary>
        public static void MarkOwned(uint appId) => OwnedApps.Add(appId);

        /// <summary>The user joins a friend's game through an invite.</summary>
        public static void JoinThroughInvite(string connectString) =>
            Queue(new GameRichPresenceJoinRequested_t { m_rgchConnect = connectString });

        public static void Reset()
        {
            SteamAPI.Shutdown();
            LaunchedAppId = 0;
            LoggedOnUser = default;
            PersonaName = LaunchCommandLine = "";
            IsOffline = FailsWithIOFailure = false;
            OverlayInviteConnectString = null;
            DLC.Clear();
            RichPresence.Clear();
            OwnedApps.Clear();
            WarningMessageHook = null;
        }

        internal static void Queue<T>(T callback) =>
            Pending.Enqueue(() => { foreach (var handler in Callbacks.OfType<Action<T>>().ToArray()) handler(callback); });

        /// <summary>Text copied into a C buffer of that size, terminator included.</summary>
        internal static string CutToBuffer(string text, int bufferSize) =>
            text.Length < bufferSize ? text : text.Substring(0, Math.Max(0, bufferSize - 1));
    }

    public static class SteamAPI
    {
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) => SteamClientState.LaunchedAppId != unOwnAppID.m_AppId;

        public static bool Init() => SteamClientState.IsSessionRunning = SteamClientState.LoggedOnUser.m_SteamID != 0;

        public static void Shutdown()
        {
            SteamClientState.IsSessionRunning = false;
            SteamClientState.Callbacks.Clear();
            SteamClientState.CallResults.Clear();
            SteamClientState.Pending.Clear();
            SteamClientState.IssuedTicket = null;
        }

        public static void RunCallbacks()
        {
            while (SteamClientState.Pending.Count > 0)
            {
                SteamClientState.Pending.Dequeue()();
            }
        }
    }

    public static class SteamClient
    {
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) => SteamClientState.WarningMessageHook = pFunction;
    }

    public static class Packsize
    {
        public static bool Test() => true;
    }

    public static class DllCheck
    {
        public static bool Test() => true;
    }

    public class Callback<T>
    {
        public static Callback<T> Create(Action<T> func)
        {
            SteamClientState.Callbacks.Add(func);
            return new Callback<T>();
        }
    }

    public class CallResult<T>
    {
        private Action<T, bool> _func;

        public static CallResult<T> Create(Action<T, bool> func) => new CallResult<T> { _func = func };

        public void Set(SteamAPICall_t hAPICall) =>
            SteamClientState.CallResults[hAPICall.m_SteamAPICall] = (result, ioFailure) => _func((T)result, ioFailure);
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => SteamClientState.LoggedOnUser;

        /// <summary>
        /// Issues a ticket only while a user is logged on and the client is online; the answer is
        /// delivered by RunCallbacks to the call result set for the returned call.
        /// </summary>
        public static SteamAPICall_t RequestEncryptedAppTicket(byte[] pDataToInclude, int cbDataToInclude)
        {
            var call = new SteamAPICall_t { m_SteamAPICall = ++SteamClientState.LastCall };
            var result = SteamClientState.LoggedOnUser.m_SteamID == 0 ? EResult.k_EResultNotLoggedOn
                : SteamClientState.IsOffline ? EResult.k_EResultNoConnection
                : EResult.k_EResultOK;
            var ioFailure = SteamClientState.FailsWithIOFailure;
            SteamClientState.IssuedTicket = result == EResult.k_EResultOK && !ioFailure
                ? SHA256.HashData(Encoding.UTF8.GetBytes($"{SteamClientState.LaunchedAppId}:{SteamClientState.LoggedOnUser}"))
                : null;
            SteamClientState.Pending.Enqueue(() =>
            {
                if (SteamClientState.CallResults.Remove(call.m_SteamAPICall, out var handler))
                    handler(new EncryptedAppTicketResponse_t { m_eResult = result }, ioFailure);
            });
            return call;
        }

        public static bool GetEncryptedAppTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            var ticket = SteamClientState.IssuedTicket;
            pcbTicket = 0;
            if (ticket == null || ticket.Length > cbMaxTicket)
                return false;
            ticket.CopyTo(pTicket, 0);
            pcbTicket = (uint)ticket.Length;
            return true;
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => SteamClientState.PersonaName;

        /// <summary>
        /// An empty value removes the key. False for an empty key, a key over 64 characters or a
        /// value over 256.
        /// </summary>
        public static bool SetRichPresence(string pchKey, string pchValue)
        {
            if (string.IsNullOrEmpty(pchKey) || pchKey.Length > 64 || pchValue?.Length > 256)
                return false;
            if (string.IsNullOrEmpty(pchValue))
                SteamClientState.RichPresence.Remove(pchKey);
            else
                SteamClientState.RichPresence[pchKey] = pchValue;
            return true;
        }

        public static void ActivateGameOverlayInviteDialogConnectString(string pchConnectString) =>
            SteamClientState.OverlayInviteConnectString = pchConnectString;
    }

    public static class SteamApps
    {
        public static bool BIsSubscribedApp(AppId_t appID) => SteamClientState.OwnedApps.Contains(appID.m_AppId);

        public static int GetDLCCount() => SteamClientState.DLC.Count;

        public static bool BGetDLCDataByIndex(int iDLC, out AppId_t pAppID, out bool pbAvailable, out string pchName, int cchNameBufferSize)
        {
            var inList = iDLC >= 0 && iDLC < SteamClientState.DLC.Count;
            var (appId, name, available) = inList ? SteamClientState.DLC[iDLC] : (0u, "", false);
            pAppID = (AppId_t)appId;
            pbAvailable = available;
            pchName = SteamClientState.CutToBuffer(name, cchNameBufferSize);
            return inList;
        }

        public static int GetLaunchCommandLine(out string pszCommandLine, int cubCommandLine)
        {
            pszCommandLine = SteamClientState.CutToBuffer(SteamClientState.LaunchCommandLine, cubCommandLine);
            return pszCommandLine.Length;
        }
    }
}

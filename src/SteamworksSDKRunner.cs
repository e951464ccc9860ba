/*
 * Drives the Steamworks.NET SDK. Initialize starts the SDK, registers callbacks and raises
 * OnAuthenticationChanged. After that, Tick must be called regularly so SteamAPI.RunCallbacks
 * delivers join requests and app ticket results. Public queries check the initialized flag first
 * and return a fallback value when Steam is not running. The app id and DLC ids are read from
 * settings JSON, decrypted from the three build-settings buffers each time they are needed.
 * Encrypted app ticket requests share one pending Async until the call result completes it on the
 * main thread through the task processor.
 */
using System;
using System.IO;
using System.Text;
using Fennelia.Utilities;
using Steamworks;
using UnityEngine;

namespace Fennelia.SocialPlatforms.Steam
{
    internal class SteamworksSDKRunner
    {
        public Action<int, string> OnReceivedWarning { get; set; }
        public Action OnAuthenticationChanged { get; set; }
        public Action<string> OnGameInviteAccepted { get; set; }

        private ICompressionUtility _compressionUtility;
        /// <summary>
        /// Indexed [0], [1] and [2] as the arguments to CryptoUtilities.DecryptFromBytes, so at
        /// least three buffers are required; the decrypted text is parsed as
        /// SerializedSteamSettings JSON.
        /// </summary>
        private byte[][] _buildSettings;
        private IAsyncTaskProcessor _taskProcessor;

        private bool _isInitialized = false;
        public bool IsInitialized => _isInitialized;

        public SteamworksSDKRunner(ICompressionUtility compressionUtility, byte[][] buildSettings, IAsyncTaskProcessor taskProcessor)
        {
            _compressionUtility = compressionUtility;
            _buildSettings = buildSettings;
            _taskProcessor = taskProcessor;
        }

        /// <summary>
        /// Callbacks are created only after a successful init, so a failed init leaves Tick and
        /// every query inert.
        /// </summary>
        public void Initialize()
        {
            InitializeSDK();
            
            if (_isInitialized)
            {
                if (!Application.isEditor)
                {
                    try
                    {
                        // Outside the editor, compresses the text "steamId,personaName" and writes
                        // it to levelData001.asset in the working directory; any error is only
                        // logged, so initialization continues.
                        File.WriteAllBytes(
                            Path.Combine(Directory.GetCurrentDirectory(), "levelData001.asset"),
                            _compressionUtility.Compress($"{SteamUser.GetSteamID().ToString()},{SteamFriends.GetPersonaName()}"));
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e.Message);
                    }
                }
                
                InitializeCallbacks();
                // Raised after the callbacks exist, so listeners that read identity at this point
                // see an initialized SDK.
                OnAuthenticationChanged.SafeInvoke();
            }
            else
            {
                Debug.Log("Steamworks wrapper failed to initialize!");
            }
        }

        // Callbacks
        private Callback<GameRichPresenceJoinRequested_t> _gameRichPresenceJoinRequestedCallback;
        /// <summary>
        /// Both handles are kept in fields so the registrations stay referenced while the runner
        /// lives; Set in GetEncryptedAppTicket binds this one to each new API call.
        /// </summary>
        private CallResult<EncryptedAppTicketResponse_t> _onEncryptedAppTicketResponseCallResult;

        private void InitializeCallbacks()
        {
            _gameRichPresenceJoinRequestedCallback = Callback<GameRichPresenceJoinRequested_t>.Create(HandleGameRichPresenceJoinRequested);
            _onEncryptedAppTicketResponseCallResult = CallResult<EncryptedAppTicketResponse_t>.Create(HandleEncryptedAppTicketReceived);
        }

        /// <summary>
        /// Every branch completes the pending ticket Async once through
        /// CompleteEncryptedAppTicketCallback; all failure branches report false, an empty array
        /// and size 0.
        /// </summary>
        private void HandleEncryptedAppTicketReceived(EncryptedAppTicketResponse_t param, bool ioFailure)
        {
            if (ioFailure)
            {
                Debug.LogError("There has been an IO failure when getting EncryptedAppTicket");
                CompleteEncryptedAppTicketCallback(false, new byte[0], 0);
            }
            else
            {
                if (param.m_eResult == EResult.k_EResultOK)
                {
                    // Steam fills a 1024-byte buffer, which is then trimmed to the reported size,
                    // e.g. a 240-byte ticket leaves a 240-element array.
                    var encryptedTicket = new byte[1024];
                    if (SteamUser.GetEncryptedAppTicket(encryptedTicket, encryptedTicket.Length, out uint encryptedTicketSize))
                    {
                        Array.Resize(ref encryptedTicket, (int)encryptedTicketSize);
                        Debug.Log("Successfully received the encrypted app ticket");
                        CompleteEncryptedAppTicketCallback(true, encryptedTicket, encryptedTicketSize);
                    }
                    else
                    {
                        Debug.LogError("Failed to get encrypted app ticket after request.");
                        CompleteEncryptedAppTicketCallback(false, new byte[0], 0);
                    }
                }
                else
                {
                    Debug.LogError("Failed to request encrypted app ticket. ResultCode:" + param.m_eResult);
                    CompleteEncryptedAppTicketCallback(false, new byte[0], 0);   
                }
            }
        }

        private void HandleGameRichPresenceJoinRequested(GameRichPresenceJoinRequested_t param)
        {
            // Runs from SteamAPI.RunCallbacks during Tick, passing on the connect string that
            // Steam supplies with the join request.
            OnGameInviteAccepted?.Invoke(param.m_rgchConnect);
        }

        public void Tick()
        {
            if (_isInitialized)
            {
                SteamAPI.RunCallbacks();
            }
        }

        public void UpdateRichPresenceStatus(string key, string status)
        {
            // When not initialized, nothing is done and nothing is logged; only a false result
            // from Steam is logged.
            if (_isInitialized && !SteamFriends.SetRichPresence(key, status))
            {
                Debug.Log("Failed to set steam rich presence");
            }
        }

        /// <summary>
        /// Determines if the player owns a particular piece of DLC or as a licence to use a particular app.
        /// https://partner.steamgames.com/doc/api/ISteamApps
        /// </summary>
        public bool IsDLCInstalled(string addonIdentifier)
        {
            // The settings are decrypted and parsed on every call; an identifier with no mapping
            // resolves to id 0, which is still passed to BIsSubscribedApp.
            return _isInitialized && SteamApps.BIsSubscribedApp((AppId_t)JsonUtility.FromJson<SerializedSteamSettings>(CryptoUtilities.DecryptFromBytes(_buildSettings[0], _buildSettings[1], _buildSettings[2])).GetDLCId(addonIdentifier));
        }

        public string GetAllInstalledDLC()
        {
            if (_isInitialized)
            {
                StringBuilder ret = new StringBuilder();
                // Produces one line per index for which Steam returns data, e.g. "(appId: 123),
                // (available:True), (name: Foo)"; names are read with a 128-character buffer.
                int dlcCount = SteamApps.GetDLCCount();
                for (int i = 0; i < dlcCount; i++)
                {
                    bool success = SteamApps.BGetDLCDataByIndex(i, out AppId_t appId, out bool available, out string name, 128);
                    if(success)
                        ret.AppendLine($"(appId: {appId.ToString()}), (available:{available}), (name: {name})");
                }

                return ret.ToString();
            }
            // This literal, not an empty string, signals that Steam is not running.
            return "No steamworks";
        }

        public void InviteFriendWithOverlay(string connectString)
        {
            if (_isInitialized)
            {
                SteamFriends.ActivateGameOverlayInviteDialogConnectString(connectString);
            }
        }

        public string GetLaunchArgs()
        {
            // Starts empty, so callers get "" when Steam is not initialized; the command line is
            // read with a 260-character limit.
            var commandLine = string.Empty;
            if (_isInitialized)
            {
                // https://partner.steamgames.com/doc/api/ISteamApps#GetLaunchCommandLine
                SteamApps.GetLaunchCommandLine(out commandLine, 260);
            }
            return commandLine;
        }

        /// <summary>
        /// Non-null only while a ticket request is pending.
        /// </summary>
        private Async<(bool isSuccess, byte[] encryptedTicket, uint ticketSize)> _encryptedAppTicketAsync;

        public Async<(bool isSuccess, byte[] encryptedTicket, uint ticketSize)> GetEncryptedAppTicket()
        {
            if (_isInitialized)
            {
                // Callers arriving while a request is pending share the same Async instead of
                // starting a second Steam request.
                if (_encryptedAppTicketAsync != null)
                    return _encryptedAppTicketAsync; // return the same async
                
                _encryptedAppTicketAsync = new Async<(bool, byte[], uint)>();
                // The ticket carries no extra data (null, 0); the response arrives through the
                // call result on a later Tick.
                var steamApiCall = SteamUser.RequestEncryptedAppTicket(null, 0);
                _onEncryptedAppTicketResponseCallResult.Set(steamApiCall);
                return _encryptedAppTicketAsync;
            }
            else
            {
                return Async.MakePrecompleted((false, new byte[0], (uint)0));
            }
        }

        /// <summary>
        /// Joinability is stored in the "connect" rich presence key; SetAsNotJoinable clears it by
        /// writing an empty string.
        /// </summary>
        public void SetAsJoinable(string connectString) => UpdateRichPresenceStatus("connect", connectString);

        public void SetAsNotJoinable() => UpdateRichPresenceStatus("connect", "");

        public void Dispose()
        {
            // Shutdown runs only if Init succeeded.
            if (_isInitialized)
            {
                SteamAPI.Shutdown();
            }
        }

        private SteamAPIWarningMessageHook_t steamAPIWarningMessageHook;
        /// <summary>
        /// Runs preflight checks that only log, removes steam_appid.txt, may relaunch through Steam
        /// and quit, then initializes the SDK, installs the warning hook and quits if the account
        /// is not subscribed to the configured app id.
        /// </summary>
        private void InitializeSDK()
        {
            if (!Packsize.Test())
            {
                Debug.LogError("[UnitySteamWrapper] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.");
            }

            if (!DllCheck.Test())
            {
                Debug.LogError("[UnitySteamWrapper] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.");
            }

            DeleteSteamAppID();

            try
            {
                // A true result makes this instance quit and return before Init, so the flag stays
                // false.
                if (SteamAPI.RestartAppIfNecessary((AppId_t)JsonUtility.FromJson<SerializedSteamSettings>(CryptoUtilities.DecryptFromBytes(_buildSettings[0], _buildSettings[1], _buildSettings[2])).AppId))
                {
                    Application.Quit();
                    return;
                }
            }
            catch (DllNotFoundException e)
            {
                Debug.LogError("[UnitySteamWrapper] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e);
                Application.Quit();
                return;
            }

            _isInitialized = SteamAPI.Init();
            if (!_isInitialized)
            {
                Debug.LogError("[UnitySteamWrapper] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.");
                Application.Quit();
                return;
            }

            // The null check keeps repeated calls from installing a second hook, and the field
            // keeps the delegate referenced while Steam holds it.
            if (steamAPIWarningMessageHook == null)
            {
                steamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
                SteamClient.SetWarningMessageHook(steamAPIWarningMessageHook);
            }

            // This check runs after the flag is already true, so on this quit path Initialize
            // still writes the file and registers callbacks.
            if (!SteamApps.BIsSubscribedApp((AppId_t)JsonUtility.FromJson<SerializedSteamSettings>(CryptoUtilities.DecryptFromBytes(_buildSettings[0], _buildSettings[1], _buildSettings[2])).AppId))
            {
                Application.Quit();
                return;
            }
        }

        private void CompleteEncryptedAppTicketCallback(bool success, byte[] ticket, uint ticketSize)
        {
            // Completion is moved onto the main thread. The field is cleared before Complete, so a
            // continuation that asks for another ticket starts a new request instead of getting
            // the finished one.
            _taskProcessor.WaitForMainThread().Wait(() =>
            {
                var encryptedAppTicketAsync = _encryptedAppTicketAsync;
                _encryptedAppTicketAsync = null;
                encryptedAppTicketAsync.Complete((success, ticket, ticketSize));
            });
        }

        private void SteamAPIDebugTextHook(int severity, StringBuilder pchDebugText)
        {
            // Null text is passed on to listeners as an empty string.
            OnReceivedWarning.SafeInvoke(severity, pchDebugText?.ToString() ?? string.Empty);
            Debug.LogWarning("Received warning from STEAM with severity: " + severity + ". Message: " + pchDebugText);
        }

        private void DeleteSteamAppID()
        {
            // Editor runs keep the file. In builds, the application quits if the file still exists
            // after the delete attempt.
            if (Application.isEditor)
            {
                return;
            }

            var appIdFile = "steam_appid.txt";
            if (File.Exists(appIdFile))
            {
                try
                {
                    File.Delete(appIdFile);
                }
                catch (Exception e)
                {
                    Debug.Log(e.Message);
                }

                if (File.Exists(appIdFile))
                {
                    Application.Quit();
                }
            }
        }

    }
}

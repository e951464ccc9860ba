// Starts the module as its hosts would: the Steam client, Unity with the settings asset, and a
// Zenject installer that binds, initializes, ticks and disposes. It marks nothing owned.
using System;
using Fennelia.SocialPlatforms;
using Fennelia.SocialPlatforms.EGS;
using Fennelia.SocialPlatforms.Steam;
using Fennelia.Utilities;
using Steamworks;
using UnityEngine;
using Zenject;

// Adds one DLC mapping from the addon identifier "soundtrack" to DLC 867211; nothing below marks
// that DLC owned.
var settings = new UnitySteamBuildSettings();
settings.Settings.DLCMappings.Add(new SerializedSteamSettings.DLCMapping { AddonIdentifier = "soundtrack", DLCId = 867211 });

// SteamAPI.Init succeeds only while LoggedOnUser is non-zero, and RestartAppIfNecessary returns
// true only when LaunchedAppId differs from the app id passed to it, so both are set to match the
// settings.
SteamClientState.LoggedOnUser = new CSteamID(76561197960287930);
SteamClientState.PersonaName = "Player";
SteamClientState.LaunchedAppId = settings.Settings.AppId;
// GetLaunchCommandLine hands back this text, cut to the caller's buffer size.
SteamClientState.LaunchCommandLine = "+connect lobby-1";
Debug.Log($"Steam client: {SteamClientState.PersonaName} logged on, app {SteamClientState.LaunchedAppId} launched");

var taskProcessor = new AsyncTaskProcessor();
// The encrypted settings arrive as { cipher text, key, IV } from the settings asset.
var steamWrapper = new UnitySteamWrapper(new GZipCompressionUtility(), settings.GetEncryptedSettings(), taskProcessor);
var socialManager = new SteamSocialManager(steamWrapper, new EpicWrapperStandIn("Player"));
ISocialManager social = socialManager;
// Subscribed before Initialize so the handler exists before any authentication change can fire.
social.OnAuthenticationChanged += () => Debug.Log($"Logged in: {social.IsLoggedIn}, as {social.GetNickname()} ({social.userId})");

steamWrapper.Initialize();
// Same order as SteamTestBase.Tick: the Steam wrapper first, then the task processor.
var tickables = new ITickable[] { steamWrapper, taskProcessor };
var frame = 0;
// Runs at most 600 frames and stops early once Application.Quit has set IsQuitRequested; frame
// keeps the count for the log.
for (; frame < 600 && !Application.IsQuitRequested; frame++)
{
    foreach (var tickable in tickables)
        tickable.Tick();
}
Debug.Log($"Stopped after {frame} frame(s); quit requested: {Application.IsQuitRequested}");

foreach (var disposable in new IDisposable[] { socialManager, steamWrapper })
    disposable.Dispose();

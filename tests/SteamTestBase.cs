using System;
using System.IO;
using Fennelia.SocialPlatforms.Steam;
using Fennelia.Utilities;
using Steamworks;
using UnityEngine;
using Xunit;

// The stand-ins keep static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fennelia.SocialPlatforms.Tests
{
    /// <summary>
    /// A Steam client with a user logged on that launched the game, and the wrapper created as the
    /// host binds it, in a working directory of its own. Nothing is owned until a test says so.
    /// </summary>
    public abstract class SteamTestBase : IDisposable
    {
        protected const uint SoundtrackId = 867211;
        protected const uint ArtbookId = 867212;
        protected const string SteamID = "76561197960287930";

        protected readonly UnitySteamBuildSettings Settings = new UnitySteamBuildSettings();
        protected readonly AsyncTaskProcessor TaskProcessor = new AsyncTaskProcessor();
        protected readonly UnitySteamWrapper SteamWrapper;
        private readonly string _previousDirectory = Directory.GetCurrentDirectory();
        private readonly RuntimePlatform _platform = Application.platform;
        private readonly string _workingDirectory = Directory.CreateTempSubdirectory().FullName;

        protected SteamTestBase()
        {
            SteamClientState.Reset();
            Application.IsQuitRequested = false;
            Application.isEditor = false;
            Directory.SetCurrentDirectory(_workingDirectory);
            SteamClientState.LoggedOnUser = new CSteamID(ulong.Parse(SteamID));
            SteamClientState.PersonaName = "Player";
            SteamClientState.LaunchedAppId = Settings.Settings.AppId;
            Settings.Settings.DLCMappings.Add(new SerializedSteamSettings.DLCMapping { AddonIdentifier = "soundtrack", DLCId = SoundtrackId });
            Settings.Settings.DLCMappings.Add(new SerializedSteamSettings.DLCMapping { AddonIdentifier = "artbook", DLCId = ArtbookId });
            SteamWrapper = new UnitySteamWrapper(new GZipCompressionUtility(), Settings.GetEncryptedSettings(), TaskProcessor);
        }

        /// <summary>Starts with the app owned, by the test's own call.</summary>
        protected void StartOwned()
        {
            SteamClientState.MarkOwned(Settings.Settings.AppId);
            SteamWrapper.Initialize();
        }

        /// <summary>One frame: every tickable, in the order the host binds them.</summary>
        protected void Tick()
        {
            SteamWrapper.Tick();
            TaskProcessor.Tick();
        }

        protected static T ResultOf<T>(Async<T> async)
        {
            var result = default(T);
            var isCompleted = false;
            async.Wait(value => (result, isCompleted) = (value, true));
            Assert.True(isCompleted);
            return result;
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_previousDirectory);
            Directory.Delete(_workingDirectory, true);
            Application.platform = _platform;
            SteamClientState.Reset();
        }
    }
}

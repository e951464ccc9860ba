/*
 * Tests check how the Steam wrapper starts up, sets rich presence, requests encrypted app tickets
 * and shuts down. Each test sets up files in the working directory or the client state exposed
 * through SteamClientState, then calls SteamWrapper. It then asserts on the wrapper's flags, on
 * Application's quit request and on files on disk. The ticket tests show that results reach
 * waiters only after TaskProcessor.Tick runs, not after SteamWrapper.Tick alone.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Fennelia.SocialPlatforms.Tests
{
    public class UnitySteamWrapperTests : SteamTestBase
    {
        [Fact]
        public void Initialize_StartsSteamDeletesAppIdFileAndWritesLevelData()
        {
            // The app-id file exists before start-up, so the test can show that the wrapper
            // deletes it outside the editor.
            File.WriteAllText("steam_appid.txt", "867210");
            var authenticationChanges = 0;
            // The handler counts how often the event is raised, and the assertion below expects
            // exactly one raise during start-up.
            SteamWrapper.OnAuthenticationChanged += () => authenticationChanges++;

            StartOwned();

            Assert.True(SteamWrapper.IsInitialized);
            Assert.False(Application.IsQuitRequested);
            Assert.Equal(1, authenticationChanges);
            Assert.False(File.Exists("steam_appid.txt"));
            // The level data file is gzip-compressed text; once decompressed it must hold the
            // Steam ID and "Player" joined by a comma.
            using var levelData = new GZipStream(File.OpenRead("levelData001.asset"), CompressionMode.Decompress);
            Assert.Equal(SteamID + ",Player", new StreamReader(levelData).ReadToEnd());
        }

        [Fact]
        public void Initialize_InEditorKeepsAppIdFileAndWritesNoLevelData()
        {
            // With isEditor set, start-up must leave the app-id file in place and write no level
            // data file.
            Application.isEditor = true;
            File.WriteAllText("steam_appid.txt", "867210");

            StartOwned();

            Assert.True(SteamWrapper.IsInitialized);
            Assert.True(File.Exists("steam_appid.txt"));
            Assert.False(File.Exists("levelData001.asset"));
        }

        /// <summary>
        /// Every row expects a quit request, but only the "app not owned" row expects the wrapper
        /// to still report itself initialized.
        /// </summary>
        [Theory]
        [InlineData("not launched through Steam", false)]
        [InlineData("no user logged on", false)]
        [InlineData("app not owned", true)]
        public void Initialize_QuitsWhenSteamRefusesTheStart(string cause, bool isInitialized)
        {
            if (cause == "not launched through Steam")
                SteamClientState.LaunchedAppId = 0;
            if (cause == "no user logged on")
                SteamClientState.LoggedOnUser = default;
            // The first two rows mark the app as owned, so the start is refused only for the cause
            // named in that row.
            if (cause != "app not owned")
                SteamClientState.MarkOwned(Settings.Settings.AppId);

            SteamWrapper.Initialize();

            Assert.True(Application.IsQuitRequested);
            Assert.Equal(isInitialized, SteamWrapper.IsInitialized);
        }

        [Fact]
        public void Initialize_QuitsWhenAppIdFileStays()
        {
            File.WriteAllText("steam_appid.txt", "867210");
            // chattr +i makes the file immutable, so the wrapper cannot delete it. The finally
            // block clears the flag so that later tests can remove the file.
            Process.Start("chattr", "+i steam_appid.txt").WaitForExit();
            try
            {
                StartOwned();

                Assert.True(File.Exists("steam_appid.txt"));
                Assert.True(Application.IsQuitRequested);
            }
            finally
            {
                Process.Start("chattr", "-i steam_appid.txt").WaitForExit();
            }
        }

        [Fact]
        public void UpdateRichPresenceStatus_KeepsStatusAndRefusesTooLongKey()
        {
            StartOwned();

            SteamWrapper.UpdateRichPresenceStatus("status", "In the forest");
            // The 65-character key is refused, so only the status entry is stored.
            SteamWrapper.UpdateRichPresenceStatus(new string('k', 65), "refused");

            Assert.Equal(new Dictionary<string, string> { ["status"] = "In the forest" }, SteamClientState.RichPresence);
        }

        [Fact]
        public void GetEncryptedAppTicket_SharesOneRequestCompletedOnTheMainThread()
        {
            StartOwned();
            // A second call while the first request is pending returns the same object, so both
            // waiters below receive one shared result.
            var request = SteamWrapper.GetEncryptedAppTicket();
            Assert.Same(request, SteamWrapper.GetEncryptedAppTicket());
            var results = new List<(bool isSuccess, byte[] encryptedTicket, uint ticketSize)>();
            request.Wait(results.Add);
            request.Wait(results.Add);

            // SteamWrapper.Tick alone delivers nothing; both callbacks run only when
            // TaskProcessor.Tick is called.
            SteamWrapper.Tick();
            Assert.Empty(results);
            TaskProcessor.Tick();

            Assert.Equal(2, results.Count);
            Assert.True(results[0].isSuccess);
            Assert.NotEmpty(results[0].encryptedTicket);
            Assert.Equal((uint)results[0].encryptedTicket.Length, results[0].ticketSize);
            // Once the shared request has completed, the next call starts a new request.
            Assert.NotSame(request, SteamWrapper.GetEncryptedAppTicket());
        }

        /// <summary>
        /// The rows cover running offline, an I/O failure and never starting; each must report
        /// failure with an empty ticket and a size of zero.
        /// </summary>
        [Theory]
        [InlineData(true, false, true)]
        [InlineData(false, true, true)]
        [InlineData(false, false, false)]
        public void GetEncryptedAppTicket_FailsWithAnEmptyTicket(bool isOffline, bool failsWithIOFailure, bool isStarted)
        {
            SteamClientState.IsOffline = isOffline;
            SteamClientState.FailsWithIOFailure = failsWithIOFailure;
            if (isStarted)
                StartOwned();

            var request = SteamWrapper.GetEncryptedAppTicket();
            Tick();

            var (isSuccess, encryptedTicket, ticketSize) = ResultOf(request);
            Assert.False(isSuccess);
            Assert.Empty(encryptedTicket);
            Assert.Equal(0u, ticketSize);
        }

        [Fact]
        public void Dispose_ShutsSteamDownAndForwardsNoMoreInvites()
        {
            StartOwned();
            var invites = 0;
            SteamWrapper.OnGameInviteAccepted += _ => invites++;

            SteamWrapper.Dispose();
            // The invite arrives after Dispose, so the handler must not run and the count stays at
            // zero.
            SteamClientState.JoinThroughInvite("lobby-1");
            SteamWrapper.Tick();

            Assert.False(SteamClientState.IsSessionRunning);
            Assert.Equal(0, invites);
        }
    }
}

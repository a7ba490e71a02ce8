/*
 * These tests cover the game's start: the booted game reaching its building or running state with
 * constants and offers loaded, the UI and hospital view after the first start, a language change
 * taken from the environment, and the time server request. The second-start test runs the Example
 * program twice, each time as its own process on one fresh data folder. It compares the state each
 * run prints after its last "--- after" marker, which RunExample parses into name and value pairs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Connection;
using Offers;
using PelnoLor;
using PelnoLor.Core;
using PelnoLor.Language;
using PelnoLor.Prototype;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class StartTests
    {
        // The example program (the start as a player runs it, quitting after the given frames) in its own process on
        // the given data folder; returns the state it prints at the end, "name: value".
        private static Dictionary<string, string> RunExample(string dataPath, int frames)
        {
            // Uses DOTNET_HOST_PATH when it is set, else the dotnet found on the path.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
            start.ArgumentList.Add(frames.ToString());
            start.Environment["GAME_DATA_PATH"] = dataPath;

            using (var process = System.Diagnostics.Process.Start(start))
            {
                // stderr is read asynchronously while stdout is read to the end, so neither pipe
                // can fill up and stall the child process.
                var errors = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // On a nonzero exit, the assertion message carries both outputs.
                Assert.True(process.ExitCode == 0, output + errors.Result);

                var state = new Dictionary<string, string>();
                // Only the last "--- after" block is parsed. If the marker is missing, LastIndexOf
                // returns -1 and Substring throws.
                var end = output.Substring(output.LastIndexOf("--- after", StringComparison.Ordinal));
                foreach (var line in end.Split('\n'))
                {
                    // "SoftCurrency: 500, started: 1" gives two entries. Parts that do not split
                    // into exactly two around ": " are skipped, and a name seen again overwrites
                    // the earlier value.
                    foreach (var part in line.Trim().Split(", "))
                    {
                        var pair = part.Split(": ");
                        if (pair.Length == 2)
                        {
                            state[pair[0]] = pair[1];
                        }
                    }
                }
                return state;
            }
        }

        [Fact]
        public void TheStartReachesInitializedWithTheOffersLoaded()
        {
            GameController game = GameBoot.Game;

            // Waits up to 600 frames for building or running to be reached.
            Assert.True(GameBoot.Frames(f => game.IsBuilding || game.IsRunning, 600));
            Assert.True(Constants.Instance.IsInitialized);
            Assert.True(OfferController.Instance.IsLoaded);
        }

        [Fact]
        public void AFirstStartBuildsTheUserInterfaceAndTheCameraDrivesInBehindTheFacade()
        {
            Assert.True(GameBoot.Game.IsRunning);

            Assert.True(GameObject.Find("UI").GetComponent<PrefabHolder>().IsInitialized);
            Assert.False(PelnoLor.Hospital.HospitalController.Instance.Active.IsFaccedeVisible);
        }

        [Fact]
        public void ASecondStartLoadsTheFirstStartGrantWithoutGrantingItAgain()
        {
            GameController game = GameBoot.Game;
            Assert.True(GameBoot.Frames(f => game.IsBuilding || game.IsRunning, 600));
            // A new folder for each run makes the first start really a first one; the folder is
            // deleted in finally.
            var dataPath = Path.Combine(Path.GetTempPath(), "hospital-start-test-" + Guid.NewGuid().ToString("N"));
            try
            {
                var first = RunExample(dataPath, 60);
                var second = RunExample(dataPath, 60);

                // Building comes right after Intializing, which fires Initialized
                Assert.Equal("True", first["building"]);
                Assert.Equal("True", second["building"]);
                foreach (var currency in new[] { "SoftCurrency", "HardCurrency", "Books" })
                {
                    Assert.Equal(((int)Constants.Instance.Get("Initial" + currency)).ToString(), first[currency]);
                    Assert.Equal(first[currency], second[currency]);
                }
                // The printed "started" value goes from 0 to 1 while each currency stays at its
                // Initial constant on both runs, so the second start loads the grant instead of
                // adding it again.
                Assert.Equal("0", first["started"]);
                Assert.Equal("1", second["started"]);
            }
            finally
            {
                Directory.Delete(dataPath, true);
            }
        }

        [Fact]
        public void ADeviceLanguageChangedWhileTheGameRunsIsPickedUp()
        {
            Assert.True(GameBoot.Game.IsRunning);
            try
            {
                Environment.SetEnvironmentVariable("GAME_LANGUAGE", "German");
                Assert.True(GameBoot.Frames(f => LanguageLoader.Instance.CurrentLanguage == SystemLanguage.German, 12, 0.5f));
            }
            finally
            {
                // English is restored so later tests run in the default language.
                Environment.SetEnvironmentVariable("GAME_LANGUAGE", null);
                GameBoot.Frames(f => LanguageLoader.Instance.CurrentLanguage == SystemLanguage.English, 12, 0.5f);
            }
        }

        [Fact]
        public void TheTimeRequestAsksTheTimeServer()
        {
            var request = new TimeRequest(GameBoot.Game);
            var messages = new List<ConnectionTypes>();
            string result = null;
            EventHandler<ConnectionEventArgs> listen = (sender, args) =>
            {
                // Refreshed messages are left out so that exactly Available and then Succeeded
                // remain.
                if (args.Message != ConnectionTypes.RefreshedCheck && args.Message != ConnectionTypes.RefreshedLoad)
                {
                    messages.Add(args.Message);
                }
                // Keeps the last non-null result, since a message without one must not erase it.
                result = args.Result ?? result;
            };

            request.OnConnection += listen;
            using (new ServerScope())
            {
                request.Request();
                ServerScope.StepUntil(() => messages.Count == 2);
            }

            Assert.Equal(new[] { ConnectionTypes.Available, ConnectionTypes.Succeeded }, messages);
            // The result is parsed as a TimeStamp, and its year must be the current UTC year.
            Assert.Equal(DateTime.UtcNow.Year, JsonUtility.FromJson<TimeStamp>(result).Year);
        }
    }
}

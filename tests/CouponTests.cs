using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Alvario.Modules.Core;
using Alvario.Modules.Coupons;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Runs the game's server stand-in (stubs/Server) on a free local port and points the networking stand-in at it
    /// (GAME_SERVER), until disposed.
    /// </summary>
    public sealed class ServerScope : IDisposable
    {
        public readonly StandInServer Server;
        /// <summary>
        /// Read when the scope is built, before the constructor overwrites the variable, so Dispose
        /// can put back what was there.
        /// </summary>
        private readonly string oldAddress = Environment.GetEnvironmentVariable("GAME_SERVER");

        public ServerScope()
        {
            // Binding port 0 makes the operating system pick a free port; the listener is stopped
            // again only to free that port for the server.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var address = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The server is started before GAME_SERVER names it, so a request made after
            // construction finds it listening.
            Server = new StandInServer(address);
            Server.Start();
            Environment.SetEnvironmentVariable("GAME_SERVER", address);
        }

        /// <summary>
        /// runs frames until the condition holds (at most 10 s)
        /// </summary>
        public static void StepUntil(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            // The loop gives up silently after 10 seconds; a timeout shows only as a failed
            // assertion afterwards.
            while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                FrameLoop.Step();
                // The short sleep gives the background HTTP request time to progress between
                // frames.
                Thread.Sleep(5);
            }
        }

        public void Dispose()
        {
            // A null old value removes the variable again.
            Environment.SetEnvironmentVariable("GAME_SERVER", oldAddress);
            Server.Dispose();
        }
    }

    /// <summary>
    /// Stands in for the game's redeemer and only records each package it is handed, so tests can
    /// count and inspect them.
    /// </summary>
    public class RecordingRedeemer : Redeemer
    {
        public readonly List<Dictionary<string, double>> Packages = new List<Dictionary<string, double>>();

        public override void RedeemCouponPackage(Dictionary<string, double> package)
        {
            Packages.Add(package);
        }
    }

    [Collection("Engine")]
    public class CouponTests
    {
        [Fact]
        public void AKnownCodeIsRedeemedOnceThenWarned()
        {
            using (new ServerScope())
            {
                var redeemer = new GameObject("CouponRedeemItem").AddComponent<RecordingRedeemer>();
                redeemer.Initialize(113, "42", "GAME_ID_PLACEHOLDER", "SECRET_PLACEHOLDER", false, "1", "UNDEFINED", "0");
                var module = ModuleManager.GetModule<CouponModule>();
                var window = new GameObject("CouponWindow").AddComponent<CouponWindow>();
                window.InputField = new GameObject("input_Code").AddComponent<InputField>();
                window.MessageText = new GameObject("txt_Message").AddComponent<Text>();
                // what OpenCouponInputWindow sets from the window prefab (engine content, not shipped)
                typeof(CouponModule).GetField("window", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(module, window);
                window.InputField.text = "TEST-GEMS-0001";
                try
                {
                    // Clearing the message first lets StepUntil wait for the reply to this check
                    // rather than an earlier one.
                    window.MessageText.text = "";
                    module.StartCouponChecking();
                    ServerScope.StepUntil(() => window.MessageText.text != "");

                    Assert.Single(redeemer.Packages);
                    // The package granted for this code must carry 50 under HardCurrency.
                    Assert.Equal(50, redeemer.Packages[0]["HardCurrency"]);

                    window.MessageText.text = "";
                    module.StartCouponChecking();
                    ServerScope.StepUntil(() => window.MessageText.text != "");

                    // Sending the same code a second time only gives the warning text, and the
                    // package count stays at one.
                    Assert.Equal("This code has already been redeemed.", window.MessageText.text);
                    Assert.Single(redeemer.Packages);
                }
                finally
                {
                    // Cleanup runs even when an assertion fails, so later tests in the Engine
                    // collection do not meet this test's objects.
                    ModuleManager.UnregisterModule<CouponModule>();
                    UnityEngine.Object.DestroyImmediate(module.gameObject);
                    UnityEngine.Object.DestroyImmediate(redeemer.gameObject);
                    UnityEngine.Object.DestroyImmediate(window.gameObject);
                }
            }
        }

        [Fact]
        public void ClosingTheWindowRaisesOnCloseCouponWindow()
        {
            var redeemer = new GameObject("CouponRedeemItem").AddComponent<RecordingRedeemer>();
            redeemer.Initialize(113, "42", "GAME_ID_PLACEHOLDER", "SECRET_PLACEHOLDER", false, "1", "UNDEFINED", "0");
            var module = ModuleManager.GetModule<CouponModule>();
            int closed = 0;
            module.OnCloseCouponWindow += () => closed++;
            var window = new GameObject("CouponWindow").AddComponent<CouponWindow>();
            try
            {
                // what the window's close button calls (SetWindow wires it; the button is prefab content, not shipped)
                typeof(CouponWindow).GetMethod("CloseThisWindow", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, null);

                // Invoking the private CloseThisWindow raised the module's event exactly once.
                Assert.Equal(1, closed);
            }
            finally
            {
                ModuleManager.UnregisterModule<CouponModule>();
                UnityEngine.Object.DestroyImmediate(module.gameObject);
                UnityEngine.Object.DestroyImmediate(redeemer.gameObject);
            }
        }
    }
}

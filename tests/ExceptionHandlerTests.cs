/*
 * Checks that ExceptionHandlerModule, set to report to Graylog with a player id, sends a report
 * for an exception logged through Debug.LogException. Console output is captured in a StringWriter
 * inside a ServerScope, and frames are stepped until the output holds this handler's player id.
 * The console and the handler object are restored in finally, and only then are the report's
 * fields asserted.
 */
using System;
using System.IO;
using Alvario.Modules.ExceptionHandler;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class ExceptionHandlerTests
    {
        [Fact]
        public void AnExceptionIsReportedToTheLogServer()
        {
            var console = Console.Out;
            var printed = new StringWriter();
            var handler = new GameObject("ErrorLayer").AddComponent<ExceptionHandlerModule>();
            handler.UseGraylog(new ExceptionHandlerModule.GraylogSettings { GameId = "YOUR_GAME_ID", KHT_PlayerId = 42 });
            using (new ServerScope())
            {
                Console.SetOut(printed);
                try
                {
                    Debug.LogException(new InvalidOperationException("report me"));
                    // The game's own ErrorLayer reports it too; wait for this handler's report.
                    ServerScope.StepUntil(() => printed.ToString().Contains("\"_KHT_PlayerId\":42"));
                }
                finally
                {
                    // Restored before the asserts, so a failing assert cannot leave the console
                    // redirected or the handler alive.
                    Console.SetOut(console);
                    UnityEngine.Object.DestroyImmediate(handler.gameObject);
                }
            }

            Assert.Contains("\"short_message\":\"InvalidOperationException: report me\"", printed.ToString());
            Assert.Contains("\"_KHT_PlayerId\":42", printed.ToString());
        }
    }
}

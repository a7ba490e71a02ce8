/*
 * Checks FileRequestModule in two ways: through a FileRequestHandler with a TutorialRequest that
 * resolves from the Resources folder under the test's base directory, and directly, with a request
 * told to read an absolute path. Register replaces any registered IFileRequestModule with a new
 * one bound to a fresh runner object and returns it. Each test pumps the frame loop for at most 10
 * frames until loading is done.
 */
using System;
using System.IO;
using Alvario.Modules.Core;
using Alvario.Modules.FileRequest;
using PelnoLor.Core;
using Tutorial;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class FileRequestRunner : MonoBehaviour
    {
    }

    [Collection("Engine")]
    public class FileRequestTests
    {
        private static IFileRequestModule Register()
        {
            ModuleManager.UnregisterModule<IFileRequestModule>();
            var runner = new GameObject("FileRequestRunner").AddComponent<FileRequestRunner>();
            return ModuleManager.RegisterModule<IFileRequestModule>(new FileRequestModule(runner));
        }

        [Fact]
        public void LoadsARequestFromTheResourcesIntoItsContainer()
        {
            const string json = "{\"name\":\"FileRequestTestTutorial\",\"steps\":[]}";
            // The JSON is placed under Resources/Config/Tutorial in the base directory, where the
            // request's resource path looks for it.
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Config", "Tutorial", "FileRequestTestTutorial.json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, json);
            Register();
            var request = new TutorialRequest("FileRequestTestTutorial");
            var handler = new FileRequestHandler();
            handler.AddRequest(request, request.OpenPath, request.ResourcePath);

            for (int frame = 0; frame < 10 && !handler.Done; frame++)
            {
                handler.Load();
                FrameLoop.Step();
            }
            // Check runs after loading, and the test requires the handler to be both Done and
            // Checked.
            handler.Check();

            Assert.True(handler.Done && handler.Checked);
            Assert.Equal(json, request.Loaded);
        }

        [Fact]
        public void ARequestToldToUseTheAbsolutePathLoadsThatFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "FileRequestTest_" + Guid.NewGuid() + ".csv");
            File.WriteAllText(file, "languageId;en");
            var module = Register();
            // With the last argument true, the result must come from the file at the absolute
            // path, not from the resource path given.
            module.AddRequest("Language", file, "Config/Missing", true);

            module.LoadRequests();
            for (int frame = 0; frame < 10 && !module.IsDone; frame++)
            {
                FrameLoop.Step();
            }

            Assert.Equal("languageId;en", module.GetLoadingResult("Language"));
            File.Delete(file);
        }
    }
}

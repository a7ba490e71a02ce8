/*
 * Checks that the game's shipped configuration loads through the game's own loaders: the prototype
 * and constant tables, the language sheet, the name lists, the animation paths and the tutorial
 * files. Two static helpers prepare shared state. LoadRequests registers a fresh file request
 * module and pumps one FileRequestHandler through the frame loop; a static flag makes it load only
 * once per test process. LoadTables initializes the Prototypes and Constants singletons only when
 * they are not yet initialized. Tests that read requested files call LoadRequests before
 * initializing their container. The Engine collection stops these tests from running in parallel
 * with the others that share those singletons and the frame loop.
 */
using System;
using System.IO;
using System.Linq;
using Alvario.Modules.Core;
using Alvario.Modules.FileRequest;
using NonPlayerCharacter;
using PelnoLor;
using PelnoLor.Animation;
using PelnoLor.Core;
using PelnoLor.Language;
using PelnoLor.Prototype;
using Tutorial;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Empty component. LoadRequests attaches it to a new GameObject and passes it to the
    /// FileRequestModule constructor as its runner.
    /// </summary>
    public class DataLoadingRunner : MonoBehaviour
    {
    }

    /// <summary>
    /// The shipped files under src/Resources, read through the game's own loaders.
    /// </summary>
    [Collection("Engine")]
    public class DataLoadingTests
    {
        /// <summary>
        /// Set only after the handler reports Done, so a load that failed is tried again by the
        /// next test that calls LoadRequests. Being static, it lasts for the whole test process.
        /// </summary>
        private static bool requestsLoaded;

        // As GameController.Awake: one FileRequestHandler with the animation, language and tutorial
        // requests, loaded by the file request module in the frame loop.
        private static void LoadRequests()
        {
            if (requestsLoaded)
            {
                return;
            }
            // Removes any module registered earlier, so the module in use is the new one bound to
            // this runner.
            ModuleManager.UnregisterModule<IFileRequestModule>();
            var runner = new GameObject("DataLoadingRunner").AddComponent<DataLoadingRunner>();
            ModuleManager.RegisterModule<IFileRequestModule>(new FileRequestModule(runner));
            var handler = new FileRequestHandler();
            handler.AddRequest(AnimationContainer.Instance, "Animations.json", "Config/Animations");
            handler.AddRequest(LanguageLoader.Instance, "Language.csv", "Config/Language");
            // Each tutorial request carries its own open path and resource path, so it is added
            // with those instead of fixed names.
            foreach (var item in TutorialRequests.Instance)
            {
                handler.AddRequest(item, item.OpenPath, item.ResourcePath);
            }
            // Each frame calls Load and then steps the frame loop so the module's runner can make
            // progress. It stops at Done or after 20 frames; if 20 are not enough, the assert
            // below fails and requestsLoaded stays false.
            for (int frame = 0; frame < 20 && !handler.Done; frame++)
            {
                handler.Load();
                FrameLoop.Step();
            }
            Assert.True(handler.Done);
            requestsLoaded = true;
        }

        /// <summary>
        /// Initializes each table singleton only when it is not yet initialized, so tests can call
        /// this in any order and repeatedly.
        /// </summary>
        private static void LoadTables()
        {
            if (!Prototypes.Instance.IsInitialized)
            {
                Prototypes.Instance.Initialize();
            }
            if (!Constants.Instance.IsInitialized)
            {
                Constants.Instance.Initialize();
            }
        }

        [Fact]
        public void TablesGiveTheFirstContentALevelsUnlocksAndTheConstants()
        {
            LoadTables();
            var prototypes = Prototypes.Instance;

            // FirstDisease must belong to FirstRoom, and FirstMedicineQuality must have the
            // numeric value 2.
            Assert.NotNull(prototypes.Get<Room>(GlobalConstants.FirstRoom));
            Assert.Equal(GlobalConstants.FirstRoom, prototypes.Get<Disease>(GlobalConstants.FirstDisease).Room);
            Assert.Equal(2, prototypes.Get<MedicineQuality>(GlobalConstants.FirstMedicineQuality).Value);

            // Level 3 unlocks the pharmacy and a disease; the disease's medicine comes with it, since
            // its production room opens at that level.
            Assert.Equal(new[] { "med_general_medical_practice", "pharmacy_04", "sniffles" },
                prototypes.GetUnlockedPrototypes(3).Select(p => p.Id).OrderBy(id => id));
            // Single throws when level 2 grants zero currencies or items, or more than one, so
            // these lines also check that each list has exactly one entry.
            var level2 = prototypes.GetLevel(2);
            Assert.Equal(Currencies.SoftCurrency, level2.Currencies.Single().Currency);
            Assert.Equal("med_general_medical_practice", level2.Items.Single().Id);
            // The level looked up as CurrentMaxLevel must report 170 in its Level field.
            Assert.Equal(170, prototypes.GetLevel(GlobalConstants.CurrentMaxLevel).Level);

            // The first start reads Initial<Currency> and InitialMedicines<quality>.
            Assert.Equal(500, Constants.Instance.Get("InitialSoftCurrency"));
            // Every medicine quality needs a constant named after its numeric Value; for example,
            // quality 2 needs "InitialMedicines2".
            foreach (var quality in prototypes.All.OfType<MedicineQuality>())
            {
                Assert.True(Constants.Instance.Contains("InitialMedicines" + quality.Value));
            }
            foreach (Currencies currency in Enum.GetValues(typeof(Currencies)))
            {
                // The currency with numeric value 0 and Euro are exempt; every other currency
                // needs an "Initial" constant. The message names the missing key when this fails.
                Assert.True((int)currency == 0 || currency == Currencies.Euro || Constants.Instance.Contains("Initial" + currency), "Initial" + currency);
            }
            Assert.Equal(113, Constants.Instance.Get("GameId"));
            // An unknown key throws PrototypeException instead of returning a default.
            Assert.Throws<Prototypes.PrototypeException>(() => Constants.Instance.Get("NoSuchConstant"));
        }

        [Fact]
        public void AMissingOrMalformedTableGivesTheLoadersError()
        {
            // A table name that ConfigAssetResources does not hold surfaces as a
            // NullReferenceException.
            Assert.Throws<NullReferenceException>(() => ConfigAssetResources.Instance.Get("NoSuchTable"));

            // A downloaded table in persistentDataPath/ConfigAssets replaces the shipped one.
            string folder = Application.persistentDataPath + "/ConfigAssets/";
            Directory.CreateDirectory(folder);
            // The truncated JSON is written where a downloaded Constants table would be read from.
            File.WriteAllText(folder + "Constants.json", "[{\"key\":");
            // Drops the Constants entry from TextAssets so that Initialize below does not reuse a
            // table read earlier and reads the malformed file instead.
            ConfigAssetResources.TextAssets.Remove("Constants");
            try
            {
                // Malformed JSON in the constants table surfaces as an ArgumentException.
                Assert.Throws<ArgumentException>(() => Constants.Instance.Initialize());
            }
            finally
            {
                // Deleting the folder and removing the entry again means later tests that read
                // Constants get the shipped table, not the malformed one.
                Directory.Delete(folder, true);
                ConfigAssetResources.TextAssets.Remove("Constants");
            }
        }

        [Fact]
        public void LanguageSheetTranslatesAKeyInTwoLanguages()
        {
            LoadRequests();
            LoadTables();
            // Initialized after LoadRequests because the language sheet is one of the files those
            // requests deliver.
            LanguageLoader.Instance.Initialize();
            Assert.True(LanguageLoader.Instance.IsInitialized);

            try
            {
                Assert.Equal("General Practice", LanguageLoader.Instance.GetTranslation("room_general_medical_practice"));
                Assert.Equal("The reception rests for 30 seconds after a transfer.", LanguageLoader.Instance.GetTranslation("txt_Reception"));
                // A time of more than one unit, as the help texts show it.
                Assert.Equal("1 hour 1 minute", 3660.ToGameTimeExtended());

                // In this test, setting GAME_LANGUAGE and then calling CheckLanguage switches the
                // language that translations are taken from.
                Environment.SetEnvironmentVariable("GAME_LANGUAGE", "German");
                LanguageLoader.Instance.CheckLanguage();
                Assert.Equal("Allgemeinmedizin", LanguageLoader.Instance.GetTranslation("room_general_medical_practice"));

                // An empty cell falls back to English.
                Environment.SetEnvironmentVariable("GAME_LANGUAGE", "Spanish");
                LanguageLoader.Instance.CheckLanguage();
                Assert.Equal("General Practice", LanguageLoader.Instance.GetTranslation("room_general_medical_practice"));
                // A key missing from the sheet comes back as the key itself in angle brackets.
                Assert.Equal("<no_such_key>", LanguageLoader.Instance.GetTranslation("no_such_key"));
            }
            finally
            {
                // Clearing the variable and checking again restores the default language for later
                // tests, even when an assert above failed.
                Environment.SetEnvironmentVariable("GAME_LANGUAGE", null);
                LanguageLoader.Instance.CheckLanguage();
            }
        }

        [Fact]
        public void NamesContainerGeneratesANameOfEachGender()
        {
            NamesContainer.Instance.Initialize();
            Assert.True(NamesContainer.Instance.IsInitialized);
            // Reads one of the name list resources into its lines, dropping empty ones.
            string[] Lines(string file) => Resources.Load<TextAsset>("Config/Names/" + file).text.Split('\n', StringSplitOptions.RemoveEmptyEntries);

            // A generated name is split at spaces. The first part must be in the gender's
            // first-name list and the second in the shared last-name list.
            string[] male = NamesContainer.Instance.Generate(NPCGenders.Male).Split(' ');
            string[] female = NamesContainer.Instance.Generate(NPCGenders.Female).Split(' ');

            Assert.Contains(male[0], Lines("Male"));
            Assert.Contains(female[0], Lines("Female"));
            Assert.Contains(male[1], Lines("Last"));
            Assert.Contains(female[1], Lines("Last"));
        }

        [Fact]
        public void AnimationsGiveLobbyPathsWithLeavePathsAndOneDoctorPathPerRoomSide()
        {
            LoadRequests();
            AnimationContainer.Instance.Initialize();
            var animations = AnimationContainer.Instance;
            Assert.True(animations.IsInitialized);

            // Takes the patient paths among the lobby's center paths; at least one must exist.
            var lobbyPatients = animations.GetAllPathsForRoom("lobby", "center").Where(p => p.Type == "patient").ToArray();
            Assert.NotEmpty(lobbyPatients);
            foreach (var enter in lobbyPatients)
            {
                // Each lobby patient path needs a path named "<identifier>_leave". Assert.Same
                // requires the leave path's first point to be the very object that ends the enter
                // path, not an equal copy.
                var leave = animations.Get(enter.Identifier + "_leave", "center");
                Assert.Same(enter.Points.Last(), leave.Points.First());
            }
            Assert.NotNull(animations.Get("lobby_enter", "center"));
            Assert.NotNull(animations.Get("leave_0", "left"));
            Assert.NotEmpty(animations.GetIdlePaths());

            // The right side is authored, the left one mirrored; patients walk in from the door.
            var right = animations.GetAllPathsForRoom(GlobalConstants.FirstRoom, "right");
            var left = animations.GetAllPathsForRoom(GlobalConstants.FirstRoom, "left");
            Assert.Single(right, p => p.Type == "doctor");
            Assert.Single(left, p => p.Type == "doctor");
            var rightPatient = right.First(p => p.Type == "patient");
            var leftPatient = left.First(p => p.Type == "patient");
            // A patient path starts at the door of its own side, which the point name's suffix
            // shows.
            Assert.EndsWith("_r_door", rightPatient.Points.First().Name);
            Assert.EndsWith("_l_door", leftPatient.Points.First().Name);
            // Mirroring negates X; for example, a right door at X 1.25 needs a left door at -1.25,
            // compared to 3 decimal places.
            Assert.Equal(-rightPatient.Points.First().X, leftPatient.Points.First().X, 3);
        }

        [Fact]
        public void TutorialFilesLoadWithTheStepsTheCodeNames()
        {
            LoadRequests();

            // For every Tutorials value, the config's Name must be the enum name plus "Tutorial",
            // and it must have at least one step.
            foreach (Tutorials tutorial in Enum.GetValues(typeof(Tutorials)))
            {
                var config = JsonUtility.FromJson<Configuration>(TutorialRequests.Instance.GetTutorialConfig(tutorial));
                Assert.Equal(tutorial + "Tutorial", config.Name);
                Assert.NotEmpty(config.Steps);
            }

            // Single throws when no step or more than one step has the name, so the NotNull checks
            // below also prove each name is unique.
            Step Find(Tutorials tutorial, string step) => JsonUtility.FromJson<Configuration>(TutorialRequests.Instance.GetTutorialConfig(tutorial)).Steps.Single(s => s.Name == step);
            var main = JsonUtility.FromJson<Configuration>(TutorialRequests.Instance.GetTutorialConfig(Tutorials.Main));
            Assert.Equal("FirstPatient", main.Steps.First().Name);
            Assert.True(main.Steps.First().TabToContinue);
            Assert.NotNull(Find(Tutorials.BuildRooms, "CollectFinishedRoom"));
            Assert.NotNull(Find(Tutorials.Pharmacy, "CollectProduction"));
            var addNewDoctor = Find(Tutorials.BreakRoom, "AddNewDoctor");
            // The AddNewDoctor step needs a requirement whose trigger names each room side.
            Assert.Contains(addNewDoctor.Requirements, r => r.Trigger.Contains("left"));
            Assert.Contains(addNewDoctor.Requirements, r => r.Trigger.Contains("right"));
        }
    }
}

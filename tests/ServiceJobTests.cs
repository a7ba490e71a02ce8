/*
 * Tests run the booted game's service features: sound and music switches, rating, coupons, daily
 * login, item description, nurse setup, saving on focus loss, session and spending tracking. They
 * either click buttons on dialogs built in code or call the logic a handler would call. Dialog
 * builds a hidden root holding named children and their components, adds the dialog component and
 * only then activates the root, so the dialog's startup code finds its children; Click then fires
 * a named button. Each test touches GameBoot.Game first so the shared game is booted, and most put
 * back what they change in finally blocks, because the Engine collection shares one process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Alvario.Modules.Core;
using Alvario.Modules.Coupons;
using NonPlayerCharacter;
using PelnoLor;
using PelnoLor.Core;
using PelnoLor.Medicine;
using PelnoLor.Prototype;
using PelnoLor.UI;
using Spine.Unity;
using Tutorial;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The service jobs of the game on the booted game: from the dialog's handler where the test can build
	/// the dialog's named children, else from the logic call the handler makes.
	/// </summary>
	[Collection("Engine")]
	public class ServiceJobTests
	{

		// A dialog as its prefab holds it: the component on a root with the named children ("name:Component:...";
		// "parent/name" puts a child under an earlier one) that its code finds.
		private static T Dialog<T>(params string[] children) where T : Component
		{
			// The root starts inactive so that the dialog component added below doesn't run Awake
			// until every child exists; activating the root then runs it with the full hierarchy
			// in place.
			var root = new GameObject(typeof(T).Name, typeof(RectTransform));
			root.SetActive(false);
			foreach (string child in children)
			{
				// For example "panel_Star:Button:Image" gives a child named panel_Star with a
				// Button and an Image, and "parent/name" splits into the path ["parent", "name"].
				string[] parts = child.Split(':');
				string[] path = parts[0].Split('/');
				var go = new GameObject(path.Last(), typeof(RectTransform));
				// The parent is the first transform with that name, inactive ones included, so a
				// parent must come earlier in the list; only path[0] is used, so nesting is one
				// level deep.
				Transform parent = path.Length > 1 ? root.GetComponentsInChildren<Transform>(true).First(t => t.name == path[0]) : root.transform;
				go.transform.SetParent(parent, false);
				foreach (string component in parts.Skip(1))
				{
					// Component names are resolved as UnityEngine.UI types in the assembly named
					// Game.
					go.AddComponent(Type.GetType("UnityEngine.UI." + component + ", Game"));
				}
			}
			T dialog = root.AddComponent<T>();
			root.SetActive(true);
			return dialog;
		}

		private static void Click(Component dialog, string button)
		{
			// First throws when no button has that name; inactive buttons are searched too.
			dialog.GetComponentsInChildren<Button>(true).First(b => b.name == button).onClick.Invoke();
		}

		[Fact]
		public void TheMusicAndSoundSwitchesAreSavedAndDecideWhatTheSoundManagerPlays()
		{
			_ = GameBoot.Game;
			SoundManager sound = SoundManager.Instance;
			// The art's clips are blank here (length 0): a sound is played when its source is made and started.
			Func<AudioSource[]> music = () => sound.GetComponents<AudioSource>().Where(s => s.loop && s.isPlaying).ToArray();
			Func<AudioSource> button = () => sound.GetComponents<AudioSource>().FirstOrDefault(s => s.clip.name.EndsWith("button_settings"));
			try
			{
				// What SettingsDialog's btn_Music and btn_Sounds switch.
				sound.IsMusicEnabled = false;
				// The music check comes after one frame step; the switch must also be saved under
				// IsMusicEnabled, read with true as the default so a missing key fails the
				// assertion.
				FrameLoop.Step();
				Assert.Empty(music());
				Assert.False(SaveHandler.Module.Get("IsMusicEnabled", true));

				sound.IsMusicEnabled = true;
				Assert.NotEmpty(music());

				sound.IsSoundEnabled = false;
				sound.InvokeSound(SoundManager.Sounds.SettingsButton);
				// Three frames pass with a predicate that never holds, giving the sound time to
				// start if it were going to.
				GameBoot.Frames(f => false, 3);
				Assert.Null(button());
				Assert.False(SaveHandler.Module.Get("IsSoundEnabled", true));

				sound.IsSoundEnabled = true;
				sound.InvokeSound(SoundManager.Sounds.SettingsButton);
				// Here the same wait succeeds once the button_settings source shows up within
				// three frames.
				Assert.True(GameBoot.Frames(f => button() != null, 3));
			}
			finally
			{
				// Both switches go back on even when an assertion fails, because the sound manager
				// and save module are shared with the other tests.
				sound.IsSoundEnabled = true;
				sound.IsMusicEnabled = true;
			}
		}

		[Fact]
		public void TheSoundButtonSwitchesTheSoundOffAndOnAndShowsItsOffIconWhileOff()
		{
			_ = GameBoot.Game;
			// The button sits on the root itself and the off icon is a child that must be named
			// img_IconOff.
			var root = new GameObject("btn_Sound", typeof(RectTransform), typeof(Button));
			Image iconOff = new GameObject("img_IconOff", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
			iconOff.transform.SetParent(root.transform, false);
			root.AddComponent<SoundButton>();
			try
			{
				// Click works on the root because GetComponentsInChildren includes the object
				// itself.
				Click(root.transform, "btn_Sound");
				Assert.False(SoundManager.Instance.IsSoundEnabled);
				Assert.True(iconOff.enabled);

				Click(root.transform, "btn_Sound");
				Assert.True(SoundManager.Instance.IsSoundEnabled);
				Assert.False(iconOff.enabled);
			}
			finally
			{
				SoundManager.Instance.IsSoundEnabled = true;
				UnityEngine.Object.DestroyImmediate(root);
			}
		}

		[Fact]
		public void ARatingOfThreeStarsOrMoreIsStoredAsRated()
		{
			_ = GameBoot.Game;
			// Five children share the name panel_Star; Where keeps their order, so stars[1] is the
			// second and stars[3] the fourth.
			var dialog = Dialog<RateUsDialog>("btn_RateUs:Button", "panel_Star:Button:Image", "panel_Star:Button:Image", "panel_Star:Button:Image",
				"panel_Star:Button:Image", "panel_Star:Button:Image");
			Button[] stars = dialog.GetComponentsInChildren<Button>(true).Where(b => b.name == "panel_Star").ToArray();
			try
			{
				// Rated is cleared first so the first assertion reflects this dialog, not earlier
				// state.
				SaveHandler.Module.Set("Rated", false);
				// The star shows a star effect from the effect prefab (not here) after the rating is set.
				Record.Exception(() => stars[1].onClick.Invoke());
				Click(dialog, "btn_RateUs");
				Assert.False(SaveHandler.Module.Get("Rated", false));

				Record.Exception(() => stars[3].onClick.Invoke());
				Click(dialog, "btn_RateUs");
				Assert.Equal(3, SaveHandler.Module.Get<int>("UserRating"));
				Assert.True(SaveHandler.Module.Get("Rated", false));
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(dialog.gameObject);
			}
		}

		[Fact]
		public void ARedeemedCouponCreditsItsPackageToThePlayer()
		{
			Player player = GameBoot.Game.Player;
			using (new ServerScope())
			{
				// CouponRedeemItem sets up the coupon module in Awake; the window comes from a prefab (not here), so the
				// test puts in the one OpenCouponInputWindow would instantiate.
				var item = new GameObject("btn_RedeemCoupon", typeof(Button)).AddComponent<CouponRedeemItem>();
				var module = ModuleManager.GetModule<CouponModule>();
				var window = new GameObject("CouponWindow").AddComponent<CouponWindow>();
				window.InputField = new GameObject("input_Code").AddComponent<InputField>();
				window.MessageText = new GameObject("txt_Message").AddComponent<Text>();
				// The private window field is set by reflection so StartCouponChecking reads this
				// InputField's code and writes its result into this Text.
				FieldInfo windowField = typeof(CouponModule).GetField("window", BindingFlags.NonPublic | BindingFlags.Instance);
				windowField.SetValue(module, window);
				try
				{
					int softCurrency = player.Get(Currencies.SoftCurrency);
					int books = player.Get(Currencies.Books);
					window.InputField.text = "TEST-COIN-0002";
					module.StartCouponChecking();
					// The package for this code is expected to be 1000 soft currency and 2 books.
					ServerScope.StepUntil(() => window.MessageText.text.StartsWith("Success"));

					Assert.Equal(softCurrency + 1000, player.Get(Currencies.SoftCurrency));
					Assert.Equal(books + 2, player.Get(Currencies.Books));
				}
				finally
				{
					// The item's handlers are subscribed to the module, which outlives the item,
					// so they are removed before the item is destroyed; the window field is
					// cleared too.
					module.CouponRedeemable -= item.RedeemCouponPackage;
					module.OnCloseCouponWindow -= item.OnClosed;
					windowField.SetValue(module, null);
					UnityEngine.Object.DestroyImmediate(item.gameObject);
					UnityEngine.Object.DestroyImmediate(window.gameObject);
				}
			}
		}

		[Fact]
		public void AfterARedeemedCouponASecondWindowClosedWithoutACodeShowsNoReceivedItems()
		{
			_ = GameBoot.Game;
			var item = new GameObject("btn_RedeemCoupon", typeof(Button)).AddComponent<CouponRedeemItem>();
			var module = ModuleManager.GetModule<CouponModule>();
			var dialog = Dialog<RecievedItemsDialog>("btn_Ok:Button", "panel_RecievedItems");
			// CloseThisWindow is private, so it is invoked by reflection, each time on a new
			// window.
			MethodInfo close = typeof(CouponWindow).GetMethod("CloseThisWindow", BindingFlags.NonPublic | BindingFlags.Instance);
			try
			{
				// An empty package: no reward item is shown (the item prefabs are engine content).
				item.RedeemCouponPackage(new Dictionary<string, double>());
				close.Invoke(new GameObject("CouponWindow").AddComponent<CouponWindow>(), null);
				Assert.True(dialog.IsOpen);
				dialog.Close();

				close.Invoke(new GameObject("CouponWindow").AddComponent<CouponWindow>(), null);

				Assert.False(dialog.IsOpen);
			}
			finally
			{
				module.CouponRedeemable -= item.RedeemCouponPackage;
				module.OnCloseCouponWindow -= item.OnClosed;
				UnityEngine.Object.DestroyImmediate(item.gameObject);
				UnityEngine.Object.DestroyImmediate(dialog.gameObject);
			}
		}

		[Fact]
		public void TheDailyLoginRewardIsPaidOnceADay()
		{
			GameController game = GameBoot.Game;
			Player player = game.Player;
			var dialog = Dialog<DailyLoginDialog>("btn_Collect:Button", "txt_Day:Text", "img_Reward:Image", "txt_Reward:Text");
			// A returning player: no tutorial loaded, the last of the first ones played. GameController checks on focus.
			var played = (List<string>)typeof(Controller).GetField("playedTutorials", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Controller.Instance);
			MethodInfo focus = typeof(GameController).GetMethod("OnApplicationFocus", BindingFlags.NonPublic | BindingFlags.Instance);
			Controller.Instance.SetPlayed(Tutorials.TransferPatients);
			try
			{
				GameBoot.OutsideTutorial(() =>
				{
					// An empty last-login date and day 0 make the next focus the first day, so the
					// day-1 reward is the one expected.
					SaveHandler.Module.Set("DailyLogin", string.Empty);
					SaveHandler.Module.Set("DailyLoginDay", 0);
					DailyLoginReward reward = Prototypes.Instance.GetDailyLoginRewardForDay(1);
					int before = player.Get(reward.Currency);

					focus.Invoke(game, new object[] { true });
					Assert.True(dialog.IsOpen);
					Click(dialog, "btn_Collect");

					Assert.Equal(before + reward.Value, player.Get(reward.Currency));
					// Collecting stores today's date as a parseable string; the second focus on
					// the same day finds it and opens no dialog.
					Assert.Equal(DateTime.Today, DateTime.Parse(SaveHandler.Module.Get<string>("DailyLogin")));
					Assert.False(dialog.IsOpen);

					focus.Invoke(game, new object[] { true });
					Assert.False(dialog.IsOpen);
				});
			}
			finally
			{
				played.Remove("TransferPatientsTutorial");
				UnityEngine.Object.DestroyImmediate(dialog.gameObject);
			}
		}

		[Fact]
		public void TheItemDescriptionShowsTheMedicineFromItsData()
		{
			_ = GameBoot.Game;
			var dialog = Dialog<ItemDescriptionDialog>("txt_ItemTitle:Text", "txt_ItemTime:Text");
			try
			{
				// The first Medicine prototype and the last quality are used; the title is
				// expected to be "Pills" and the time text the quality's bonus factor as a
				// percentage.
				PelnoLor.Prototype.Medicine medicine = Prototypes.Instance.All.OfType<PelnoLor.Prototype.Medicine>().First();
				MedicineQuality quality = Prototypes.Instance.All.OfType<MedicineQuality>().Last();

				dialog.Setup(new MedicineData(0, medicine, quality, 1), null);

				Assert.True(dialog.gameObject.activeSelf);
				Assert.Equal("Pills", dialog.GetComponentInAnchestorsByName<Text>("txt_ItemTitle").text);
				Assert.Equal(quality.BonusTimeFactor.ToPercent(), dialog.GetComponentInAnchestorsByName<Text>("txt_ItemTime").text);
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(dialog.gameObject);
			}
		}

		[Fact]
		public void ANurseIsSetUpInHerRoomWithANurseSkin()
		{
			_ = GameBoot.Game;
			// The Staff/Nurse prefab (not here) that NPCController.CreateNurse instantiates: the script over its Spine
			// skeleton. She walks on GameController.AfterTick, which runs once the hospital is built (engine content).
			var prefab = new GameObject("Nurse");
			SkeletonAnimation spine = prefab.AddComponent<SkeletonAnimation>();
			var room = new GameObject("Observation");
			room.transform.position = new Vector3(10f, 5f, 0f);
			try
			{
				// Setup is expected to pick one of the six FemaleNurse skins and place her away
				// from the origin.
				prefab.AddComponent<Nurse>().Setup(room.transform, "observation");

				Assert.Matches("^FemaleNurse_[1-6]$", spine.Skeleton.Skin.Name);
				Assert.NotEqual(Vector3.zero, prefab.transform.position);
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(prefab);
				UnityEngine.Object.DestroyImmediate(room);
			}
		}

		[Fact]
		public void LosingFocusWritesTheSaveGame()
		{
			GameController game = GameBoot.Game;
			int saves = 0;
			// Counts Saved events; the added soft currency makes the next save differ from the
			// copy already in PlayerPrefs.
			Alvario.Modules.SaveLoad.SaveLoadModule.SaveLoadModuleEvent count = path => saves++;
			SaveHandler.Module.Saved += count;
			try
			{
				game.Player.Add(Currencies.SoftCurrency, 7);
				string written = PlayerPrefs.GetString("SavedGameData");

				// What the player's app switch sends (OnApplicationFocus); quitting runs the same Save event.
				FrameLoop.Focus(false);
				FrameLoop.Focus(true);

				Assert.Equal(1, saves);
				Assert.NotEqual(written, PlayerPrefs.GetString("SavedGameData"));
			}
			finally
			{
				SaveHandler.Module.Saved -= count;
			}
		}

		[Fact]
		public void ResumingTheAppMeasuresANewSession()
		{
			GameController game = GameBoot.Game;
			MethodInfo pause = typeof(GameController).GetMethod("OnApplicationPause", BindingFlags.NonPublic | BindingFlags.Instance);
			// Only records after this count are checked, since the recorder is shared with the
			// other tests.
			int recorded = TuneSDK.Tune.Recorded.Count;

			// What the player sends when the app goes to the background and comes back.
			pause.Invoke(game, new object[] { true });
			pause.Invoke(game, new object[] { false });

			// Exactly one of the new records must be "MeasureSession()".
			Assert.Single(TuneSDK.Tune.Recorded.Skip(recorded), "MeasureSession()");
		}

		[Fact]
		public void SpendingHardCurrencyIsTracked()
		{
			Player player = GameBoot.Game.Player;
			// Five are added first so that the price of 5 can be bought.
			player.Add(Currencies.HardCurrency, 5);
			int recorded = Analytics.Recorded.Count;

			new Price(Currencies.HardCurrency, 5).Buy("TimeSkip");

			// Single fails unless exactly one new SpendHardCurrency event exists; its Value is
			// stored as the float 5.
			var tracked = Analytics.Recorded.Skip(recorded).Single(e => e.Key == "SpendHardCurrency");
			Assert.Equal("TimeSkip", tracked.Value["Action"]);
			Assert.Equal(5f, tracked.Value["Value"]);
		}
	}
}

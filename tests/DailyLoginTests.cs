using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Alvario.Modules.Core;
using Alvario.Modules.SaveLoad;
using PelnoLor;
using PelnoLor.Core;
using PelnoLor.Prototype;
using PelnoLor.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class DailyLoginTests
    {
        [Fact]
        public void TheRewardOfTheDayIsPaidOnce()
        {
            PlayerPrefs.DeleteAll();
            ModuleManager.UnregisterModule<ISaveLoadModule>();
            ModuleManager.RegisterModule<ISaveLoadModule>(new SaveLoadModule("dailyLoginTest.txt"));
            SaveHandler.Module.Set("IsSoundEnabled", false);
            if (!Prototypes.Instance.IsInitialized)
            {
                Prototypes.Instance.Initialize();
            }
            if (DialogContainer.Instance == null)
            {
                new GameObject("UI").AddComponent<DialogContainer>();
            }
            if (Camera.main == null)
            {
                new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            }

            // Price pays to GameController.Instance.Player; the rest of the controller is not needed here.
            PropertyInfo instance = typeof(GameController).GetProperty("Instance");
            object previous = instance.GetValue(null);
            var controller = (GameController)RuntimeHelpers.GetUninitializedObject(typeof(GameController));
            var player = new Player(true);
            typeof(GameController).GetProperty("Player").SetValue(controller, player);
            instance.SetValue(null, controller);
            try
            {
                var dialogObject = new GameObject("dialog_DailyLogin");
                var collect = Child(dialogObject, "btn_Collect").AddComponent<Button>();
                Child(dialogObject, "txt_Day").AddComponent<Text>();
                Child(dialogObject, "img_Reward").AddComponent<Image>();
                Child(dialogObject, "txt_Reward").AddComponent<Text>();
                var dialog = dialogObject.AddComponent<DailyLoginDialog>();

                DailyLoginReward reward = Prototypes.Instance.GetDailyLoginRewardForDay(1);
                int before = player.Get(reward.Currency);

                dialog.Open();
                collect.onClick.Invoke();

                Assert.Equal(before + reward.Value, player.Get(reward.Currency));
                Assert.Equal(DateTime.Today, DateTime.Parse(SaveHandler.Module.Get<string>("DailyLogin")));
                Assert.False(dialog.IsOpen);

                var paid = new[] { player.Get(Currencies.SoftCurrency), player.Get(Currencies.HardCurrency), player.Get(Currencies.Books) };
                dialog.Open();
                collect.onClick.Invoke();

                Assert.Equal(paid, new[] { player.Get(Currencies.SoftCurrency), player.Get(Currencies.HardCurrency), player.Get(Currencies.Books) });
                UnityEngine.Object.DestroyImmediate(dialogObject);
            }
            finally
            {
                instance.SetValue(null, previous);
            }
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child;
        }
    }
}

/*
 * Shows the level-up dialog. When the player levels up, it fills two panels with clones of one
 * item prefab: one panel for newly unlocked rooms, diseases and medicines, the other for item and
 * currency rewards. It then slides the clones in and opens the dialog. The rewards dictionary maps
 * each shown prototype or reward to its clone and is the state shared by filling, closing and
 * clearing. On close, only item and currency rewards are paid out, then Clear runs on
 * GameController, empties the dictionary at once and destroys the clones a second later, while
 * isClosing lets a level-up in that second keep the dialog open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using PelnoLor;
using PelnoLor.Language;
using PelnoLor.Core;
using PelnoLor.Hospital;
using PelnoLor.Prototype;
using PelnoLor.Medicine;
using NonPlayerCharacter;


namespace PelnoLor.UI
{
    public class LevelUpDialog : Dialog
    {
        /// <summary>
        /// Set true at the end of OnClose's payout and false in OnLevelUp. Clear reads it after its
        /// one-second wait and deactivates the dialog only if it is still true.
        /// </summary>
        private bool isClosing = false;
        private bool isListening = false;
        /// <summary>
        /// Definition of the level just reached, looked up in OnLevelUp for its item and currency
        /// rewards.
        /// </summary>
        Prototype.LevelDefinition level;

        /// <summary> 
        /// The 'read-only' mapping between rewards and their associated item (for most use-cases this is a RectTransform or LayoutElement).
        /// IMPORTANT: Needed to clear the rewards from UI.
        /// </summary>
        private Dictionary<object, RectTransform> rewards = new Dictionary<object, RectTransform>();


        /// <summary>
        /// Hooks the dialog to level-ups and to its own open and close events, then wires the OK
        /// button to OnOk.
        /// </summary>
        protected override void InitializeCustom()
        {
            // The subscriptions are skipped when isListening is true, so they are not added twice
            // on the same instance.
            if (!this.isListening) {
                GameController.Instance.Player.LeveledUp += this.OnLevelUp;


                LevelUpDialog.Closed += this.OnClose;
                // Opened is reached through the type, so this handler also sees other dialogs
                // opening; the trigger check limits the sound to this dialog.
                LevelUpDialog.Opened += (Dialog trigger) =>
                {
                    if (trigger != this) { return; }
                    SoundManager.Instance.InvokeSound(SoundManager.Sounds.PlayerLevelUpIn);
                };
            }

            // Setup references.
            var btnOk = this.GetComponentInAnchestorsByName<Button>("btn_Ok");
            btnOk.onClick.AddListener(this.OnOk);
        }

        /// <summary>
        /// Writes the plain integer level, for example 12 becomes "12", into txt_Level.
        /// </summary>
        private void SetLevel(int level)
        {
            // Setup reference.
            Text txtLevel = this.GetComponentInAnchestorsByName<Text>("txt_Level");

            txtLevel.text = level.ToString();
        }

        /// <summary>
        /// Creates one clone per room, then per disease, then per medicine, in that order, in the
        /// unlocked-items panel. Items of any other prototype type are not shown.
        /// </summary>
        private void SetUnlockedItems(IEnumerable<BasePrototype> items)
        {
            var panelUnlockedItemsContainer = this.GetComponentInAnchestorsByName<RectTransform>("panel_UnlockedItemsContainer");
            var btnRewardsLeft = this.GetComponentInAnchestorsByName<Button>("btn_RewardsLeft");
            var btnRewardsRight = this.GetComponentInAnchestorsByName<Button>("btn_RewardsRight");

            bool somethingUnlockedByTutorial = false;

            // Dictionary.Add throws on a key that is already present, so a prototype listed twice,
            // or one left over from an earlier level-up, raises an exception. Clear removes all
            // keys as soon as it starts.
            foreach (var room in items.OfType<Prototype.Room>()) {
                rewards.Add(room, ItemFactory.Create(panelUnlockedItemsContainer, room));
                if (Tutorial.TutorialChecker.UnlockedByTutorial(room)) {
                    somethingUnlockedByTutorial = true;
                }
            }

            // A single tutorial-unlocked room is enough to flag new content and turn on the hint
            // on every room placeholder in the active hospital.
            if (somethingUnlockedByTutorial) { //highlight all rooms to find them
                GameController.Instance.Player.UnlockedNewContent = somethingUnlockedByTutorial;
                var rooms = HospitalController.Instance.Active.GetComponentsInChildren<Hospital.UI.RoomPlaceholder>();

                foreach (var room in rooms) {
                    room.SetHint(somethingUnlockedByTutorial);
                }
            }

            foreach (var disease in items.OfType<Disease>()) {
                rewards.Add(disease, ItemFactory.Create(panelUnlockedItemsContainer, disease));
            }

            foreach (var medicine in items.OfType<Prototype.Medicine>()) {
                rewards.Add(medicine, ItemFactory.Create(panelUnlockedItemsContainer, medicine));
            }

            // Get present width of container.
            Canvas.ForceUpdateCanvases();
            // ForceUpdateCanvases above makes the new clones lay out first, so their minWidth
            // values are current. Inactive children count too.
            var width = panelUnlockedItemsContainer.GetComponentsInChildren<LayoutElement>(true).Sum(le => le.minWidth);
            panelUnlockedItemsContainer.GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.MinSize;
            // Shifts the panel right by half its summed width. For example, three items of
            // minWidth 200 give 600, and x becomes 300.
            panelUnlockedItemsContainer.anchoredPosition = new Vector2(width * 0.5f, 0);

            // The count covers every item passed in, including types that get no clone. With 4
            // items both arrows show; with 3 or fewer both are hidden.
            btnRewardsLeft.gameObject.SetActive(items.Count() > 3);
            btnRewardsRight.gameObject.SetActive(items.Count() > 3);
        }

        /// <summary>
        /// Fills the rewards panel with currency rewards first, then item rewards, and positions
        /// the panel the same way as SetUnlockedItems does.
        /// </summary>
        private void SetRewards(Prototype.LevelDefinition.ItemReward[] itemRewards, Prototype.LevelDefinition.CurrencyReward[] currencyRewards)
        {
            var panelRewardsContainer = this.GetComponentInAnchestorsByName<RectTransform>("panel_RewardsContainer");
            foreach (var reward in currencyRewards) {
                // Reward objects are dictionary keys here as well, so a reward instance added
                // twice throws.
                rewards.Add(reward, ItemFactory.Create(panelRewardsContainer, reward));
            }

            foreach (var itemReward in itemRewards) {
                rewards.Add(itemReward, ItemFactory.Create(panelRewardsContainer, itemReward));
            }


            // Get present width of container.
            Canvas.ForceUpdateCanvases();
            var width = panelRewardsContainer.GetComponentsInChildren<LayoutElement>(true).Sum(le => le.minWidth);
            panelRewardsContainer.GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.MinSize;
            panelRewardsContainer.anchoredPosition = new Vector2(width * 0.5f, 0);
        }


        #region item factory

        /// <summary>
        /// Clears object references in memory but does not destroy game objects instantly to give more time for outro animation to play.
        /// </summary>
        private IEnumerator Clear()
        {
            // The snapshot and Clear run before the first yield, so they happen during the
            // StartCoroutine call in OnClose. A level-up during the wait then adds its keys to an
            // empty dictionary.
            var rewardObjects = this.rewards.Values.ToArray();
            this.rewards.Clear();
            //* Give the user time to leave the dialog, because the destroy animation could overlap further animations
            yield return new WaitForSeconds(1);

            // Destroys only the clones from the snapshot. Clones created by a later level-up are
            // not in it and stay.
            foreach (var rewardObject in rewardObjects) {
                GameObject.Destroy(rewardObject.gameObject);
            }


            // A level-up meanwhile has opened the dialog again.
            if (!this.isClosing) { yield break; }
            // Reached only when no level-up reset isClosing during the wait. Hiding the dialog
            // here keeps it visible while the clones play their outro.
            this.gameObject.SetActive(false);
            this.isClosing = false;
        }


        /// <summary>
        /// Used to create levelup related items and bind them to an enabled/disabled state.
        /// It provides several methods within the factory everyone with a slightly different set of arguments depending on the kind of prototype that should be handled.
        /// </summary>
        private static class ItemFactory
        {
            /// <summary>
            /// Resource path of the single prefab that every overload below clones.
            /// </summary>
            private const string prefabPath = "Prefabs/UI/Dialogs/LevelUp/panel_LevelUpItem";


            /// <summary>
            /// Shared first step of every public overload: clones the prefab under the parent and
            /// returns it.
            /// </summary>
            private static RectTransform Create(RectTransform parent)
            {
                var clone = GameObject.Instantiate(PrefabResources.Instance.Get(prefabPath)).transform as RectTransform;
                clone.transform.SetParent(parent);
                // SetParent keeps the world transform by default, which can leave a scale other
                // than one under a scaled canvas, so the scale is reset.
                clone.transform.localScale = Vector3.one;

                // Hides the type label in the rewards panel. "panel_RewardsContainer" lowercases
                // to a name containing "reward"; "panel_UnlockedItemsContainer" does not.
                if (parent.name.ToLower().Contains("reward")) {
                    clone.GetComponentInAnchestorsByName<LanguageRefresher>("txt_ItemType").gameObject.SetActive(false);
                }

                return clone;
            }

            /// <summary>
            /// Rooms use the single-icon layout and hide the disease/medicine panel.
            /// </summary>
            public static RectTransform Create(RectTransform container, Prototype.Room room)
            {
                var rectTransformClone = Create(container);

                rectTransformClone.GetComponentInAnchestorsByName<RectTransform>("img_SingleIcon").gameObject.SetActive(true);
                rectTransformClone.GetComponentInAnchestorsByName<RectTransform>("panel_DiseaseAndMedicine").gameObject.SetActive(false);

                rectTransformClone.GetComponentInAnchestorsByName<Image>("img_SingleIcon").sprite = SpriteResources.Instance.GetRoomIcon(room.Id);
                // Title keys are built as "room_" plus the room id; diseases below use "disease_"
                // plus the id.
                rectTransformClone.GetComponentInAnchestorsByName<LanguageRefresher>("txt_ItemTitle").SetLanguageId("room_" + room.Id);
                rectTransformClone.GetComponentInAnchestorsByName<LanguageRefresher>("txt_ItemType").SetLanguageId("txt_Room");

                return rectTransformClone;
            }

            public static RectTransform Create(RectTransform container, Prototype.Disease disease)
            {
                var rectTransformClone = Create(container);

                rectTransformClone.GetComponentInAnchestorsByName<RectTransform>("img_SingleIcon").gameObject.SetActive(false);
                rectTransformClone.GetComponentInAnchestorsByName<RectTransform>("panel_DiseaseAndMedicine").gameObject.SetActive(true);

                // Disease clones always use the background for the Mediocrity quality, cast to its
                // integer value.
                rectTransformClone.GetComponentInAnchestorsByName<Image>("img_Background").sprite = SpriteResources.Instance.GetDiseaseBackground((int)Medicine.Medicines.Qualities.Mediocrity);
                rectTransformClone.GetComponentInAnchestorsByName<Image>("img_ContentDisease").enabled = true;
                rectTransformClone.GetComponentInAnchestorsByName<Image>("img_ContentMedicine").enabled = false;
                rectTransformClone.GetComponentInAnchestorsByName<Image>("img_ContentDisease").sprite = SpriteResources.Instance.GetDisease(disease.Id);
                rectTransformClone.GetComponentInAnchestorsByName<LanguageRefresher>("txt_ItemTitle").SetLanguageId("disease_" + disease.Id);
                rectTransformClone.GetComponentInAnchestorsByName<LanguageRefresher>("txt_ItemType").SetLanguageId("txt_Disease");

                return rectTransformClone;
            }

            public static RectTransform Create(RectTransform container, Prototype.Medicine medicine)
            {
                var rectTransformClone = Create(container);

                var imgMedicineBackground = rectTransformClone.GetComponentInAnchestorsByName<Image>("img_Background");

                rectTransformClone.GetComponentInAnchestorsByName<RectTransform>("img_SingleIcon").gameObject.SetActive(false);
                rectTransformClone.GetComponentInAnchestorsByName<RectTransform>("panel_DiseaseAndMedicine").gameObject.SetActive(true);

                // Medicine clones use the plain available background, and the title key below is
                // the bare medicine id with no prefix.
                imgMedicineBackground.sprite = SpriteResources.Instance.Get(Sprites.MedicineBackgroundAvailable);

                rectTransformClone.GetComponentInAnchestorsByName<Image>("img_ContentDisease").enabled = false;
                rectTransformClone.GetComponentInAnchestorsByName<Image>("img_ContentMedicine").enabled = true;

                var sprite = SpriteResources.Instance.GetMedicine(medicine.Id);


                rectTransformClone.GetComponentInAnchestorsByName<Image>("img_ContentMedicine").sprite = sprite;
                // Sizes the medicine image to the sprite's own pixel rect, so differently sized
                // sprites keep their native size.
                rectTransformClone.GetComponentInAnchestorsByName<RectTransform>("img_ContentMedicine").sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
                rectTransformClone.GetComponentInAnchestorsByName<LanguageRefresher>("txt_ItemTitle").SetLanguageId(medicine.Id);
                rectTransformClone.GetComponentInAnchestorsByName<LanguageRefresher>("txt_ItemType").SetLanguageId("txt_Medicine");

                return rectTransformClone;
            }

            public static RectTransform Create(RectTransform container, Prototype.LevelDefinition.CurrencyReward reward)
            {
                var rectTransformClone = Create(container);

                rectTransformClone.GetComponentInAnchestorsByName<RectTransform>("img_SingleIcon").gameObject.SetActive(true);
                rectTransformClone.GetComponentInAnchestorsByName<RectTransform>("panel_DiseaseAndMedicine").gameObject.SetActive(false);

                // Picks the icon by the currency enum's name, so a sprite must exist under exactly
                // that name.
                rectTransformClone.GetComponentInAnchestorsByName<Image>("img_SingleIcon").sprite = SpriteResources.Instance.Get(reward.Currency.ToString()); //*IMPORTANT: needs convention within language sheets and idToSprite table

                var textReference = rectTransformClone.GetComponentInAnchestorsByName<Text>("txt_ItemTitle");
                // Removes the localizer so it cannot replace the amount text with a translated
                // string. Object.Destroy takes effect at the end of the frame, after the text is
                // set.
                GameObject.Destroy(textReference.GetComponent<LanguageRefresher>());
                textReference.text = NumberExtension.ToCurrency(reward.Value);

                return rectTransformClone;
            }

            public static RectTransform Create(RectTransform container, Prototype.LevelDefinition.ItemReward reward)
            {
                var rectTransformClone = Create(container);

                rectTransformClone.GetComponentInAnchestorsByName<RectTransform>("img_SingleIcon").gameObject.SetActive(false);
                rectTransformClone.GetComponentInAnchestorsByName<RectTransform>("panel_DiseaseAndMedicine").gameObject.SetActive(true);

                // Quality 3 gets the best background; every other quality, including 0, gets the
                // available one.
                if (reward.Quality == 3) { //best quality value value: 3
                    rectTransformClone.GetComponentInAnchestorsByName<Image>("img_Background").sprite = SpriteResources.Instance.Get(Sprites.MedicineBackgroundBest);
                } else {
                    rectTransformClone.GetComponentInAnchestorsByName<Image>("img_Background").sprite = SpriteResources.Instance.Get(Sprites.MedicineBackgroundAvailable);
                }

                rectTransformClone.GetComponentInAnchestorsByName<Image>("img_ContentDisease").enabled = false;
                rectTransformClone.GetComponentInAnchestorsByName<Image>("img_ContentMedicine").enabled = true;

                var sprite = SpriteResources.Instance.GetMedicine(reward.Id);


                rectTransformClone.GetComponentInAnchestorsByName<Image>("img_ContentMedicine").sprite = sprite;
                rectTransformClone.GetComponentInAnchestorsByName<RectTransform>("img_ContentMedicine").sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);

                var textReference = rectTransformClone.GetComponentInAnchestorsByName<Text>("txt_ItemTitle");
                GameObject.Destroy(textReference.GetComponent<LanguageRefresher>());
                // The title shows the reward amount instead of a name.
                textReference.text = NumberExtension.ToCurrency(reward.Amount);

                // A quality badge shows only for quality above 0. Quality 1 uses
                // Sprites.MedicineUtility, 2 the next entry and 3 the one after.
                if (reward.Quality > 0) {
                    rectTransformClone.GetComponentInAnchestorsByName<RectTransform>("img_Quality").gameObject.SetActive(true);
                    rectTransformClone.GetComponentInAnchestorsByName<Image>("img_Quality").sprite = SpriteResources.Instance.Get(Sprites.MedicineUtility + reward.Quality - 1);
                }

                return rectTransformClone;
            }
        }

        #endregion

        #region callbacks

        /// <summary>
        /// Invoked when the player levels up.
        /// </summary>
        /// <param name="player"></param>
        private void OnLevelUp(Player player)
        {
            // Fills level text, unlocked items and rewards before opening, so the clones exist
            // when the slide-in loop below runs.
            this.SetLevel((int)player.Level);

            level = Prototypes.Instance.GetLevel((int)player.Level);
            //show the rewards for debugging
            Debug.Log("Found Rewards:\n"
                + "Items:\n" + string.Join("\n", level.Items.Select(i => i.ToString()).ToArray()) + "\n"
                + "Currencies:\n" + string.Join("\n", level.Currencies.Select(i => i.ToString()).ToArray())
            );
            this.SetUnlockedItems(Prototypes.Instance.GetUnlockedPrototypes((int)player.Level));
            this.SetRewards(level.Items, level.Currencies);


            //* Since we have our own event invocation frequency and a queue system the dialog container may queued additional dialogs, thus we need to ensure that the levelup leash is showing up first
            //ATTENTION: This could lead to faulty behaviour, but generally this is working fine
            DialogContainer.Instance.CloseAll();
            // CloseAll runs before Open so that dialogs already queued are cleared and this dialog
            // shows first.
            this.Open();

            int i = 0;
            // The index runs across both panels in dictionary enumeration order. Item 0 starts
            // after 0.5 s, item 1 after 0.75 s and item 4 after 1.5 s.
            foreach (var reward in this.rewards) {
                var slideIn = reward.Value.GetComponent<LevelUpItem>();
                slideIn.Setup(i);
                slideIn.Enable(0.5f + i * 0.25f);
                i++;
            }

            // Cancels a pending Clear from an earlier close, so it destroys its old clones but
            // does not hide the reopened dialog.
            this.isClosing = false;
        }



        private void OnOk()
        {
            this.Close();
        }

        /// <summary>
        /// Pays out the rewards when this dialog closes, starts clearing and may open the rate
        /// dialog.
        /// </summary>
        private void OnClose(Dialog d)
        {
            if (d != this) { return; }
            // A second close while isClosing is still set, for example before Clear has hidden the
            // dialog, pays nothing again.
            if (this.isClosing) { return; }
            SoundManager.Instance.InvokeSound(SoundManager.Sounds.PlayerLevelUpOut);
            SoundManager.Instance.InvokeMusic();

            // Only ItemReward and CurrencyReward keys are paid. Room, disease and medicine keys
            // are display only and are skipped.
            foreach (var pair in this.rewards) {
                if (pair.Key is Prototype.LevelDefinition.ItemReward) {
                    var itemReward = pair.Key as Prototype.LevelDefinition.ItemReward;

                    EffectLayer.Instance.Generate(itemReward.Amount, itemReward.Id, pair.Value);

                    //actually dirty but we need to convert the given infos from the leveldefinition.json file
                    var medicine = Prototypes.Instance.Get<Prototype.Medicine>(itemReward.Id);
                    // The quality is found by matching MedicineQuality.Value to the reward's
                    // numeric quality; FirstOrDefault gives null when none matches.
                    var quality = Prototypes.Instance.All.OfType<Prototype.MedicineQuality>().Where(mq => mq.Value == itemReward.Quality).FirstOrDefault();
                    Medicines.Instance.AddMedicineAsReward(new MedicineData(0, medicine, quality, itemReward.Amount));

                } else if (pair.Key is Prototype.LevelDefinition.CurrencyReward) {
                    var currencyReward = pair.Key as Prototype.LevelDefinition.CurrencyReward;

                    // The effect count grows with the natural log of the value: a value of 1 gives
                    // 5, 100 gives 5 + 4 = 9 and 10000 gives 5 + 9 = 14.
                    EffectLayer.Instance.Generate(5 + (int)Mathf.Log(currencyReward.Value), currencyReward.Currency.ToString(), pair.Value);

                    new Price(currencyReward.Currency, currencyReward.Value, true).Collect();
                }
            }
            // Runs on GameController because this dialog deactivates itself inside Clear, and
            // deactivating a GameObject stops coroutines started on it.
            GameController.Instance.StartCoroutine(this.Clear());
            // At level 3, one doctor is sent to rest only when no doctor already needs recovery.
            if ((int)GameController.Instance.Player.Level == 3) {//start inactive doctors resting at level 3
                if (NPCController.Instance.All.OfType<Doctor>().Where(doc => (doc.Data as DoctorData).NeedsRecovery).FirstOrDefault() == null) {
                    NPCController.Instance.SetADoctorToRest();
                }
            }

            // Set after the payout and before the tutorial check, so it applies on every path out
            // of this method.
            this.isClosing = true;
            if (!Tutorial.Controller.Instance.HasPlayed(Tutorial.Tutorials.Training) || !Tutorial.Controller.Instance.HasPlayed(Tutorial.Tutorials.Booster)) return;
            // The rate dialog needs both tutorials played, no saved "Rated" flag and an even level
            // of at least 8: levels 8, 10 and 12 qualify, while 9 and 6 do not.
            if (!SaveHandler.Module.Get("Rated", false) && (int)GameController.Instance.Player.Level >= 8 && (int)GameController.Instance.Player.Level % 2 == 0) {
                DialogContainer.Instance.Get<RateUsDialog>().Open();
            }

        }

        #endregion
    }
}

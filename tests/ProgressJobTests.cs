using System;
using System.Linq;
using PelnoLor;
using PelnoLor.Core;
using PelnoLor.Prototype;
using Quests;
using Xunit;

namespace Game.Tests
{
	// The progress jobs through the logic calls their handlers make: their dialogs and the events that
	// feed them need the built hospital and the HUD (scene content that is not here).
	[Collection("Engine")]
	public class ProgressJobTests
	{
		[Fact]
		public void QuestGoalAdvancesOnItsEventAndGoalAndQuestPayOnce()
		{
			Player player = GameBoot.Game.Player;
			QuestData quest = QuestController.Instance.GetQuests().First(q => q.Prototype.Slot == 0);
			QuestGoalData goal = quest.Current;
			Assert.False(quest.IsCompleted);
			int completed = 0;
			QuestData.QuestDataCallback onCompleted = (q, g) => completed += q == quest ? 1 : 0;
			QuestData.QuestCompleted += onCompleted;
			try
			{
				// As QuestMediator does for each game event of the goal's condition.
				QuestController.Instance.Check(goal.Prototype.Condition);
				Assert.Equal(1, goal.Amount);
				Assert.False(goal.IsReady);

				for (int i = 0; i < 20 && !quest.IsCompleted; i++)
				{
					QuestController.Instance.Check(quest.Current.Prototype.Condition);
				}
			}
			finally
			{
				QuestData.QuestCompleted -= onCompleted;
			}
			Assert.True(quest.IsCompleted);
			Assert.Equal(1, completed);

			// QuestProgressPanel collects the goal's and the quest's rewards; a second collect pays nothing.
			int soft = player.Get(Currencies.SoftCurrency);
			for (int i = 0; i < 2; i++)
			{
				goal.Reward.Collect(1.0f);
				quest.Reward.Collect(1.0f);
			}
			Assert.Equal(soft + goal.Prototype.RewardAmount + quest.Prototype.RewardAmount, player.Get(Currencies.SoftCurrency));

			// The panel marks the quests unsaved after paying; after the next save, a reload the same day pays nothing again.
			QuestController.Instance.IsSaved = false;
			QuestController.Instance.Save();
			QuestController.Instance.Unload();
			QuestController.Instance.Load();
			Assert.Equal(soft + goal.Prototype.RewardAmount + quest.Prototype.RewardAmount, player.Get(Currencies.SoftCurrency));
		}

		[Fact]
		public void CollectingAReachedAchievementTierPaysOnceAndMovesToTheNextTier()
		{
			Player player = GameBoot.Game.Player;
			Achievement first = Prototypes.Instance.GetAchievementsForCondition("diseaseTreated").First(a => a.Tier == 1);
			Assert.Contains(first, GameLogger.GetCurrentlyActiveAchievements());
			int hard = player.Get(Currencies.HardCurrency);

			// AchievementItem.OnClick on a reached tier.
			GameLogger.CollectAchievement(first);

			Assert.Equal(hard + (int)first.Reward.Value, player.Get(Currencies.HardCurrency));
			Assert.True(GameLogger.CollectedAchievement(first));
			Achievement next = GameLogger.GetCurrentlyActiveAchievements().First(a => a.Condition == first.Condition);
			Assert.Equal(2, next.Tier);
			Assert.False(GameLogger.CollectedAchievement(next));
		}

		[Fact]
		public void EnoughExperienceLevelsThePlayerUpOnce()
		{
			Player player = GameBoot.Game.Player;
			int level = (int)player.Level;
			int leveledUp = 0;
			Player.PlayerEvent onLeveledUp = p => leveledUp++;
			player.LeveledUp += onLeveledUp;
			try
			{
				player.Add(Currencies.Experience, player.RequiredXp - (int)player.Xp - 1);
				Assert.Equal(level, (int)player.Level);

				player.Add(Currencies.Experience, 1);
			}
			finally
			{
				player.LeveledUp -= onLeveledUp;
			}

			Assert.Equal(level + 1, (int)player.Level);
			Assert.Equal(1, leveledUp);
			// What LevelUpDialog.OnLevelUp shows and pays on close: the new level's rewards and unlocks.
			LevelDefinition definition = Prototypes.Instance.GetLevel(level + 1);
			Assert.Equal(level + 1, definition.Level);
			Assert.NotEmpty(definition.Currencies);
			Assert.All(Prototypes.Instance.GetUnlockedPrototypes(level + 1).OfType<IUnlockLevel>(), u => Assert.Equal(level + 1, u.UnlockLevel));
		}

		[Fact]
		public void TransferIsFreeAfterTheCooldownElseItCostsThePrice()
		{
			Player player = GameBoot.Game.Player;
			player.TransferCooldown = DateTime.UtcNow.AddSeconds(-1);
			Assert.True(player.TransferCooldownIsOver);

			// TransferItem.Transfer: a free transfer starts the cooldown ...
			player.TransferCooldown = DateTime.UtcNow.AddSeconds(Constants.Instance.Get("ReceptionDowntime"));
			Assert.False(player.TransferCooldownIsOver);

			// ... during which a transfer costs PatientTransferPrice in hard currency.
			var price = new Price(Currencies.HardCurrency, Constants.Instance.Get("PatientTransferPrice"));
			player.Add(Currencies.HardCurrency, (int)price.Value - player.Get(Currencies.HardCurrency));
			Assert.True(price.CanBeBought);
			price.Buy("BoughtTransferPatient");
			Assert.Equal(0, player.Get(Currencies.HardCurrency));
			Assert.False(price.CanBeBought);
		}
	}
}

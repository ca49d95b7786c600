/*
 * Drives the plug-in's hit and heal patches through Host.Hit and CharacterStats.AffectHealth, with
 * values stored under a test key or registered per status or learned skill. It then checks the
 * resulting health, stamina, mana, notifications and the plug-in's event callbacks. Each test
 * relies on PluginTest for empty registries and a fresh local player at the origin facing an AI
 * bandit.
 */
using System.Linq;
using CustomAttributes.Example;
using UnityEngine;
using Xunit;

namespace CustomAttributes.Tests
{
	public class HitTests : PluginTest
	{
		[Fact]
		public void CritScalesThePlayersHitOnAnAI()
		{
			this.Attributes.ManualCritRateStore("test", 100f);
			this.Attributes.ManualCritScalingStore("test", 50f);
			(Character, Character, float) seen = default;
			Host.Plugin.OnCharacterCritEvent = (Character dealer, Character target, float total) => seen = (dealer, target, total);
			Host.Hit(this.player, this.bandit, 20f);
			// At a crit rate of 100 with a scaling of 50, the 20 becomes 40. The bandit loses 40,
			// going from 100 to 60, and the callback also receives that scaled 40.
			Assert.Equal(60f, this.bandit.Stats.CurrentHealth);
			Assert.Equal("CRIT! 40", this.player.CharacterUI.Notifications.Single());
			Assert.Equal((this.player, this.bandit, 40f), seen);
		}

		[Fact]
		public void LeechGoesToThePoolThatIsLower()
		{
			this.Attributes.ManualLeechStore("test", 10f);
			this.player.Stats.CurrentStamina = 50f;
			this.player.Stats.CurrentMana = 80f;
			// A leech of 10 on a 20 hit gives 2. It goes to stamina here because 50 of 100 is a
			// lower share than mana's 80 of 100.
			Host.Hit(this.player, this.bandit, 20f);
			Assert.Equal((52f, 80f), (this.player.Stats.CurrentStamina, this.player.Stats.CurrentMana));
			this.player.Stats.CurrentStamina = 90f;
			this.player.Stats.CurrentMana = 20f;
			Host.Hit(this.player, this.bandit, 20f);
			Assert.Equal((90f, 22f), (this.player.Stats.CurrentStamina, this.player.Stats.CurrentMana));
			// Equal ratios, then no mana pool at all: stamina takes it.
			this.player.Stats.CurrentMana = 90f;
			Host.Hit(this.player, this.bandit, 20f);
			this.player.Stats.CurrentMana = this.player.Stats.ActiveMaxMana = 0f;
			// Both of these hits go to stamina, taking it from 90 to 92 and then to 94.
			Host.Hit(this.player, this.bandit, 20f);
			Assert.Equal(94f, this.player.Stats.CurrentStamina);
			Assert.Equal(new[] { "Leech 2 to Stam", "Leech 2 to Mana", "Leech 2 to Stam", "Leech 2 to Stam" }, this.player.CharacterUI.Notifications);
		}

		[Fact]
		public void NoCritFromAStatusOrWhileCanceledAndPityResetsOnACrit()
		{
			this.Attributes.ManualCritRateStore("test", 100f);
			this.Attributes.ManualLeechStore("test", 10f);
			this.player.Stats.CurrentStamina = 50f;
			// A hit whose source is a StatusEffect neither crits nor leeches, even at a crit rate
			// of 100. So the bandit loses only the plain 20, from 100 to 80.
			Host.Hit(this.player, this.bandit, 20f, new GameObject("Bleeding").AddComponent<StatusEffect>());
			Assert.Equal(80f, this.bandit.Stats.CurrentHealth);
			Assert.Empty(this.player.CharacterUI.Notifications);

			CustomAttributeHelper.StatusCritCancelerStore("Blind");
			this.player.StatusEffectMngr.Statuses["Blind"] = 1;
			// Blind stops only the crit, so the hit stays at 20 while the leech of 2 still goes to
			// stamina.
			Host.Hit(this.player, this.bandit, 20f);
			Assert.Equal(60f, this.bandit.Stats.CurrentHealth);
			Assert.Equal("Leech 2 to Stam", this.player.CharacterUI.Notifications.Single());

			this.player.StatusEffectMngr.Statuses.Remove("Blind");
			this.Attributes.safetyCritHit = 5f;
			// With no scaling stored, a crit takes the 20 to 30, from 60 to 30. The crit also sets
			// the pity value back from 5 to 0.
			Host.Hit(this.player, this.bandit, 20f);
			Assert.Equal((30f, 0f), (this.bandit.Stats.CurrentHealth, this.Attributes.safetyCritHit));
			// At a rate of 1 a hit either crits (30) or adds a tenth of the rate to the pity.
			this.Attributes.ManualCritRateStore("test", 1f);
			Host.Hit(this.player, this.bandit, 20f);
			Assert.Equal(this.bandit.Stats.CurrentHealth == 10f ? 0.1f : 0f, this.Attributes.safetyCritHit);
		}

		[Fact]
		public void AvoidanceMakesAnAIHitMissUnlessCanceled()
		{
			CustomAttributeHelper.StatusAvoidanceStore("Evasive", 50f);
			this.player.StatusEffectMngr.Statuses["Evasive"] = 2;
			(Character, Character, float) seen = default;
			Host.Plugin.OnCharacterAvoidEvent = (Character target, Character dealer, float total) => seen = (target, dealer, total);
			// Evasive gives 50 at level 2, which makes 100 avoidance, so the AI's hit misses.
			// Health and knockback both stay unchanged, and the callback gets the target before
			// the dealer.
			Host.Hit(this.bandit, this.player, 15f);
			Assert.Equal((100f, 0f), (this.player.Stats.CurrentHealth, this.player.KnockBackReceived));
			Assert.Equal("Miss! 15", this.player.CharacterUI.Notifications.Single());
			Assert.Equal((this.player, this.bandit, 15f), seen);

			CustomAttributeHelper.StatusAvoidCancelerStore("Exposed");
			this.player.StatusEffectMngr.Statuses["Exposed"] = 1;
			Host.Hit(this.bandit, this.player, 15f);
			// Exposed cancels the avoidance, so the 15 lands along with Host.Hit's knockback of
			// 10.
			Assert.Equal((85f, 10f), (this.player.Stats.CurrentHealth, this.player.KnockBackReceived));
		}

		[Fact]
		public void SelfCritLetsAnAICrushThePlayer()
		{
			CustomAttributeHelper.PassiveSelfCritStore(8100, 100f);
			this.player.Inventory.SkillKnowledge.LearnedItems.Add(8100);
			(Character, Character, float) seen = default;
			Host.Plugin.OnCharacterSelfCritFromAI = (Character target, Character dealer, float total) => seen = (target, dealer, total);
			// The learned passive scales the AI's 15 by 1.5 to 22.5, and the notification shows it
			// as 22.
			Host.Hit(this.bandit, this.player, 15f);
			Assert.Equal(77.5f, this.player.Stats.CurrentHealth);
			Assert.Equal("Crushd!: 22", this.player.CharacterUI.Notifications.Single());
			Assert.Equal((this.player, this.bandit, 22.5f), seen);
		}

		[Fact]
		public void CritHealScalesOnlyTheLocalPlayersHeals()
		{
			this.Attributes.ManualCritHealStore("test", 100f);
			(Character, float) seen = default;
			Host.Plugin.OnCharacterCritHealEvent = (Character character, float quantity) => seen = (character, quantity);
			this.player.Stats.CurrentHealth = 50f;
			// A crit heal turns the 20 into 30, taking health from 50 to 80. The callback still
			// gets the 20 that was asked for.
			this.player.Stats.AffectHealth(20f);
			Assert.Equal(80f, this.player.Stats.CurrentHealth);
			Assert.Equal("CritHeal! 30", this.player.CharacterUI.Notifications.Single());
			Assert.Equal((this.player, 20f), seen);

			this.player.Stats.AffectHealth(-10f);
			this.bandit.Stats.CurrentHealth = 50f;
			this.bandit.Stats.AffectHealth(20f);
			// The loss of 10 is not scaled, and neither is the heal on the AI bandit, so both end
			// at 70.
			Assert.Equal((70f, 70f), (this.player.Stats.CurrentHealth, this.bandit.Stats.CurrentHealth));

			// Heals under 5 halve the rate: 1.5 falls under 1, so there is no roll at all.
			this.Attributes.ManualCritHealStore("test", 1.5f);
			this.player.Stats.AffectHealth(4f);
			// The 4 lands unscaled, from 70 to 74, and the pity value is not raised.
			Assert.Equal((74f, 0f), (this.player.Stats.CurrentHealth, this.Attributes.safetyCritHeal));
			Assert.Single(this.player.CharacterUI.Notifications);
		}
	}
}

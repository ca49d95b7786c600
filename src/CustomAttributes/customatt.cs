/*
 * Adds critical hits, critical heals, avoidance, leech and incoming "self-crit" damage to the
 * game's characters through Harmony patches. A postfix on Character.Awake attaches a
 * CustomAttributeComponent to every character. Prefixes on Character.ReceiveHit and
 * CharacterStats.AffectHealth ask that component to roll chances, then rewrite the damage list or
 * heal amount by reference before the game applies it. Each chance is a sum drawn from static
 * registries: per-mod manual values on the component, plus learned-skill passives and active
 * status effects in CustomAttributeHelper. Triggered effects raise events on the plugin instance
 * and queue floating labels, which TextDisplayManager positions per split-screen player from the
 * plugin's Update and recycles after 1.5 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using BepInEx;
using BepInEx.Configuration;

namespace CustomAttributes
{
	/// <summary>
	/// Per-character holder of the rolling logic; the attribute keeps the Awake postfix from
	/// stacking a second copy on one GameObject. Rates are percentages on a 1–100 scale.
	/// </summary>
	[UnityEngine.DisallowMultipleComponent]
	public class CustomAttributeComponent : MonoBehaviour
	{
		/// <summary>
		/// Pity accumulators, one per roll type and per component: each failed roll adds 10% of the
		/// current rate to the next roll's threshold, and a success resets it to 0.
		/// </summary>
		public float safetyCritHit = 0f;
		public float safetyCritHeal = 0f;
		public float safetyAvoidance = 0f;

		/// <summary>
		/// Static, so every component on every character reads the same per-mod totals; keys are
		/// mod IDs and values are summed by the Get methods.
		/// </summary>
		public static Dictionary<string, float> ManualCritRate = new Dictionary<string, float>();
		public static Dictionary<string, float> ManualCritHeal = new Dictionary<string, float>();
		public static Dictionary<string, float> ManualCritScaling = new Dictionary<string, float>();
		public static Dictionary<string, float> ManualAvoidance = new Dictionary<string, float>();
		public static Dictionary<string, float> ManualLeech = new Dictionary<string, float>();

		public Character parentPlayer { get; private set; }

		public virtual void Awake()
		{
			// Cached once; every Calculate method dereferences it, so the component must sit on a
			// GameObject that has a Character.
			this.parentPlayer = base.GetComponent<Character>();
		}

		#region CritRateMethods
		/// <summary>
		/// Replaces any earlier value for the same mod ID instead of throwing, so a mod can call
		/// this again to update its contribution.
		/// </summary>
		public void ManualCritRateStore(string modID, float value)
		{
			if (CustomAttributeComponent.ManualCritRate.ContainsKey(modID))
			{
				CustomAttributeComponent.ManualCritRate.Remove(modID);
			}
			CustomAttributeComponent.ManualCritRate.Add(modID, value);
		}

		public float GetManualCritRate()
		{
			float total = 0f;
			foreach (KeyValuePair<string, float> keyValuePair in CustomAttributeComponent.ManualCritRate)
			{
				total += keyValuePair.Value;
			}
			return total;
		}

		/// <summary>
		/// Non-local characters always get 0, so crits only roll for the local player. Otherwise
		/// the result is manual + learned passives + active statuses + the caller's extra.
		/// </summary>
		public float CalculateFinalCritRate(float additionalCrit = 0f)
		{
			if (!this.parentPlayer.IsLocalPlayer)
			{
				return 0f;
			}
			return 0f + (this.GetManualCritRate() + CustomAttributeHelper.GetPassiveCritRate(this.parentPlayer) + CustomAttributeHelper.GetStatusCritRate(this.parentPlayer) + additionalCrit);
		}

		/// <summary>
		/// Example: a rate of 20 with no pity succeeds on a roll of 1–20 (20%); after a miss the
		/// pity becomes 2, so the next roll needs 22 or less. A rate below 1 never rolls and builds
		/// no pity.
		/// </summary>
		public bool ShouldCrit()
		{
			if (!this.CritAllowed())
			{
				return false;
			}
			float critRate = this.CalculateFinalCritRate();
			if (critRate >= 1f)
			{
				// The int overload of Random.Range excludes its upper bound, so the roll is 1 to
				// 100 inclusive.
				if (UnityEngine.Random.Range(1, 101) <= critRate + this.safetyCritHit)
				{
					this.safetyCritHit = 0f;
					return true;
				}
				else
				{
					this.safetyCritHit += critRate * 0.1f;
				}
			}
			return false;
		}

		/// <summary>
		/// Any active status registered as a crit canceler blocks crits entirely; only the
		/// dictionary keys are checked, and the stored values are ignored here.
		/// </summary>
		public bool CritAllowed()
		{
			foreach (KeyValuePair<string, float> keyValuePair in CustomAttributeHelper.StatusCritCancelers)
			{
				string key = keyValuePair.Key;
				if (key != null)
				{
					if (this.parentPlayer.StatusEffectMngr.HasStatusEffect(key))
					{
						return false;
					}
				}
			}
			return true;
		}
		#endregion

		#region CritHealMethods
		public void ManualCritHealStore(string modID, float value)
		{
			if (CustomAttributeComponent.ManualCritHeal.ContainsKey(modID))
			{
				CustomAttributeComponent.ManualCritHeal.Remove(modID);
			}
			CustomAttributeComponent.ManualCritHeal.Add(modID, value);
		}

		public float GetManualCritHeal()
		{
			float total = 0f;
			foreach (KeyValuePair<string, float> keyValuePair in CustomAttributeComponent.ManualCritHeal)
			{
				total += keyValuePair.Value;
			}
			return total;
		}

		public float CalculateFinalCritHealRate(float additionalCritHeal = 0f)
		{
			if (!this.parentPlayer.IsLocalPlayer)
			{
				return 0f;
			}
			return 0f + (this.GetManualCritHeal() + CustomAttributeHelper.GetPassiveCritHeal(this.parentPlayer) + CustomAttributeHelper.GetStatusCritHeal(this.parentPlayer) + additionalCritHeal);
		}

		/// <summary>
		/// Follows the same pity scheme as ShouldCrit, but without a canceler check. When smallHeal
		/// is set the rate is halved first: 10 becomes 5, and 1.5 becomes 0.75, which falls below
		/// the 1 threshold and never rolls.
		/// </summary>
		public bool ShouldCritHeal(bool smallHeal = false)
		{
			float critHealRate = this.CalculateFinalCritHealRate();
			if (smallHeal)
			{
				critHealRate *= 0.5f;
			}
			if (critHealRate >= 1f)
			{
				if (UnityEngine.Random.Range(1, 101) <= critHealRate + this.safetyCritHeal)
				{
					this.safetyCritHeal = 0f;
					return true;
				}
				else
				{
					this.safetyCritHeal += critHealRate * 0.1f;
				}
			}
			return false;
		}
		#endregion

		#region CritScalingMethods
		public void ManualCritScalingStore(string modID, float value)
		{
			if (CustomAttributeComponent.ManualCritScaling.ContainsKey(modID))
			{
				CustomAttributeComponent.ManualCritScaling.Remove(modID);
			}
			CustomAttributeComponent.ManualCritScaling.Add(modID, value);
		}

		public float GetManualCritScaling()
		{
			float total = 0f;
			foreach (KeyValuePair<string, float> keyValuePair in CustomAttributeComponent.ManualCritScaling)
			{
				total += keyValuePair.Value;
			}
			return total;
		}

		/// <summary>
		/// Returns a multiplier, not a percentage. With the base of 50 and no bonuses it is (50 +
		/// 0) / 100 + 1 = 1.5; a 10-point bonus gives 1.6. Non-local characters get 0.
		/// </summary>
		public float CalculateFinalScalingCrit(float extraScalingCrit = 0f)
		{
			if (!this.parentPlayer.IsLocalPlayer)
			{
				return 0f;
			}
			return (CustomAttributeManager.BaseCritScaling + (this.GetManualCritScaling() + CustomAttributeHelper.GetPassiveCritScaling(this.parentPlayer) + CustomAttributeHelper.GetStatusCritScaling(this.parentPlayer) + extraScalingCrit)) / 100f + 1f;
		}

		/// <summary>
		/// Used for both damage crits and crit heals. Example: 40 × 1.5 = 60, rounded to two
		/// decimals.
		/// </summary>
		public float ProcessCriticalScaling(float amount)
		{
			return CustomAttributeHelper.Rounder(amount * this.CalculateFinalScalingCrit());
		}
		#endregion

		#region AvoidanceMethods
		public void ManualAvoidanceStore(string modID, float value)
		{
			if (CustomAttributeComponent.ManualAvoidance.ContainsKey(modID))
			{
				CustomAttributeComponent.ManualAvoidance.Remove(modID);
			}
			CustomAttributeComponent.ManualAvoidance.Add(modID, value);
		}

		public float GetManualAvoidance()
		{
			float total = 0f;
			foreach (KeyValuePair<string, float> keyValuePair in CustomAttributeComponent.ManualAvoidance)
			{
				total += keyValuePair.Value;
			}
			return total;
		}

		public float CalculateFinalAvoidance(float additionalAvoidance = 0f)
		{
			if (!this.parentPlayer.IsLocalPlayer)
			{
				return 0f;
			}
			return 0f + (this.GetManualAvoidance() + CustomAttributeHelper.GetPassiveAvoidance(this.parentPlayer) + CustomAttributeHelper.GetStatusAvoidance(this.parentPlayer) + additionalAvoidance);
		}

		/// <summary>
		/// Follows the same roll and pity rules as ShouldCrit, with StatusAvoidCancelers as the
		/// blocking list.
		/// </summary>
		public bool ShouldAvoid()
		{
			if (!this.AvoidAllowed())
			{
				return false;
			}
			float avoidance = this.CalculateFinalAvoidance();
			if (avoidance >= 1f)
			{
				if (UnityEngine.Random.Range(1, 101) <= avoidance + this.safetyAvoidance)
				{
					this.safetyAvoidance = 0f;
					return true;
				}
				else
				{
					this.safetyAvoidance += avoidance * 0.1f;
				}
			}
			return false;
		}

		public bool AvoidAllowed()
		{
			foreach (KeyValuePair<string, float> keyValuePair in CustomAttributeHelper.StatusAvoidCancelers)
			{
				string key = keyValuePair.Key;
				if (key != null)
				{
					if (this.parentPlayer.StatusEffectMngr.HasStatusEffect(key))
					{
						return false;
					}
				}
			}
			return true;
		}
		#endregion

		#region LeechMethods
		public void ManualLeechStore(string modID, float value)
		{
			if (CustomAttributeComponent.ManualLeech.ContainsKey(modID))
			{
				CustomAttributeComponent.ManualLeech.Remove(modID);
			}
			CustomAttributeComponent.ManualLeech.Add(modID, value);
		}

		public float GetManualLeech()
		{
			float total = 0f;
			foreach (KeyValuePair<string, float> keyValuePair in CustomAttributeComponent.ManualLeech)
			{
				total += keyValuePair.Value;
			}
			return total;
		}

		public float CalculateFinalLeech(float additionalLeech = 0f)
		{
			if (!this.parentPlayer.IsLocalPlayer)
			{
				return 0f;
			}
			return 0f + (this.GetManualLeech() + CustomAttributeHelper.GetPassiveLeech(this.parentPlayer) + CustomAttributeHelper.GetStatusLeech(this.parentPlayer) + additionalLeech);
		}

		/// <summary>
		/// Example: a leech of 5 on 80 total damage restores 4. It goes to whichever pool is
		/// proportionally lower, stamina or mana. Ties, and characters with no mana, go to stamina.
		/// A leech of 0 or less does nothing.
		/// </summary>
		public void DoLeech(float totalDamage)
		{
			float leech = this.CalculateFinalLeech();
			if (leech <= 0f)
			{
				return;
			}
			float amount = CustomAttributeHelper.Rounder(leech / 100f * totalDamage);
			float staminaRatio = this.parentPlayer.Stats.CurrentStamina / this.parentPlayer.Stats.ActiveMaxStamina;
			float manaRatio = this.parentPlayer.Stats.CurrentMana / this.parentPlayer.Stats.ActiveMaxMana;
			if (staminaRatio <= manaRatio || this.parentPlayer.Mana <= 0f)
			{
				this.parentPlayer.CharacterUI.ShowInfoNotification("Leech " + amount.ToString() + " to Stam");
				this.parentPlayer.Stats.AffectStamina(amount);
				return;
			}
			// Reached only when the stamina branch was skipped, which means mana is positive and
			// its ratio is the lower one.
			if (this.parentPlayer.Mana > 0f && manaRatio < staminaRatio)
			{
				this.parentPlayer.CharacterUI.ShowInfoNotification("Leech " + amount.ToString() + " to Mana");
				// The amount is passed as the second argument of RestaureMana, alongside an array
				// of three default tags.
				this.parentPlayer.Stats.RestaureMana(new Tag[3], amount);
			}
		}
		#endregion

		#region SelfCritMethods
		/// <summary>
		/// Has no manual registry, so only passives, statuses and the extra argument feed this
		/// rate.
		/// </summary>
		public float CalculateFinalSelfCrit(float additionalSelfCrit = 0f)
		{
			if (!this.parentPlayer.IsLocalPlayer)
			{
				return 0f;
			}
			return 0f + (CustomAttributeHelper.GetPassiveSelfCrit(this.parentPlayer) + CustomAttributeHelper.GetStatusSelfCrit(this.parentPlayer) + additionalSelfCrit);
		}

		/// <summary>
		/// Unlike the other rolls, this one has no pity accumulator and no canceler list: each call
		/// is an independent roll at the summed rate.
		/// </summary>
		public bool ShouldSelfCritFromAI()
		{
			float selfCritRate = this.CalculateFinalSelfCrit();
			return selfCritRate >= 1f && UnityEngine.Random.Range(1, 101) <= selfCritRate;
		}

		/// <summary>
		/// Uses the global AIcritScaling rather than CalculateFinalScalingCrit, so player bonuses
		/// don't change it. Example: at 50, 30 damage becomes 45.
		/// </summary>
		public float ProcessSelfCritical(float amount)
		{
			float multiplier = CustomAttributeManager.AIcritScaling / 100f + 1f;
			return CustomAttributeHelper.Rounder(amount * multiplier);
		}
		#endregion
	}

	/// <summary>
	/// Static registries for skill-based and status-based contributions, plus the sum functions the
	/// component calls. The Store methods use Dictionary.Add, so registering the same ID twice
	/// throws ArgumentException.
	/// </summary>
	public static class CustomAttributeHelper
	{
		public static float Rounder(float amount)
		{
			// Math.Round on a double to two decimals, e.g. 12.3456 becomes 12.35.
			return (float)Math.Round(amount, 2);
		}

		#region CritRate
		/// <summary>
		/// Keys are skill item IDs; a value counts only while the player has learned that skill.
		/// </summary>
		public static Dictionary<int, float> PassivesCritRate = new Dictionary<int, float>();

		/// <summary>
		/// Keys are status effect identifiers; each value is a per-level amount.
		/// </summary>
		public static Dictionary<string, float> StatusCritRate = new Dictionary<string, float>();

		public static Dictionary<string, float> StatusCritCancelers = new Dictionary<string, float>();

		public static void PassiveCritRateStore(int skillID, float value)
		{
			PassivesCritRate.Add(skillID, value);
		}

		/// <summary>
		/// Sums the values of every registered skill the character has learned, for example 3 + 2
		/// when both are learned. It returns 0 when nothing is registered.
		/// </summary>
		public static float GetPassiveCritRate(Character player)
		{
			if (PassivesCritRate.Count <= 0)
			{
				return 0f;
			}
			float total = 0f;
			foreach (KeyValuePair<int, float> keyValuePair in CustomAttributeHelper.PassivesCritRate)
			{
				if (player.Inventory.SkillKnowledge.IsItemLearned(keyValuePair.Key))
				{
					total += keyValuePair.Value;
				}
			}
			return total;
		}

		public static void StatusCritRateStore(string skillID, float value)
		{
			StatusCritRate.Add(skillID, value);
		}

		/// <summary>
		/// Each active status adds its level times its registered value. Example: a value of 5 at
		/// level 3 adds 15. Inactive statuses add nothing.
		/// </summary>
		public static float GetStatusCritRate(Character player)
		{
			if (StatusCritRate.Count <= 0)
			{
				return 0f;
			}
			float total = 0f;
			foreach (KeyValuePair<string, float> keyValuePair in CustomAttributeHelper.StatusCritRate)
			{
				string key = keyValuePair.Key;
				if (key != null)
				{
					if (player.StatusEffectMngr.HasStatusEffect(key))
					{
						total += player.StatusEffectMngr.GetStatusLevel(key) * keyValuePair.Value;
					}
				}
			}
			return total;
		}

		/// <summary>
		/// The value defaults to 0 because cancel checks look only at whether the key exists.
		/// </summary>
		public static void StatusCritCancelerStore(string skillID, float value = 0f)
		{
			StatusCritCancelers.Add(skillID, value);
		}
		#endregion

		#region CritHeal
		public static Dictionary<int, float> PassivesCritHeal = new Dictionary<int, float>();

		public static Dictionary<string, float> StatusCritHeal = new Dictionary<string, float>();

		public static void PassiveCritHealStore(int skillID, float value)
		{
			PassivesCritHeal.Add(skillID, value);
		}

		public static float GetPassiveCritHeal(Character player)
		{
			if (PassivesCritHeal.Count <= 0)
			{
				return 0f;
			}
			float total = 0f;
			foreach (KeyValuePair<int, float> keyValuePair in CustomAttributeHelper.PassivesCritHeal)
			{
				if (player.Inventory.SkillKnowledge.IsItemLearned(keyValuePair.Key))
				{
					total += keyValuePair.Value;
				}
			}
			return total;
		}

		public static void StatusCritHealStore(string skillID, float value)
		{
			StatusCritHeal.Add(skillID, value);
		}

		public static float GetStatusCritHeal(Character player)
		{
			if (StatusCritHeal.Count <= 0)
			{
				return 0f;
			}
			float total = 0f;
			foreach (KeyValuePair<string, float> keyValuePair in CustomAttributeHelper.StatusCritHeal)
			{
				string key = keyValuePair.Key;
				if (key != null)
				{
					if (player.StatusEffectMngr.HasStatusEffect(key))
					{
						total += player.StatusEffectMngr.GetStatusLevel(key) * keyValuePair.Value;
					}
				}
			}
			return total;
		}
		#endregion

		#region CritScaling
		public static Dictionary<int, float> PassivesCritScaling = new Dictionary<int, float>();

		public static Dictionary<string, float> StatusCritScaling = new Dictionary<string, float>();

		public static void PassiveCritScalingStore(int skillID, float value)
		{
			PassivesCritScaling.Add(skillID, value);
		}

		public static float GetPassiveCritScaling(Character player)
		{
			if (PassivesCritScaling.Count <= 0)
			{
				return 0f;
			}
			float total = 0f;
			foreach (KeyValuePair<int, float> keyValuePair in CustomAttributeHelper.PassivesCritScaling)
			{
				if (player.Inventory.SkillKnowledge.IsItemLearned(keyValuePair.Key))
				{
					total += keyValuePair.Value;
				}
			}
			return total;
		}

		public static void StatusCritScalingStore(string skillID, float value)
		{
			StatusCritScaling.Add(skillID, value);
		}

		public static float GetStatusCritScaling(Character player)
		{
			if (StatusCritScaling.Count <= 0)
			{
				return 0f;
			}
			float total = 0f;
			foreach (KeyValuePair<string, float> keyValuePair in CustomAttributeHelper.StatusCritScaling)
			{
				string key = keyValuePair.Key;
				if (key != null)
				{
					if (player.StatusEffectMngr.HasStatusEffect(key))
					{
						total += player.StatusEffectMngr.GetStatusLevel(key) * keyValuePair.Value;
					}
				}
			}
			return total;
		}
		#endregion

		#region Avoidance
		public static Dictionary<int, float> PassivesAvoidance = new Dictionary<int, float>();

		public static Dictionary<string, float> StatusAvoidance = new Dictionary<string, float>();

		public static Dictionary<string, float> StatusAvoidCancelers = new Dictionary<string, float>();

		public static void PassiveAvoidanceStore(int skillID, float value)
		{
			PassivesAvoidance.Add(skillID, value);
		}

		public static float GetPassiveAvoidance(Character player)
		{
			if (PassivesAvoidance.Count <= 0)
			{
				return 0f;
			}
			float total = 0f;
			foreach (KeyValuePair<int, float> keyValuePair in CustomAttributeHelper.PassivesAvoidance)
			{
				if (player.Inventory.SkillKnowledge.IsItemLearned(keyValuePair.Key))
				{
					total += keyValuePair.Value;
				}
			}
			return total;
		}

		public static void StatusAvoidanceStore(string skillID, float value)
		{
			StatusAvoidance.Add(skillID, value);
		}

		public static float GetStatusAvoidance(Character player)
		{
			if (StatusAvoidance.Count <= 0)
			{
				return 0f;
			}
			float total = 0f;
			foreach (KeyValuePair<string, float> keyValuePair in CustomAttributeHelper.StatusAvoidance)
			{
				string key = keyValuePair.Key;
				if (key != null)
				{
					if (player.StatusEffectMngr.HasStatusEffect(key))
					{
						total += player.StatusEffectMngr.GetStatusLevel(key) * keyValuePair.Value;
					}
				}
			}
			return total;
		}

		public static void StatusAvoidCancelerStore(string skillID, float value = 0f)
		{
			StatusAvoidCancelers.Add(skillID, value);
		}
		#endregion

		#region Leech
		public static Dictionary<int, float> PassivesLeech = new Dictionary<int, float>();

		public static Dictionary<string, float> StatusLeech = new Dictionary<string, float>();

		public static void PassiveLeechStore(int skillID, float value)
		{
			PassivesLeech.Add(skillID, value);
		}

		public static float GetPassiveLeech(Character player)
		{
			if (PassivesLeech.Count <= 0)
			{
				return 0f;
			}
			float total = 0f;
			foreach (KeyValuePair<int, float> keyValuePair in CustomAttributeHelper.PassivesLeech)
			{
				if (player.Inventory.SkillKnowledge.IsItemLearned(keyValuePair.Key))
				{
					total += keyValuePair.Value;
				}
			}
			return total;
		}

		public static void StatusLeechStore(string skillID, float value)
		{
			StatusLeech.Add(skillID, value);
		}

		public static float GetStatusLeech(Character player)
		{
			if (StatusLeech.Count <= 0)
			{
				return 0f;
			}
			float total = 0f;
			foreach (KeyValuePair<string, float> keyValuePair in CustomAttributeHelper.StatusLeech)
			{
				string key = keyValuePair.Key;
				if (key != null)
				{
					if (player.StatusEffectMngr.HasStatusEffect(key))
					{
						total += player.StatusEffectMngr.GetStatusLevel(key) * keyValuePair.Value;
					}
				}
			}
			return total;
		}
		#endregion

		#region SelfCrit
		public static Dictionary<int, float> PassivesSelfCrit = new Dictionary<int, float>();

		public static Dictionary<string, float> StatusSelfCrit = new Dictionary<string, float>();

		public static void PassiveSelfCritStore(int skillID, float value)
		{
			PassivesSelfCrit.Add(skillID, value);
		}

		public static float GetPassiveSelfCrit(Character player)
		{
			if (PassivesSelfCrit.Count <= 0)
			{
				return 0f;
			}
			float total = 0f;
			foreach (KeyValuePair<int, float> keyValuePair in CustomAttributeHelper.PassivesSelfCrit)
			{
				if (player.Inventory.SkillKnowledge.IsItemLearned(keyValuePair.Key))
				{
					total += keyValuePair.Value;
				}
			}
			return total;
		}

		public static void StatusSelfCritStore(string skillID, float value)
		{
			StatusSelfCrit.Add(skillID, value);
		}

		public static float GetStatusSelfCrit(Character player)
		{
			if (StatusSelfCrit.Count <= 0)
			{
				return 0f;
			}
			float total = 0f;
			foreach (KeyValuePair<string, float> keyValuePair in CustomAttributeHelper.StatusSelfCrit)
			{
				string key = keyValuePair.Key;
				if (key != null)
				{
					if (player.StatusEffectMngr.HasStatusEffect(key))
					{
						total += player.StatusEffectMngr.GetStatusLevel(key) * keyValuePair.Value;
					}
				}
			}
			return total;
		}
		#endregion
	}

	/// <summary>
	/// Holds the two global crit multipliers and the Harmony prefixes that apply rolled effects to
	/// incoming hits and heals.
	/// </summary>
	public static class CustomAttributeManager
	{
		/// <summary>
		/// Percentage added on top of 100% for player crits and crit heals, before any bonuses.
		/// </summary>
		public static float BaseCritScaling = 50f;

		/// <summary>
		/// Percentage added on top of 100% when an AI's hit on the local player self-crits.
		/// </summary>
		public static float AIcritScaling = 50f;

		/// <summary>
		/// The full parameter list picks one specific ReceiveHit overload, and the prefix signature
		/// must match these types in order.
		/// </summary>
		[HarmonyPatch(typeof(Character), "ReceiveHit", new Type[]
		{
			typeof(UnityEngine.Object),
			typeof(DamageList),
			typeof(UnityEngine.Vector3),
			typeof(UnityEngine.Vector3),
			typeof(float),
			typeof(float),
			typeof(Character),
			typeof(float),
			typeof(bool)
		})]
		public class Character_ReceiveHit
		{
			// Runs before the game applies the hit. The prefix rewrites _damage entries, or clears
			// them and zeroes _knockBack by reference, so the game applies the changed values.
			[HarmonyPrefix]
			public static void Prefix(Character __instance, UnityEngine.Object _damageSource, ref DamageList _damage, UnityEngine.Vector3 _hitDir, UnityEngine.Vector3 _hitPoint, float _angle, float _angleDir, Character _dealerChar, ref float _knockBack, bool _hitInventory)
			{
				if (_dealerChar == null || __instance == null)
				{
					return;
				}
				// Null unless the hit came from a status effect.
				StatusEffect statusEffect = _damageSource as StatusEffect;
				// This branch covers the local player hitting an AI, where outgoing crits and
				// leech apply. Status-effect damage returns before both the crit and the leech.
				if (_dealerChar.IsLocalPlayer && __instance.IsAI)
				{
					CustomAttributeComponent component = _dealerChar.GetComponent<CustomAttributeComponent>();
					if (component == null)
					{
						UnityEngine.Debug.LogError("Hit AttComponent Null!");
						return;
					}
					if (statusEffect != null)
					{
						return;
					}
					if (component.ShouldCrit())
					{
						foreach (DamageType damageType in _damage.List)
						{
							// Looks each entry up by its type so the scaled value is written back
							// into the DamageList itself. Only positive damage is scaled.
							int index = _damage.IndexOf(damageType.Type);
							if (_damage[index] != null && _damage[index].Damage > 0f)
							{
								_damage[index].Damage = component.ProcessCriticalScaling(_damage[index].Damage);
							}
						}
						_dealerChar.CharacterUI.ShowInfoNotification("CRIT! " + ((int)_damage.TotalDamage).ToString());
						TextDisplayManager.RegisterAttEvent(__instance.CenterPosition + new Vector3(0f, 0.4f, 0f), "CRIT!", Color.red);
						CustomAttributesBase.Instance.OnCharacterCritEvent?.Invoke(_dealerChar, __instance, _damage.TotalDamage);
					}
					// Runs whether or not the hit crit, and uses the post-crit total, so a crit
					// also raises the amount leeched.
					component.DoLeech(_damage.TotalDamage);
					return;
				}
				// This branch covers an AI hitting the local player. Avoidance is rolled first;
				// only if it fails is self-crit rolled, so a hit is never both avoided and
				// crushed.
				if (__instance.IsLocalPlayer && _dealerChar.IsAI)
				{
					CustomAttributeComponent component = __instance.GetComponent<CustomAttributeComponent>();
					if (component == null)
					{
						UnityEngine.Debug.LogError("Hit AttComponent Null!");
						return;
					}
					if (component.ShouldAvoid())
					{
						__instance.CharacterUI.ShowInfoNotification("Miss! " + _damage.TotalDamage.ToString());
						// Fired before Clear, so listeners receive the damage that would have
						// landed.
						CustomAttributesBase.Instance.OnCharacterAvoidEvent?.Invoke(__instance, _dealerChar, _damage.TotalDamage);
						// Emptying the list and zeroing knockback turns the hit into a no-op for
						// the game's own handling.
						_damage.Clear();
						_knockBack = 0f;
						TextDisplayManager.RegisterAttEvent(__instance.CenterPosition + new Vector3(0f, 0.4f, 0f), "Miss!", Color.gray);
						return;
					}
					if (component.ShouldSelfCritFromAI())
					{
						foreach (DamageType damageType in _damage.List)
						{
							int index = _damage.IndexOf(damageType.Type);
							if (_damage[index] != null && _damage[index].Damage > 0f)
							{
								_damage[index].Damage = component.ProcessSelfCritical(_damage[index].Damage);
							}
						}
						__instance.CharacterUI.ShowInfoNotification("Crushd!: " + ((int)_damage.TotalDamage).ToString());
						TextDisplayManager.RegisterAttEvent(__instance.CenterPosition + new Vector3(0f, 0.4f, 0f), "Crush!", Color.yellow);
						CustomAttributesBase.Instance.OnCharacterSelfCritFromAI?.Invoke(__instance, _dealerChar, _damage.TotalDamage);
					}
				}
			}
		}

		/// <summary>
		/// Prefix on health changes; only positive amounts, which are heals, for the local player
		/// can crit.
		/// </summary>
		[HarmonyPatch(typeof(CharacterStats), "AffectHealth")]
		public class CharacterStats_AffectHealth
		{
			[HarmonyPrefix]
			public static void Prefix(CharacterStats __instance, ref float _quantity)
			{
				if (_quantity <= 0f || __instance == null)
				{
					return;
				}
				if (!__instance.m_character.IsLocalPlayer)
				{
					return;
				}
				CustomAttributeComponent component = __instance.m_character.GetComponent<CustomAttributeComponent>();
				if (component == null)
				{
					UnityEngine.Debug.LogError("AffectHealth AttComponent Null!");
					return;
				}
				bool critHeal;
				// Heals under 5 points roll at half the crit-heal rate, so frequent small ticks
				// crit less often.
				if (_quantity < 5f)
				{
					critHeal = component.ShouldCritHeal(true);
				}
				else
				{
					critHeal = component.ShouldCritHeal(false);
				}
				if (critHeal)
				{
					// Crit heals reuse the damage crit multiplier. Example: at 1.5, a heal of 20
					// becomes 30.
					float critQuantity = component.ProcessCriticalScaling(_quantity);
					// Listeners receive the heal amount from before scaling; the scaled value is
					// then written back through the ref parameter.
					CustomAttributesBase.Instance.OnCharacterCritHealEvent?.Invoke(__instance.m_character, _quantity);
					_quantity = critQuantity;
					__instance.m_character.CharacterUI.ShowInfoNotification("CritHeal! " + critQuantity.ToString());
				}
			}
		}
	}

	/// <summary>
	/// Plugin entry point. It also holds the events that the patches raise and the singleton they
	/// reach through Instance.
	/// </summary>
	[BepInPlugin(GUID, NAME, VERSION)]
	public class CustomAttributesBase : BaseUnityPlugin
	{
		/// <summary>
		/// Also used as the Harmony instance ID in Awake.
		/// </summary>
		public const string GUID = "jalrivan.customattributes";

		public const string NAME = "Custom Attributes";

		public const string VERSION = "1.0.0";

		internal static BepInEx.Logging.ManualLogSource Log;

		public static ConfigEntry<bool> ExampleConfig;

		/// <summary>
		/// Set in Awake; the patches dereference it when raising events, so hits before plugin load
		/// would fail there.
		/// </summary>
		public static CustomAttributesBase Instance;

		/// <summary>
		/// Receives the attacker, the target and the post-crit total damage.
		/// </summary>
		public Action<Character, Character, float> OnCharacterCritEvent;

		public Action<Character, float> OnCharacterCritHealEvent;

		/// <summary>
		/// Receives the avoiding player, the attacker and the damage that was cancelled.
		/// </summary>
		public Action<Character, Character, float> OnCharacterAvoidEvent;

		public Action<Character, Character, float> OnCharacterSelfCritFromAI;

		/// <summary>
		/// Gives every Character a component, including AI and remote players. Their Calculate
		/// methods return 0 because they are not the local player.
		/// </summary>
		[HarmonyPatch(typeof(Character), "Awake")]
		public class CharacterAwakePatch
		{
			private static void Postfix(Character __instance)
			{
				if (__instance != null)
				{
					__instance.gameObject.AddComponent<CustomAttributeComponent>();
				}
			}
		}

		/// <summary>
		/// Instance is set before PatchAll so the patched methods can raise events. The canvas is
		/// built in Init before any label can be registered.
		/// </summary>
		internal void Awake()
		{
			CustomAttributesBase.Log = base.Logger;
			CustomAttributesBase.Log.LogMessage(NAME + " " + VERSION + " Loaded");
			CustomAttributesBase.Instance = this;
			new Harmony(GUID).PatchAll();
			TextDisplayManager.Init();
		}

		/// <summary>
		/// Drives label movement and expiry once per frame.
		/// </summary>
		internal void Update()
		{
			TextDisplayManager.Update();
		}
	}

	/// <summary>
	/// One floating label: the world point where it started, when it appeared, and one Text per
	/// split-screen slot.
	/// </summary>
	public class TextInfo
	{
		public TextInfo(Vector3 pos)
		{
			this.hitPos = pos;
			this.hitTime = Time.time;
		}
		public Vector3 hitPos;
		public float hitTime;
		/// <summary>
		/// Starts as two nulls; RegisterAttEvent replaces it with borrowed Texts.
		/// </summary>
		public Text[] refTexts = new Text[2];
	}

	/// <summary>
	/// Pools and positions floating combat labels on a single overlay canvas, with one Text per
	/// event for each of up to two local players.
	/// </summary>
	public class TextDisplayManager
	{
		/// <summary>
		/// Live labels; Update removes each one once it is older than 1.5 seconds.
		/// </summary>
		private static readonly List<TextInfo> AttEvent = new List<TextInfo>();
		/// <summary>
		/// Index 0 holds Texts for split-screen slot 0 and index 1 for slot 1. Texts return to the
		/// pool matching the slot they were borrowed for.
		/// </summary>
		private static readonly List<Text>[] TextPools = new List<Text>[]
		{
			new List<Text>(),
			new List<Text>()
		};

		private static Canvas Canvas;

		private static Font DefaultFont;

		/// <summary>
		/// Always borrows two Texts, one per possible split-screen slot, whatever the current
		/// player count.
		/// </summary>
		public static void RegisterAttEvent(Vector3 position, string attEventText, Color attEventColor)
		{
			TextInfo textInfo = new TextInfo(position);
			AttEvent.Add(textInfo);
			textInfo.refTexts = BorrowOrCreateTexts(attEventText, attEventColor);
		}

		/// <summary>
		/// Must run before BorrowOrCreateTexts, which parents new Texts to this canvas.
		/// DontDestroyOnLoad keeps the canvas and its pooled Texts across scene loads.
		/// </summary>
		internal static void Init()
		{
			GameObject gameObject = new GameObject("CustomAttCanvas");
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
			Canvas = gameObject.AddComponent<Canvas>();
			Canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			// A high sorting order draws these labels above overlay canvases with lower orders.
			Canvas.sortingOrder = 999;
			Canvas.referencePixelsPerUnit = 100f;
			CanvasScaler canvasScaler = gameObject.AddComponent<CanvasScaler>();
			canvasScaler.referenceResolution = new Vector2(1920f, 1080f);
			canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
			// First throws InvalidOperationException if no loaded font has this name fragment.
			DefaultFont = Resources.FindObjectsOfTypeAll<Font>().First((Font it) => it.name.Contains("Philosopher"));
		}

		/// <summary>
		/// Iterates backwards so RemoveAt does not shift entries that are still to be visited.
		/// </summary>
		internal static void Update()
		{
			for (int index = AttEvent.Count - 1; index >= 0; index--)
			{
				TextInfo textInfo = AttEvent[index];
				if (Time.time - textInfo.hitTime > 1.5f)
				{
					ReturnTexts(textInfo);
					AttEvent.RemoveAt(index);
				}
				else
				{
					// Only slots for active local players are updated; the LocalPlayers list is
					// indexed in step with refTexts.
					for (int i = 0; i < SplitScreenManager.Instance.LocalPlayerCount; i++)
					{
						Text text = textInfo.refTexts[i];
						SplitPlayer splitPlayer = SplitScreenManager.Instance.LocalPlayers[i];
						bool menuOpen;
						if (!MenuManager.Instance.IsMapDisplayed)
						{
							MenuPanel currentMenu = splitPlayer.AssignedCharacter.CharacterUI.GetCurrentMenu();
							menuOpen = (currentMenu != null && currentMenu.IsDisplayed);
						}
						else
						{
							menuOpen = true;
						}
						Camera cameraScript = splitPlayer.CameraScript;
						// A label is hidden while that player has the map or a menu open, or
						// stands more than 50 units from the hit.
						if (menuOpen || Vector3.Distance(splitPlayer.AssignedCharacter.transform.position, textInfo.hitPos) > 50f)
						{
							text.gameObject.SetActive(false);
						}
						else
						{
							// The label rises 0.5 world units per second; after 1 second it is 0.5
							// units above the hit point.
							Vector3 textPos = textInfo.hitPos + Vector3.up * (Time.time - textInfo.hitTime) * 0.5f;
							Vector3 screenPos = cameraScript.WorldToViewportPoint(textPos);
							if (IsScreenPosVisible(ref screenPos, i))
							{
								// In a screen-space overlay canvas a RectTransform's position is
								// in screen pixels, which IsScreenPosVisible has already
								// converted.
								text.transform.position = new Vector3(screenPos.x, screenPos.y, 0f);
								text.gameObject.SetActive(true);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Reuses the oldest pooled Text per slot when one is available. Otherwise it creates a
		/// 200×50 centred Text under the canvas.
		/// </summary>
		internal static Text[] BorrowOrCreateTexts(string attEventText, Color attColor)
		{
			Text[] texts = new Text[2];
			for (int i = 0; i < 2; i++)
			{
				List<Text> pool = TextPools[i];
				if (pool.Any())
				{
					Text text = pool.First();
					pool.RemoveAt(0);
					text.gameObject.SetActive(true);
					texts[i] = text;
					text.text = attEventText;
					text.color = attColor;
				}
				else
				{
					GameObject gameObject = new GameObject("Text");
					gameObject.transform.parent = Canvas.transform;
					RectTransform rectTransform = gameObject.AddComponent<RectTransform>();
					rectTransform.pivot = new Vector2(0.5f, 0.5f);
					rectTransform.anchorMin = rectTransform.pivot;
					rectTransform.anchorMax = rectTransform.pivot;
					rectTransform.sizeDelta = new Vector2(200f, 50f);
					Text text = gameObject.AddComponent<Text>();
					text.text = attEventText;
					text.font = DefaultFont;
					text.fontSize = 20;
					text.color = attColor;
					text.alignment = TextAnchor.MiddleCenter;
					texts[i] = text;
				}
			}
			return texts;
		}

		/// <summary>
		/// Deactivates both Texts and returns each to its slot's pool for the next event.
		/// </summary>
		internal static void ReturnTexts(TextInfo attEvent)
		{
			for (int i = 0; i < 2; i++)
			{
				Text text = attEvent.refTexts[i];
				text.gameObject.SetActive(false);
				TextPools[i].Add(text);
			}
		}

		/// <summary>
		/// Converts viewport coordinates (0–1) to pixels in place and reports whether the point is
		/// in front of the camera and inside the area for this slot. Example at 1920×1080 in split
		/// screen: slot 0 maps viewport y 0.5 to 270 + 540 = 810, within 540–1080, the upper half.
		/// Slot 1 is limited to 0–540.
		/// </summary>
		private static bool IsScreenPosVisible(ref Vector3 screenPos, int splitID)
		{
			float minY = 0f;
			float maxY = 1080f;
			screenPos.x *= Relative(1920f, false);
			if (SplitScreenManager.Instance.LocalPlayerCount == 1)
			{
				screenPos.y *= Relative(1080f, true);
				return screenPos.z > 0f && screenPos.x >= 0f && screenPos.x <= 1920f && screenPos.y >= minY && screenPos.y <= maxY;
			}
			screenPos.y *= Relative(540f, true);
			if (splitID == 0)
			{
				minY = Relative(540f, true);
				screenPos.y += minY;
				return screenPos.z > 0f && screenPos.x >= 0f && screenPos.x <= Relative(1920f, false) && screenPos.y >= minY && screenPos.y <= maxY;
			}
			maxY = Relative(540f, true);
			return screenPos.z > 0f && screenPos.x >= 0f && screenPos.x <= Relative(1920f, false) && screenPos.y >= minY && screenPos.y <= maxY;
		}

		/// <summary>
		/// Scales a 1920×1080 reference length to the current screen; the ×100 and ×0.01 cancel
		/// out. Example: on a 2560-wide screen, Relative(1920) = 1920 × 2560 / 1920 = 2560.
		/// </summary>
		public static float Relative(float offset, bool height = false)
		{
			return offset * (height ? Screen.height : Screen.width) * 100f / (height ? 1080 : 1920) * 0.01f;
		}
	}
}

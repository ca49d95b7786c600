/*
 * Runs a scripted fight that exercises the plug-in and prints what happens. Host.Start runs first
 * so Host.Plugin exists before the event handlers attach. Values are then registered for the
 * player, and hits are dealt through Host.Hit, with statuses changed between hits.
 * PlayerLoop.RunFrame advances Time.time and runs Update on active behaviours, so the floating
 * texts are listed after frames have run.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace CustomAttributes.Example
{
	public static class Program
	{
		public static void Main()
		{
			Host.Start();
			// The player stands at the origin with its camera at (0, 2, -6), and the AI bandit
			// stands 4 units ahead along +z.
			Character player = Host.Spawn("Player", true, new Vector3(0f, 0f, 0f));
			Character bandit = Host.Spawn("Bandit", false, new Vector3(0f, 0f, 4f));
			// Handlers attach before any hit so events raised by the hits below are printed.
			Host.Plugin.OnCharacterCritEvent += (Character dealer, Character target, float total) => Console.WriteLine("event: " + dealer.name + " crit " + target.name + " for " + total);
			Host.Plugin.OnCharacterAvoidEvent += (Character target, Character dealer, float total) => Console.WriteLine("event: " + target.name + " avoided " + total + " from " + dealer.name);
			Host.Plugin.OnCharacterSelfCritFromAI += (Character target, Character dealer, float total) => Console.WriteLine("event: " + dealer.name + " crushed " + target.name + " for " + total);
			Host.Plugin.OnCharacterCritHealEvent += (Character character, float quantity) => Console.WriteLine("event: " + character.name + " crit healed " + quantity);

			// Values registered as another mod would: per mod ID, per learned passive skill, per status and its level.
			CustomAttributeComponent attributes = player.GetComponent<CustomAttributeComponent>();
			attributes.ManualCritRateStore("example.mod", 100f);
			attributes.ManualLeechStore("example.mod", 10f);
			CustomAttributeHelper.PassiveCritHealStore(8205000, 100f);
			player.Inventory.SkillKnowledge.LearnedItems.Add(8205000);
			CustomAttributeHelper.StatusAvoidanceStore("Evasive", 50f);
			CustomAttributeHelper.StatusSelfCritStore("Rage", 50f);
			// Stamina starts at 40 so the value printed after the first hit shows any change from
			// it.
			player.Stats.CurrentStamina = 40f;

			Console.WriteLine("Player hits Bandit for 20");
			Host.Hit(player, bandit, 20f);
			Console.WriteLine("Bandit health " + bandit.Stats.CurrentHealth + ", player stamina " + player.Stats.CurrentStamina);
			PlayerLoop.RunFrame(0.5f);
			// Statuses maps a status name to its level; Remove below leaves only Rage active for
			// the next hit.
			player.StatusEffectMngr.Statuses["Evasive"] = 2;
			Console.WriteLine("Bandit hits Player for 15, player Evasive level 2");
			Host.Hit(bandit, player, 15f);
			Console.WriteLine("Player health " + player.Stats.CurrentHealth + ", knockback taken " + player.KnockBackReceived);
			player.StatusEffectMngr.Statuses.Remove("Evasive");
			player.StatusEffectMngr.Statuses["Rage"] = 2;
			Console.WriteLine("Bandit hits Player for 15, player Rage level 2");
			Host.Hit(bandit, player, 15f);
			Console.WriteLine("Player health " + player.Stats.CurrentHealth);
			Console.WriteLine("Player heals 10");
			player.Stats.AffectHealth(10f);
			Console.WriteLine("Player health " + player.Stats.CurrentHealth);

			PlayerLoop.RunFrame(0.5f);
			// With one local player only the first split-screen slot's texts are placed; the second slot's stay at (0, 0).
			Console.WriteLine("Floating texts shown at " + Time.time + " s:");
			foreach (Text text in Resources.FindObjectsOfTypeAll<Text>().Where((Text it) => it.gameObject.activeSelf && it.transform.position.x > 0f))
			{
				// The "0" format rounds to whole units, so 960.4 prints as 960.
				Console.WriteLine("  " + text.text + " at (" + text.transform.position.x.ToString("0") + ", " + text.transform.position.y.ToString("0") + ")");
			}
			PlayerLoop.RunFrame(1.5f);
			// At Time.time 2.5 this counts every active text, whatever its position.
			Console.WriteLine("Floating texts shown at " + Time.time + " s: " + Resources.FindObjectsOfTypeAll<Text>().Count((Text it) => it.gameObject.activeSelf));
		}
	}
}

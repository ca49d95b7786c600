using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using CustomAttributes.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CustomAttributes.Tests
{
	// Harmony's patches and the plug-in's registries are static: the plug-in is loaded once for the run, and each
	// test starts with empty registries, a new local player and an AI bandit in front of it.
	public abstract class PluginTest
	{
		/// <summary>
		/// Output written while the plug-in loaded, kept so a test can check the load message.
		/// </summary>
		protected static readonly string LoadLog;

		protected readonly Character player;

		protected readonly Character bandit;

		static PluginTest()
		{
			// Console output is only redirected for the load and then restored, so later tests
			// write to the real console.
			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut(log);
			Host.Start();
			Console.SetOut(console);
			PluginTest.LoadLog = log.ToString();
		}

		protected PluginTest()
		{
			// Every public static field of both classes must be a dictionary, or the cast here
			// throws and every test fails.
			foreach (FieldInfo field in typeof(CustomAttributeComponent).GetFields(BindingFlags.Public | BindingFlags.Static).Concat(typeof(CustomAttributeHelper).GetFields(BindingFlags.Public | BindingFlags.Static)))
			{
				((IDictionary)field.GetValue(null)).Clear();
			}
			// The previous test's players stay in the static list unless it is cleared here.
			SplitScreenManager.Instance.LocalPlayers.Clear();
			this.player = Host.Spawn("Player", true, new Vector3(0f, 0f, 0f));
			this.bandit = Host.Spawn("Bandit", false, new Vector3(0f, 0f, 4f));
		}

		protected CustomAttributeComponent Attributes => this.player.GetComponent<CustomAttributeComponent>();
	}

	public class LoadTests : PluginTest
	{
		[Fact]
		public void LoadingThePluginGivesEveryNewCharacterItsComponent()
		{
			Assert.Contains("[Message:Custom Attributes] Custom Attributes 1.0.0 Loaded", PluginTest.LoadLog);
			Assert.Same(Host.Plugin, CustomAttributesBase.Instance);
			Assert.Same(this.player, this.Attributes.parentPlayer);
			Assert.Contains(Resources.FindObjectsOfTypeAll<Canvas>(), (Canvas it) => it.name == "CustomAttCanvas");
		}
	}
}

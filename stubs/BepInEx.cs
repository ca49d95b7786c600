// Stand-in for BepInEx, the plug-in loader that runs inside the game and is not served: the plug-in attribute,
// the plug-in base class whose logger is made when the plug-in is created, and the config entry type.
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BepInPlugin : Attribute
	{
		public BepInPlugin(string guid, string name, string version)
		{
			this.Name = name;
		}

		public string Name { get; }
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		protected BaseUnityPlugin()
		{
			this.Logger = new Logging.ManualLogSource(this.GetType().GetCustomAttribute<BepInPlugin>().Name);
		}

		protected Logging.ManualLogSource Logger { get; }
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		private readonly string sourceName;

		public ManualLogSource(string sourceName)
		{
			this.sourceName = sourceName;
		}

		public void LogMessage(object data)
		{
			Console.WriteLine("[Message:" + this.sourceName + "] " + data);
		}
	}
}

namespace BepInEx.Configuration
{
	public sealed class ConfigEntry<T>
	{
	}
}

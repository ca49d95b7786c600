// Stand-in for the Unity engine (UnityEngine and UnityEngine.UI), the game's engine, which is not served.
// Only what Custom Attributes and its host's part call, doing plain work: objects and components, Awake and a
// player loop that runs Update each frame, a camera that projects along +z, and a 1920x1080 screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal static readonly List<Object> Live = new List<Object>();

		public string name;

		public Object()
		{
			Object.Live.Add(this);
		}

		// There are no scene loads here, so every object already lives on.
		public static void DontDestroyOnLoad(Object target)
		{
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform => this.gameObject.transform;

		public T GetComponent<T>() where T : Component
		{
			return this.gameObject.GetComponent<T>();
		}

		// Calls a message such as Awake or Update, public or not, as the engine does.
		internal void SendMessage(string methodName)
		{
			this.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
		}
	}

	public class MonoBehaviour : Component
	{
	}

	public sealed class GameObject : Object
	{
		private readonly List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			this.transform = this.AddComponent<Transform>();
		}

		public Transform transform { get; }

		public bool activeSelf { get; private set; } = true;

		public void SetActive(bool value)
		{
			this.activeSelf = value;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { name = this.name, gameObject = this };
			this.components.Add(component);
			component.SendMessage("Awake");
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			return this.components.OfType<T>().FirstOrDefault();
		}
	}

	public class Transform : Component
	{
		public Vector3 position;

		public Transform parent;
	}

	public class RectTransform : Transform
	{
		public Vector2 pivot;
		public Vector2 anchorMin;
		public Vector2 anchorMax;
		public Vector2 sizeDelta;
	}

	public static class PlayerLoop
	{
		// One frame: the clock moves on, then every live behaviour on an active object gets its Update.
		public static void RunFrame(float deltaTime)
		{
			Time.time += deltaTime;
			foreach (MonoBehaviour behaviour in Object.Live.OfType<MonoBehaviour>().Where((MonoBehaviour it) => it.gameObject.activeSelf).ToList())
			{
				behaviour.SendMessage("Update");
			}
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
	}

	public static class Screen
	{
		public static int width => 1920;

		public static int height => 1080;
	}

	public static class Resources
	{
		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			return Object.Live.OfType<T>().ToArray();
		}
	}

	public static class Random
	{
		public static int Range(int minInclusive, int maxExclusive)
		{
			return System.Random.Shared.Next(minInclusive, maxExclusive);
		}
	}

	public static class Debug
	{
		public static void LogError(object message)
		{
			Console.Error.WriteLine(message);
		}
	}

	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 up => new Vector3(0f, 1f, 0f);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

		public static float Distance(Vector3 a, Vector3 b)
		{
			return (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;

		public Color(float r, float g, float b)
		{
			this.r = r;
			this.g = g;
			this.b = b;
		}

		public static Color red => new Color(1f, 0f, 0f);

		public static Color gray => new Color(0.5f, 0.5f, 0.5f);

		public static Color yellow => new Color(1f, 1f, 0f);
	}

	public class Camera : MonoBehaviour
	{
		// Viewport point of a world position for a camera with a 60° field of view that looks along +z:
		// (0, 0) bottom left, (1, 1) top right, z the depth.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			float x = position.x - this.transform.position.x;
			float y = position.y - this.transform.position.y;
			float z = position.z - this.transform.position.z;
			float height = 2f * z * (float)Math.Tan(Math.PI / 6.0);
			return new Vector3(0.5f + x / (height * Screen.width / Screen.height), 0.5f + y / height, z);
		}
	}

	public class Canvas : MonoBehaviour
	{
		public RenderMode renderMode;
		public int sortingOrder;
		public float referencePixelsPerUnit;
	}

	public enum RenderMode
	{
		ScreenSpaceOverlay
	}

	public class Font : Object
	{
	}

	public enum TextAnchor
	{
		MiddleCenter
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DisallowMultipleComponent : Attribute
	{
	}
}

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text;
		public Font font;
		public int fontSize;
		public Color color;
		public TextAnchor alignment;
	}

	public class CanvasScaler : MonoBehaviour
	{
		public enum ScreenMatchMode
		{
			Expand
		}

		public Vector2 referenceResolution;
		public ScreenMatchMode screenMatchMode;
	}
}

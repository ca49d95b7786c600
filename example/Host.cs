// The host's part, which the game and BepInEx play around the plug-in: the game's managers and font, the plug-in
// loaded as BepInEx's chainloader does, characters spawned and hits dealt as the game deals them.
using UnityEngine;

namespace CustomAttributes.Example
{
	public static class Host
	{
		public static CustomAttributesBase Plugin { get; private set; }

		public static void Start()
		{
			new GameObject("MenuManager").AddComponent<MenuManager>();
			new GameObject("SplitScreenManager").AddComponent<SplitScreenManager>();
			new Font { name = "Philosopher-Regular" };
			Host.Plugin = new GameObject("BepInEx_Manager").AddComponent<CustomAttributesBase>();
		}

		// The local player comes with the camera that split screen follows it with.
		public static Character Spawn(string name, bool localPlayer, Vector3 position)
		{
			Character character = new GameObject(name).AddComponent<Character>();
			character.transform.position = position;
			character.IsLocalPlayer = localPlayer;
			character.IsAI = !localPlayer;
			if (localPlayer)
			{
				Camera camera = new GameObject(name + " Camera").AddComponent<Camera>();
				camera.transform.position = position + new Vector3(0f, 2f, -6f);
				SplitScreenManager.Instance.LocalPlayers.Add(new SplitPlayer { AssignedCharacter = character, CameraScript = camera });
			}
			return character;
		}

		public static void Hit(Character dealer, Character target, float damage, Object damageSource = null)
		{
			DamageList damageList = new DamageList(new DamageType(DamageType.Types.Physical, damage));
			target.ReceiveHit(damageSource ?? dealer, damageList, Vector3.up, target.CenterPosition, 0f, 0f, dealer, 10f, false);
		}
	}
}

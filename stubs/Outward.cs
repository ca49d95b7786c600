// Stand-in for the game Outward's own types that Custom Attributes reads and patches; the game is the host and is not served.
// Characters with their stats, learned skills, statuses with levels, damage and UI as plain data; the methods that the
// plug-in patches with Harmony are never inlined, so the patches always run.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
	public bool IsLocalPlayer { get; set; }

	public bool IsAI { get; set; }

	public CharacterStats Stats { get; private set; }

	public StatusEffectManager StatusEffectMngr { get; } = new StatusEffectManager();

	public CharacterInventory Inventory { get; } = new CharacterInventory();

	public CharacterUI CharacterUI { get; } = new CharacterUI();

	public float KnockBackReceived { get; private set; }

	public Vector3 CenterPosition => this.transform.position + Vector3.up;

	public float Mana => this.Stats.ActiveMaxMana;

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void Awake()
	{
		this.Stats = new CharacterStats { m_character = this };
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ReceiveHit(Object _damageSource, DamageList _damage, Vector3 _hitDir, Vector3 _hitPoint, float _angle, float _angleDir, Character _dealerChar, float _knockBack, bool _hitInventory)
	{
		this.Stats.AffectHealth(-_damage.TotalDamage);
		this.KnockBackReceived += _knockBack;
	}
}

public class CharacterStats
{
	public Character m_character;
	public float CurrentHealth = 100f;
	public float ActiveMaxHealth = 100f;
	public float CurrentStamina = 100f;
	public float ActiveMaxStamina = 100f;
	public float CurrentMana = 100f;
	public float ActiveMaxMana = 100f;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void AffectHealth(float _quantity)
	{
		this.CurrentHealth = System.Math.Min(this.CurrentHealth + _quantity, this.ActiveMaxHealth);
	}

	public void AffectStamina(float _quantity)
	{
		this.CurrentStamina = System.Math.Min(this.CurrentStamina + _quantity, this.ActiveMaxStamina);
	}

	public void RestaureMana(Tag[] _tags, float _amount)
	{
		this.CurrentMana = System.Math.Min(this.CurrentMana + _amount, this.ActiveMaxMana);
	}
}

public class CharacterInventory
{
	public CharacterKnowledge SkillKnowledge = new CharacterKnowledge();
}

public class CharacterKnowledge
{
	public List<int> LearnedItems = new List<int>();

	public bool IsItemLearned(int _itemID)
	{
		return this.LearnedItems.Contains(_itemID);
	}
}

public class StatusEffectManager
{
	// The statuses the character has, by identifier, with their levels.
	public Dictionary<string, int> Statuses = new Dictionary<string, int>();

	public bool HasStatusEffect(string _statusIdentifier)
	{
		return this.Statuses.ContainsKey(_statusIdentifier);
	}

	public int GetStatusLevel(string _statusIdentifier)
	{
		return this.Statuses.TryGetValue(_statusIdentifier, out int level) ? level : 0;
	}
}

public class StatusEffect : MonoBehaviour
{
}

public struct Tag
{
}

public class DamageType
{
	public enum Types
	{
		Physical,
		Fire
	}

	public Types Type;
	public float Damage;

	public DamageType(Types _type, float _damage)
	{
		this.Type = _type;
		this.Damage = _damage;
	}
}

public class DamageList
{
	public DamageList(params DamageType[] _damages)
	{
		this.List = new List<DamageType>(_damages);
	}

	public List<DamageType> List { get; }

	public DamageType this[int _index] => this.List[_index];

	public float TotalDamage => this.List.Sum((DamageType it) => it.Damage);

	public int IndexOf(DamageType.Types _type)
	{
		return this.List.FindIndex((DamageType it) => it.Type == _type);
	}

	public void Clear()
	{
		this.List.Clear();
	}
}

public class CharacterUI
{
	public List<string> Notifications = new List<string>();

	public MenuPanel CurrentMenu;

	public void ShowInfoNotification(string _text)
	{
		this.Notifications.Add(_text);
		System.Console.WriteLine("[Notification] " + _text);
	}

	public MenuPanel GetCurrentMenu()
	{
		return this.CurrentMenu;
	}
}

public class MenuPanel
{
	public bool IsDisplayed;
}

public class MenuManager : MonoBehaviour
{
	public static MenuManager Instance;

	public bool IsMapDisplayed;

	private void Awake()
	{
		MenuManager.Instance = this;
	}
}

public class SplitScreenManager : MonoBehaviour
{
	public static SplitScreenManager Instance;

	public List<SplitPlayer> LocalPlayers = new List<SplitPlayer>();

	public int LocalPlayerCount => this.LocalPlayers.Count;

	private void Awake()
	{
		SplitScreenManager.Instance = this;
	}
}

public class SplitPlayer
{
	public Character AssignedCharacter;
	public Camera CameraScript;
}

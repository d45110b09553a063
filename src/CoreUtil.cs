using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Shared helpers: index wrapping, shuffling, reflection, geometry and physics queries, the platform
/// checks, and Events, which turns player slots into platform user ids for the global Events class.
/// </summary>
public static class CoreUtil
{
	public static RuntimePlatform platform { get { return Application.platform; } }

	public static bool isConsole
	{
		get
		{
			return Application.platform == RuntimePlatform.XboxOne || Application.platform == RuntimePlatform.PS4 || Application.platform == RuntimePlatform.Switch;
		}
	}

	/// <summary>
	/// Wraps value into 0..count-1, also for negative values: Loop(-1, 4) is 3, Loop(5, 4) is 1.
	/// </summary>
	public static int Loop(int value, int count)
	{
		if (count <= 0)
			return 0;
		int result = value % count;
		return result < 0 ? result + count : result;
	}

	/// <summary>
	/// Wraps value into min..max, both included: Loop(-1, 0, 3) is 3, Loop(4, 0, 3) is 0.
	/// </summary>
	public static int Loop(int value, int min, int max)
	{
		return min + Loop(value - min, max - min + 1);
	}

	/// <summary>
	/// Fisher-Yates shuffle in place, drawn from UnityEngine.Random so a seeded state gives the same
	/// order.
	/// </summary>
	public static void Shuffle<T>(List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	/// <summary>
	/// Parses value into the type of the named field and sets it. Returns false when the object is
	/// null or has no such field; a value that does not parse throws.
	/// </summary>
	public static bool SetFieldValue(object obj, string field, string value)
	{
		if (obj == null)
			return false;

		FieldInfo info = obj.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		if (info == null)
			return false;

		Type type = info.FieldType;
		object parsed;
		if (type == typeof(string))
			parsed = value;
		else if (type.IsEnum)
			parsed = Enum.Parse(type, value, true);
		else if (type == typeof(bool))
			parsed = bool.Parse(value);
		else
			parsed = Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);

		info.SetValue(obj, parsed);
		return true;
	}

	static readonly string[] romanNumerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
	static readonly int[] romanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };

	/// <summary>
	/// 4 gives "IV", 14 gives "XIV". Zero and negative numbers give an empty string.
	/// </summary>
	public static string IntToRoman(int number)
	{
		string result = "";
		for (int i = 0; i < romanValues.Length; i++)
		{
			while (number >= romanValues[i])
			{
				result += romanNumerals[i];
				number -= romanValues[i];
			}
		}
		return result;
	}

	/// <summary>
	/// Reflects vector on the line with the given normal, which must be normalized.
	/// </summary>
	public static Vector2 Reflect(Vector2 vector, Vector2 normal)
	{
		return vector - 2f * Vector2.Dot(vector, normal) * normal;
	}

	/// <summary>
	/// 1 at zero distance falling to 0 at the edge, measured on squared distances: half the range
	/// gives 0.75.
	/// </summary>
	public static float SqrDistance01Inv(Vector3 delta, float sqrDistance)
	{
		return 1f - Mathf.Clamp01(delta.sqrMagnitude / sqrDistance);
	}

	/// <summary>
	/// True when point lies to the left of the line from a to b, looking from a towards b.
	/// </summary>
	public static bool IsLeftOfLine(Vector2 a, Vector2 b, Vector2 point)
	{
		return ((b.x - a.x) * (point.y - a.y) - (b.y - a.y) * (point.x - a.x)) > 0f;
	}

	/// <summary>
	/// Colliders within maxRange and no nearer than minRange whose bearing on the XZ plane lies
	/// within half the spread of angle. An angle of a points along (cos a, 0, -sin a), which is a
	/// yaw of a + 90. The hits are packed at the front of results and their count returned.
	/// </summary>
	public static int OverlapCone(Collider[] results, Vector3 position, float maxRange, float minRange, float angle, float spread, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
	{
		int count = Physics.OverlapSphereNonAlloc(position, maxRange, results, layerMask, queryTriggerInteraction);
		int hits = 0;
		for (int i = 0; i < count; i++)
		{
			Collider col = results[i];
			Vector3 closest = col.ClosestPointOnBounds(position);
			Vector3 toClosest = closest - position;
			toClosest.y = 0f;
			if (toClosest.sqrMagnitude < minRange * minRange)
				continue;

			Vector3 toCenter = col.bounds.center - position;
			float bearing = Mathf.Atan2(-toCenter.z, toCenter.x) * Mathf.Rad2Deg;
			if (Mathf.Abs(Mathf.DeltaAngle(bearing, angle)) > spread * 0.5f)
				continue;

			results[hits++] = col;
		}
		return hits;
	}

	/// <summary>
	/// Counts what stands between from and to, swept with a sphere of the given radius against the
	/// damage layers. A shield dome in the way gives -1 when shields block explosions entirely.
	/// </summary>
	public static int CountBlockingObjects(Vector3 from, Vector3 to, float radius)
	{
		Vector3 delta = to - from;
		float distance = delta.magnitude - radius;
		if (distance <= 0f)
			return 0;

		WeaponDatabase weaponDatabase = WeaponDatabase.Instance;
		RaycastHit[] hits = Physics.SphereCastAll(from, radius, delta.normalized, distance, weaponDatabase.damageLayerMask, QueryTriggerInteraction.Collide);
		int count = 0;
		for (int i = 0; i < hits.Length; i++)
		{
			if (weaponDatabase.explosionDamageShieldBlock && hits[i].collider.GetComponent<ShieldDome>() != null)
				return -1;
			count++;
		}
		return count;
	}

	public static class Reflection
	{
		static Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		/// <summary>
		/// The public instance fields of a type, looked up once per type.
		/// </summary>
		public static FieldInfo[] GetFields(Type type)
		{
			FieldInfo[] fields;
			if (!fieldCache.TryGetValue(type, out fields))
			{
				fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
				fieldCache.Add(type, fields);
			}
			return fields;
		}

		public static bool IsEnum(object value)
		{
			return value != null && value.GetType().IsEnum;
		}
	}

	public static class Util
	{
	}

	/// <summary>
	/// Game events by player slot. A null slot stands for the main user. Each call is handed on to
	/// the global Events class or the AchievementManager with the slot's user id.
	/// </summary>
	public static class Events
	{
		static int GetUserId(PlayerSlot slot)
		{
			return slot != null ? slot.GetUserId() : PlayersManager.mainUserId;
		}

		/// <summary>
		/// The player's own weapon, ability, ricochet or other damage becomes its Self counterpart;
		/// every other source stays as it is.
		/// </summary>
		public static DamageSource GetSelfDamageSource(DamageSource damageSource)
		{
			switch (damageSource)
			{
				case DamageSource.PlayerWeapon: return DamageSource.SelfWeapon;
				case DamageSource.PlayerAbility: return DamageSource.SelfAbility;
				case DamageSource.PlayerRicochet: return DamageSource.SelfRicochet;
				case DamageSource.PlayerOther: return DamageSource.SelfOther;
				default: return damageSource;
			}
		}

		public static void SendLevelStart(string saveId, int levelId, int levelType, int chapterId, int difficulty, int numberOfPlayers, string chapterName, bool sameParts)
		{
			global::Events.SendLevelStart(PlayersManager.mainUserId, saveId, levelId, levelType, chapterId, chapterName, difficulty, numberOfPlayers, sameParts);
		}

		public static void SendLevelEnd(string saveId, LevelType levelType, int chapterId, int difficulty, int numberOfPlayers, EventsLevelResult result)
		{
			global::Events.SendLevelEnd(PlayersManager.mainUserId, saveId, levelType, chapterId, difficulty, numberOfPlayers, result);
		}

		public static void SendLevelUp(PlayerSlot slot, int level)
		{
			global::Events.SendLevelUp(GetUserId(slot), level);
		}

		public static void SendDeath(PlayerSlot slot, DamageSource killedBy, string killedWith, int difficulty)
		{
			global::Events.SendPlayerDeath(GetUserId(slot), killedBy, killedWith, difficulty);
		}

		public static void SendKill(PlayerSlot slot, int enemyType, string enemyId, DamageSource killedWithType, string killedWith, int numOfKills, int numOfRicochets)
		{
			global::Events.SendEnemyKilled(GetUserId(slot), enemyType, enemyId, killedWithType, killedWith, numOfKills, numOfRicochets);
		}

		public static void SendAbilityTreeFull(PlayerSlot slot, string treeName)
		{
			global::Events.SendAbilityTreeFull(GetUserId(slot), treeName);
		}

		public static void SendProgress(float completionPercent)
		{
			global::Events.SendGameProgress(PlayersManager.mainUserId, completionPercent);
		}

		public static void SendAchievementUnlocked(string achievementId, PlayerSlot slot = null)
		{
			PlatformSupport.AchievementManager.UnlockAchievement(GetUserId(slot), achievementId);
		}
	}
}

// Stand-in for the Steamworks.NET library: Steam is a sign-in service and is not rebuilt; stats and
// achievements are kept in memory, every change is logged as "Steam: ...", and the callbacks are
// queued and handed to the Callback<T> objects by SteamAPI.RunCallbacks.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public enum EResult
	{
		k_EResultNone = 0,
		k_EResultOK = 1,
		k_EResultFail = 2,
		k_EResultNoConnection = 3,
		k_EResultInvalidParam = 8,
		k_EResultFileNotFound = 9,
		k_EResultBusy = 10,
		k_EResultTimeout = 16,
		k_EResultInvalidSteamID = 19
	}

	public struct AppId_t : IEquatable<AppId_t>
	{
		public static readonly AppId_t Invalid = new AppId_t(0);
		public uint m_AppId;

		public AppId_t(uint value) { m_AppId = value; }

		public static explicit operator AppId_t(uint value) { return new AppId_t(value); }
		public static explicit operator uint(AppId_t that) { return that.m_AppId; }
		public static bool operator ==(AppId_t x, AppId_t y) { return x.m_AppId == y.m_AppId; }
		public static bool operator !=(AppId_t x, AppId_t y) { return !(x == y); }
		public bool Equals(AppId_t other) { return m_AppId == other.m_AppId; }
		public override bool Equals(object other) { return other is AppId_t && Equals((AppId_t)other); }
		public override int GetHashCode() { return m_AppId.GetHashCode(); }
		public override string ToString() { return m_AppId.ToString(); }
	}

	public struct CSteamID : IEquatable<CSteamID>
	{
		public ulong m_SteamID;

		public CSteamID(ulong id) { m_SteamID = id; }

		public static explicit operator CSteamID(ulong value) { return new CSteamID(value); }
		public static explicit operator ulong(CSteamID that) { return that.m_SteamID; }
		public static bool operator ==(CSteamID x, CSteamID y) { return x.m_SteamID == y.m_SteamID; }
		public static bool operator !=(CSteamID x, CSteamID y) { return !(x == y); }
		public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
		public override bool Equals(object other) { return other is CSteamID && Equals((CSteamID)other); }
		public override int GetHashCode() { return m_SteamID.GetHashCode(); }
		public override string ToString() { return m_SteamID.ToString(); }
	}

	// A game's id; for a plain app it is the app id.
	public struct CGameID : IEquatable<CGameID>
	{
		public ulong m_GameID;

		public CGameID(ulong id) { m_GameID = id; }
		public CGameID(AppId_t appId) { m_GameID = appId.m_AppId & 0xFFFFFFu; }

		public AppId_t AppID() { return new AppId_t((uint)(m_GameID & 0xFFFFFFu)); }

		public static explicit operator CGameID(ulong value) { return new CGameID(value); }
		public static explicit operator ulong(CGameID that) { return that.m_GameID; }
		public static bool operator ==(CGameID x, CGameID y) { return x.m_GameID == y.m_GameID; }
		public static bool operator !=(CGameID x, CGameID y) { return !(x == y); }
		public bool Equals(CGameID other) { return m_GameID == other.m_GameID; }
		public override bool Equals(object other) { return other is CGameID && Equals((CGameID)other); }
		public override int GetHashCode() { return m_GameID.GetHashCode(); }
		public override string ToString() { return m_GameID.ToString(); }
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
		public CSteamID m_steamIDUser;
	}

	public struct UserStatsStored_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		public bool m_bGroupAchievement;
		public string m_rgchAchievementName;
		public uint m_nCurProgress;
		public uint m_nMaxProgress;
	}

	public static class SteamAPI
	{
		static readonly List<Action> s_queue = new List<Action>();

		public static bool Init() { Console.WriteLine("Steam: Init"); return true; }
		public static void Shutdown() { Console.WriteLine("Steam: Shutdown"); }
		public static bool IsSteamRunning() { return true; }
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID) { return false; }

		// Hands the queued callbacks to the Callback<T> objects of their type, oldest first.
		public static void RunCallbacks()
		{
			Action[] due = s_queue.ToArray();
			s_queue.Clear();
			foreach (Action deliver in due) deliver();
		}

		internal static void Queue<T>(T data) { s_queue.Add(() => Callback<T>.Dispatch(data)); }
		internal static void ClearQueue() { s_queue.Clear(); }
	}

	public sealed class Callback<T> : IDisposable
	{
		public delegate void DispatchDelegate(T param);

		static readonly List<Callback<T>> s_registered = new List<Callback<T>>();
		DispatchDelegate m_Func;

		public Callback(DispatchDelegate func) { Register(func); }

		public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(func); }

		public void Register(DispatchDelegate func)
		{
			m_Func = func;
			if (!s_registered.Contains(this)) s_registered.Add(this);
		}

		public void Unregister() { s_registered.Remove(this); }

		public void Dispose() { Unregister(); }

		internal static void Dispatch(T data)
		{
			foreach (Callback<T> callback in s_registered.ToArray())
				if (callback.m_Func != null) callback.m_Func(data);
		}

		internal static void UnregisterAll() { s_registered.Clear(); }
	}

	public static class SteamUtils
	{
		// The stand-in runs as Steam's test app.
		public static AppId_t GetAppID() { return new AppId_t(480); }
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() { return new CSteamID(76561197960265729UL); }
	}

	public static class SteamUserStats
	{
		static readonly Dictionary<string, int> s_int_stats = new Dictionary<string, int>();
		static readonly Dictionary<string, float> s_float_stats = new Dictionary<string, float>();
		static readonly HashSet<string> s_achieved = new HashSet<string>();
		static readonly List<string> s_unstored = new List<string>();

		static ulong GameID { get { return (ulong)new CGameID(SteamUtils.GetAppID()); } }

		/// <summary>Forgets every stat, achievement and queued or registered callback: a fresh Steam for a test.</summary>
		public static void ResetStandIn()
		{
			s_int_stats.Clear();
			s_float_stats.Clear();
			s_achieved.Clear();
			s_unstored.Clear();
			SteamAPI.ClearQueue();
			Callback<UserStatsReceived_t>.UnregisterAll();
			Callback<UserStatsStored_t>.UnregisterAll();
			Callback<UserAchievementStored_t>.UnregisterAll();
		}

		public static bool RequestCurrentStats()
		{
			Console.WriteLine("Steam: RequestCurrentStats");
			SteamAPI.Queue(new UserStatsReceived_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK, m_steamIDUser = SteamUser.GetSteamID() });
			return true;
		}

		public static bool GetStat(string pchName, out int pData)
		{
			s_int_stats.TryGetValue(pchName, out pData);
			return true;
		}

		public static bool GetStat(string pchName, out float pData)
		{
			s_float_stats.TryGetValue(pchName, out pData);
			return true;
		}

		public static bool SetStat(string pchName, int nData)
		{
			s_int_stats[pchName] = nData;
			Console.WriteLine("Steam: SetStat " + pchName + " = " + nData);
			return true;
		}

		public static bool SetStat(string pchName, float fData)
		{
			s_float_stats[pchName] = fData;
			Console.WriteLine("Steam: SetStat " + pchName + " = " + fData);
			return true;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			pbAchieved = s_achieved.Contains(pchName);
			return true;
		}

		public static bool SetAchievement(string pchName)
		{
			Console.WriteLine("Steam: SetAchievement " + pchName);
			if (s_achieved.Add(pchName)) s_unstored.Add(pchName);
			return true;
		}

		public static bool ClearAchievement(string pchName)
		{
			Console.WriteLine("Steam: ClearAchievement " + pchName);
			s_achieved.Remove(pchName);
			s_unstored.Remove(pchName);
			return true;
		}

		// As Steam, false once the achievement is unlocked or the progress is complete; otherwise a
		// UserAchievementStored_t with the progress is queued.
		public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
		{
			Console.WriteLine("Steam: IndicateAchievementProgress " + pchName + " " + nCurProgress + "/" + nMaxProgress);
			if (s_achieved.Contains(pchName) || nCurProgress >= nMaxProgress) return false;
			SteamAPI.Queue(new UserAchievementStored_t { m_nGameID = GameID, m_rgchAchievementName = pchName, m_nCurProgress = nCurProgress, m_nMaxProgress = nMaxProgress });
			return true;
		}

		// Queues a UserStatsStored_t, then a UserAchievementStored_t for each achievement unlocked since the last store.
		public static bool StoreStats()
		{
			Console.WriteLine("Steam: StoreStats");
			SteamAPI.Queue(new UserStatsStored_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
			foreach (string name in s_unstored)
				SteamAPI.Queue(new UserAchievementStored_t { m_nGameID = GameID, m_rgchAchievementName = name });
			s_unstored.Clear();
			return true;
		}

		public static bool ResetAllStats(bool bAchievementsToo)
		{
			Console.WriteLine("Steam: ResetAllStats" + (bAchievementsToo ? " and achievements" : ""));
			s_int_stats.Clear();
			s_float_stats.Clear();
			if (bAchievementsToo) { s_achieved.Clear(); s_unstored.Clear(); }
			return true;
		}

		// "name" gives the API name back, "hidden" gives "0", any other key an empty text.
		public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
		{
			switch (pchKey)
			{
				case "name": return pchName;
				case "hidden": return "0";
				default: return string.Empty;
			}
		}
	}
}

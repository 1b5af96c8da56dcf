// Stand-in for the Steamworks.NET library: Steam is a sign-in service and is not rebuilt; stats and
// achievements are kept in memory, every change is logged as "Steam: ...", and the callbacks are
// queued and handed to the Callback<T> objects by SteamAPI.RunCallbacks.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public enum EResult
	{
		k_EResultOK = 1,
		k_EResultFail = 2
	}

	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t(uint value) { m_AppId = value; }
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserStatsStored_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		public string m_rgchAchievementName;
		public uint m_nCurProgress;
		public uint m_nMaxProgress;
	}

	public static class SteamAPI
	{
		static readonly List<Action> s_queue = new List<Action>();

		public static bool Init() { Console.WriteLine("Steam: Init"); return true; }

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

	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		static readonly List<Callback<T>> s_registered = new List<Callback<T>>();
		DispatchDelegate m_Func;

		public static Callback<T> Create(DispatchDelegate func)
		{
			var callback = new Callback<T> { m_Func = func };
			s_registered.Add(callback);
			return callback;
		}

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

	public static class SteamUserStats
	{
		static readonly Dictionary<string, int> s_int_stats = new Dictionary<string, int>();
		static readonly HashSet<string> s_achieved = new HashSet<string>();
		static readonly List<string> s_unstored = new List<string>();

		static ulong GameID { get { return SteamUtils.GetAppID().m_AppId; } }

		/// <summary>Forgets every stat, achievement and queued or registered callback: a fresh Steam for a test.</summary>
		public static void ResetStandIn()
		{
			s_int_stats.Clear();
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
			SteamAPI.Queue(new UserStatsReceived_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
			return true;
		}

		public static bool GetStat(string pchName, out int pData)
		{
			s_int_stats.TryGetValue(pchName, out pData);
			return true;
		}

		public static bool SetStat(string pchName, int nData)
		{
			s_int_stats[pchName] = nData;
			Console.WriteLine("Steam: SetStat " + pchName + " = " + nData);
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
			if (bAchievementsToo) { s_achieved.Clear(); s_unstored.Clear(); }
			return true;
		}
	}
}

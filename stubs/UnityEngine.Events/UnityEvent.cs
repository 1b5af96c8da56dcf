// Stand-in for the Unity engine's UnityEvent (UnityEngine.Events): listeners added at run time and
// "persistent" calls, as a scene wires them, that Instantiate carries over to the copies.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// A call wired as the scene would: a method found by name on the target when the event fires,
	// given the object argument if the call has one, else the event's own argument.
	[Serializable]
	public class PersistentCall
	{
		public UnityEngine.Object target;
		public string methodName;
		public UnityEngine.Object objectArgument;
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		[NonSerialized] List<Delegate> m_Calls = new List<Delegate>();

		public void AddPersistentListener(UnityEngine.Object target, string methodName) { AddPersistent(new PersistentCall { target = target, methodName = methodName }); }
		public void AddPersistentListener(UnityEngine.Object target, string methodName, UnityEngine.Object argument) { AddPersistent(new PersistentCall { target = target, methodName = methodName, objectArgument = argument }); }

		void AddPersistent(PersistentCall call) { m_PersistentCalls.Add(call); }

		internal void AddCall(Delegate call) { m_Calls.Add(call); }
		internal void RemoveCall(Delegate call) { m_Calls.RemoveAll(d => d.Equals(call)); }
		internal Delegate[] RuntimeCalls() { return m_Calls.ToArray(); }

		// Persistent calls run first; a destroyed or missing target is skipped.
		internal void InvokePersistent(Type eventArgType, object eventArg)
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray())
			{
				if (call == null || !call.target || string.IsNullOrEmpty(call.methodName)) continue;
				Type want = eventArgType;
				object arg = eventArg;
				if (call.objectArgument != null)
				{
					want = call.objectArgument.GetType();
					arg = call.objectArgument;
				}
				MethodInfo m = FindMethod(call.target.GetType(), call.methodName, want);
				if (m == null)
				{
					Debug.LogWarning("UnityEvent: no method " + call.methodName + " on " + call.target);
					continue;
				}
				try { m.Invoke(call.target, m.GetParameters().Length == 1 ? new[] { arg } : null); }
				catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw(); }
			}
		}

		// A method of that name, public or not, taking the argument if there is one, else taking nothing.
		static MethodInfo FindMethod(Type type, string name, Type argType)
		{
			MethodInfo none = null;
			for (Type t = type; t != null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethod) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && argType != null && ps[0].ParameterType.IsAssignableFrom(argType)) return m;
					if (ps.Length == 0 && none == null) none = m;
				}
			return none;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }

		public void Invoke()
		{
			InvokePersistent(null, null);
			foreach (Delegate d in RuntimeCalls()) ((UnityAction)d)();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

		public void Invoke(T0 arg0)
		{
			InvokePersistent(typeof(T0), arg0);
			foreach (Delegate d in RuntimeCalls()) ((UnityAction<T0>)d)(arg0);
		}
	}
}

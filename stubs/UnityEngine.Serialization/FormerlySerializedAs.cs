// Stand-in for the Unity engine's UnityEngine.Serialization: the attribute naming a field's former
// name; it changes nothing here.
using System;

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute
	{
		readonly string m_old_name;
		public FormerlySerializedAsAttribute(string oldName) { m_old_name = oldName; }
		public string oldName { get { return m_old_name; } }
	}
}

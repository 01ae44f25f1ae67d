// Stand-in for UnityEngine.Events: UnityAction and UnityEvent hold their listeners and call them in order.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase { }

	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		/// <summary>
		/// Calls only listeners added at runtime; Unity's Invoke also calls persistent ones set in
		/// the inspector.
		/// </summary>
		public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
	}
}

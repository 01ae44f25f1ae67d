// Stand-in for UnityEngine.Animator: there is no state machine and nothing animates; the parameters the code sets
// are recorded so that a test can read them (every trigger in order, the last value of each integer).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		public readonly List<string> triggers = new List<string>();
		public readonly Dictionary<string, int> integers = new Dictionary<string, int>();

		public void SetTrigger(string name) { triggers.Add(name); }
		public void SetBool(string name, bool value) { }
		public void SetInteger(string name, int value) { integers[name] = value; }
	}
}

// Stand-in for UnityEngine's Android bridge (AndroidJavaObject, AndroidJavaClass). There is no Java VM: an object
// is a description (its class and the calls made on it), a call that returns an object answers a new description,
// other results are empty (0, null: no installed packages, no values), and a call that returns nothing, such as
// startActivity, is logged with what it was given, so a share logs what it would have opened.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		readonly string className;
		readonly List<string> calls = new List<string>();

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className + (args.Length > 0 ? "(" + Describe(args) + ")" : "");
		}

		public override string ToString()
		{
			return calls.Count == 0 ? className : className + " {" + string.Join("; ", calls) + "}";
		}

		static string Describe(object[] args)
		{
			return string.Join(", ", args.Select(a => a == null ? "null" : a is string s ? "\"" + s + "\"" : a.ToString()));
		}

		string Record(string method, object[] args)
		{
			string call = method + "(" + Describe(args) + ")";
			calls.Add(call);
			return call;
		}

		static T Result<T>(string description)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(description);
			return default(T);
		}

		public void Call(string methodName, params object[] args)
		{
			Debug.Log("Android: " + className + "." + Record(methodName, args));
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Result<T>(className + "." + Record(methodName, args));
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Result<T>(className + "." + methodName + "(" + Describe(args) + ")");
		}

		public T Get<T>(string fieldName) { return Result<T>(className + "." + fieldName); }

		/// <summary>A static field answers its qualified name (a string field) or a description of it.</summary>
		public T GetStatic<T>(string fieldName)
		{
			string name = className + "." + fieldName;
			if (typeof(T) == typeof(string)) return (T)(object)name;
			return Result<T>(name);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}

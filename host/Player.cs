// The player's input routing: each line of standard input is one user command (tap, type, wait, call, back, show,
// quit: README.md says what each does).
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public class Player
	{
		/// <summary>Seconds of frames run after each command, so that what it started gets going.</summary>
		public float settle = 0.5f;

		public void Start(string scene)
		{
			Engine.SceneBuilder = Scenes.Build;
			Engine.Run(() =>
			{
				Scenes.Build(scene);
			});
			Engine.Wait(2f);
		}

		public void Quit() { Engine.Quit(); }

		/// <summary>Runs one command line; false when the user quits.</summary>
		public bool Execute(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) return true;
			Console.WriteLine("> " + line);
			string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			string verb = words[0].ToLowerInvariant();
			try
			{
				switch (verb)
				{
					case "quit": return false;
					case "wait": Engine.Wait(float.Parse(words[1], CultureInfo.InvariantCulture)); return true;
					case "show": Console.Write(Show()); return true;
					case "back": Input.Press(KeyCode.Escape); break;
					case "tap": Engine.Run(() => Tap(Object(words[1]))); break;
					case "type": Engine.Run(() => Object(words[1]).GetComponent<InputField>().Submit(words.Length > 2 ? words[2] : "")); break;
					case "call": Engine.Run(() => Call(Object(words[1]), words[2])); break;
					default: Console.WriteLine("unknown command: " + verb); return true;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("! " + e.Message);
				return true;
			}
			Engine.Wait(settle);
			return true;
		}

		/// <summary>The object at a path from a scene root, active or not; null if there is none. A part NAME[i]
		/// picks the i-th of the siblings that share that name, as `show` numbers them.</summary>
		public static GameObject Find(string path)
		{
			GameObject found = null;
			foreach (string part in path.Split('/'))
			{
				string name = part;
				int index = 0;
				if (part.EndsWith("]") && part.Contains("["))
				{
					name = part.Substring(0, part.LastIndexOf('['));
					index = int.Parse(part.Substring(name.Length + 1, part.Length - name.Length - 2));
				}
				var candidates = found == null ? Engine.Roots : found.transform.Cast<Transform>().Select(t => t.gameObject);
				found = candidates.Where(g => g.name == name).Skip(index).FirstOrDefault();
				if (found == null) return null;
			}
			return found;
		}

		static GameObject Object(string path)
		{
			var go = Find(path);
			if (go == null) throw new ArgumentException("no object at " + path);
			return go;
		}

		static void Tap(GameObject go)
		{
			var toggle = go.GetComponents<Toggle>().FirstOrDefault();
			if (toggle != null) { toggle.Press(); return; }
			// A pawn takes its click through its collider: none while the game has disabled it, as in Unity.
			if (go.GetComponents<BoxCollider>().Any(collider => !collider.enabled)) return;
			go.GetComponent<Button>().Press();
		}

		static void Call(GameObject go, string target)
		{
			string[] parts = target.Split(new[] { ' ' }, 2);
			string[] name = parts[0].Split('.');
			// GameObject.SetActive is what a scene's button often calls; any other name is a component's.
			object component = name[0] == "GameObject" ? go : go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == name[0]);
			if (component == null) throw new ArgumentException("no " + name[0] + " on " + go.name);
			var method = component.GetType().GetMethods().First(m => m.Name == name[1] && m.GetParameters().Length == (parts.Length > 1 ? 1 : 0));
			object[] args = null;
			if (parts.Length > 1)
			{
				var type = method.GetParameters()[0].ParameterType;
				args = new[] { type.IsEnum ? Enum.Parse(type, parts[1]) : Convert.ChangeType(parts[1], type, CultureInfo.InvariantCulture) };
			}
			method.Invoke(component, args);
		}

		/// <summary>The active objects under the scene roots that hold a Text or something to tap, with their paths.</summary>
		public static string Show()
		{
			var text = new StringBuilder();
			foreach (var root in Engine.Roots.Where(r => r.activeInHierarchy)) Show(root.transform, root.name, text);
			return text.ToString();
		}

		static void Show(Transform t, string path, StringBuilder text)
		{
			var go = t.gameObject;
			var parts = new StringBuilder();
			foreach (var label in go.GetComponents<Text>().Where(x => x.enabled && !string.IsNullOrEmpty(x.text))) parts.Append(" \"" + label.text + "\"");
			foreach (var field in go.GetComponents<InputField>()) parts.Append(" [input \"" + field.text + "\"]");
			foreach (var toggle in go.GetComponents<Toggle>()) parts.Append(toggle.isOn ? " [toggle on]" : " [toggle off]");
			foreach (var button in go.GetComponents<Button>()) parts.Append(button.interactable ? " [button]" : " [button, not interactable]");
			foreach (var animator in go.GetComponents<Animator>().Where(a => a.triggers.Count > 0)) parts.Append(" [animation " + animator.triggers.Last() + "]");
			if (parts.Length > 0) text.AppendLine(path + parts);
			var children = t.Cast<Transform>().ToList();
			foreach (var child in children)
			{
				if (!child.gameObject.activeSelf) continue;
				string name = child.gameObject.name;
				var same = children.Where(c => c.gameObject.name == name).ToList();
				Show(child, path + "/" + name + (same.Count > 1 ? "[" + same.IndexOf(child) + "]" : ""), text);
			}
		}
	}
}

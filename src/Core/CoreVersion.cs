/*
 * Exposes a fixed core version string through a static read-only property.
 */
using UnityEngine;

namespace Core
{
	public class CoreVersion : MonoBehaviour 
	{
		const string version = "4.0";

		public static string Version 
		{
			get {return version;}
		}
	}
}

/*
 * Singleton holding the player's state and country names, which keep their initial text until a
 * geo-IP XML lookup succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Core;
using UnityEngine;


namespace Core
{
	public class Location : Singleton<Location>
	{
		public string StateName = "Undeterminded";
		public string CountryName = "Undeterminded";
		public Location()
		{
		}

		public void GetGeographicalCoordinates()
		{
		}

		IEnumerator GetIPAddress()
		{

			WWW www = new WWW("http://freegeoip.net/xml/");
			yield return www;

			// On a request error the coroutine stops, leaving both names unchanged.
			if (www.error != null)
			{
				yield break;
			}
			XmlDocument response = new XmlDocument();
			response.LoadXml(www.text);

			// Paths are read from the document root, so the reply needs Response/RegionName and
			// Response/CountryName.
			StateName = response.SelectSingleNode("Response/RegionName").InnerText;
			CountryName = response.SelectSingleNode("Response/CountryName").InnerText;
		}


	}

}

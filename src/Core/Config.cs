using UnityEngine;
using UnityEngine.Purchasing;
using System;
using System.Collections.Generic;

using Core;

namespace Core
{
	public class Config
	{
		public Config ()
		{
		}

	
		public class AdManager
		{
			public const int version = 1;
			//Unity Ads > Project ID's
			public const string unityiOSGameID = "YOUR_UNITY_IOS_GAME_ID";
			public const string unityAndroidGameID = "YOUR_UNITY_ANDROID_GAME_ID";

			//Admob > Ad Unit Id's //Interstitials
			public const string googleiOSAdUnitID = "YOUR_ADMOB_IOS_AD_UNIT_ID";
			public const string googleAndroidAdUnitID = "YOUR_ADMOB_ANDROID_AD_UNIT_ID";
			
			//chartboost 
			public const string chartboostAndroidAdAppID = "YOUR_CHARTBOOST_ANDROID_APP_ID";
			public const string chartboostiOSdAdAppID = "YOUR_CHARTBOOST_IOS_APP_ID";

		

		}

		public class UserInfo
		{
			//Firebase link credentials
			public const string editorDatabaseURL = "https://game-database.example/";
		}

		public class FacebookManager
		{
			public const string appLinkURL = "https://app-link.example/share";
		}

		public class NativeShare
		{
			public const string screenshotName = "screenshot.png";
			public const string caption = "Check This Out!";
			public const string message = "Beat Me If You Can! https://app-link.example/share";
		}

		public class BuildManager
		{
			public const string keystoreName = "ludo.keystore";
			public const string keystorePass = "YOUR_KEYSTORE_PASSWORD";
			public const string keyaliasName = "ludo";
			public const string keyaliasPass = "YOUR_KEY_ALIAS_PASSWORD";
		}

		public class IAPManager
		{
			public static Dictionary<string,Core.IAPManager.CustomProduct> GetProducts()
			{
				Dictionary<string,Core.IAPManager.CustomProduct> products = new Dictionary<string, Core.IAPManager.CustomProduct>();
				// Each item is separated by ';' and holds nine comma-separated fields: name,
				// price, currency, quantity, sale quantity, description, store key, ProductType
				// and StoreCategory. Fewer fields throw IndexOutOfRangeException.
				string storeItemString = PlayerPrefs.GetString("IAP.StoreItemString",GameConfig.defaultStoreItems);
				string[] storeItems = storeItemString.Split(';');
				
				foreach(string currentStoreItem in storeItems)
                {
					string[] splitItem = currentStoreItem.Split(',');
					string name = splitItem[0];
					string displayPrice = splitItem[1];
					string currency = splitItem[2];
					int quantity = Convert.ToInt32(splitItem[3]);
                    int quantityOnSale = Convert.ToInt32(splitItem[4]);
                    string description = splitItem[5];
					string storeKey = splitItem[6];
					ProductType productType = (ProductType)Enum.Parse(typeof(ProductType),splitItem[7]);
                    GameConfig.StoreCategory storeCategory = (GameConfig.StoreCategory)Enum.Parse(typeof(GameConfig.StoreCategory), splitItem[8]);

                    // Prices and currencies fetched from the store replace the configured defaults
                    // when the store key matches.
                    if (Singleton<Core.IAPManager>.Instance.priceFromStore.Count > 0 && Singleton<Core.IAPManager>.Instance.priceFromStore.ContainsKey(splitItem[6]))
					{
						displayPrice = Singleton<Core.IAPManager>.Instance.priceFromStore[splitItem[6]];
					}
					if (Singleton<Core.IAPManager>.Instance.currencyFromStore.Count > 0 && Singleton<Core.IAPManager>.Instance.currencyFromStore.ContainsKey(splitItem[6]))
					{
                        currency = Singleton<Core.IAPManager>.Instance.currencyFromStore[splitItem[6]];
                    }

					// A duplicate store key makes Add throw.
					products.Add(storeKey,new Core.IAPManager.CustomProduct(storeKey,name,displayPrice,currency,quantity, quantityOnSale, description,productType,storeCategory));

				}

				return products;

			}
		}

		public class Multiplayer
		{
			public const string GAME_VERSION = "V3.0";
			public const int INTERNAL_VERSION = 3;

			public const int MINIMUM_PLAYERS = 2;		//Minimum number of players when a player starts a game
		
			public const float randomGameBackgroundTimeoutDuration = 10;		//Time for game state to get updated if player backgrounded for quick matches = 10
			public const float friendsGameBackgroundTimeoutDuration = 60;		//Time for game state to get updated if player backgrounded for friends matches = 60

			public static string generatedRoomNumber = string.Empty;			//To store the last created room number after every Host is clicked

			static RoomOptions roomOptions = new RoomOptions();					//Gets the room options for various game-play settings

			public static RoomOptions GetRoomOptions()
			{
				// The shared static options are reset on every call, so earlier changes made by
				// callers are overwritten.
				roomOptions.MaxPlayers = 2;
				roomOptions.PlayerTtl = 0;
				roomOptions.EmptyRoomTtl = 0;
		
				return roomOptions;
			}										//Defines room properties to be applied when creating a game

            public static string GenerateRoomName()
			{
				// Gives a six-digit number, 100000 to 999999. For example, a four-player Blitz
				// room becomes "B123456F".
				generatedRoomNumber = UnityEngine.Random.Range(100000,1000000).ToString();

				if (Core.Multiplayer.Instance.NoOfPlayers == Core.Multiplayer.NoOfPlayersGame.Three)
					generatedRoomNumber = generatedRoomNumber + "T";				//3 player room indications
				else if (Core.Multiplayer.Instance.NoOfPlayers == Core.Multiplayer.NoOfPlayersGame.Four)
					generatedRoomNumber = generatedRoomNumber + "F";				//4 player room indications

				if(GameStateManager.Instance.CurrentGameType == GameStateManager.GameType.Blitz)
					generatedRoomNumber = "B" + generatedRoomNumber;					//B for the Blitz game-type

				return generatedRoomNumber;
			}											//Generates random room number and applies game-play end game settings to it
		
			public static string GetGeneratedRoomNumber()
			{
				return generatedRoomNumber;
			}											//Gets the last generated room number
	
		}
	}
}

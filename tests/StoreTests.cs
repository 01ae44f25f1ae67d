/*
 * Checks the store screen through a Session: which items it lists, what a declined and an approved
 * purchase show and award, and how bought ad removal hides items on later starts. Without
 * StandInStore.ApproveNextPurchaseForTest a tap ends in PaymentDeclined, so it is called before
 * each tap that should succeed. Restarts use new Session(game.folder) after Quit, so PlayerPrefs
 * set before Quit shape the next store. The last test calls IAPManager.GetProducts directly to
 * check parsing of the catalogue string and which malformed entries throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class StoreTests
	{
		const string Store = "UiManager/storeScreen";
		const string PopUp = Store + "/acknowlegmentPopUp";
		const string Item = Store + "/itemsContainer/itemPrefab(Clone)";


		/// <summary>
		/// Takes the titleText of each itemsContainer child in sibling order, so the asserted
		/// arrays also pin the layout order.
		/// </summary>
		static string[] Titles(Session game)
		{
			return game.At(Store + "/itemsContainer").transform.Cast<Transform>().Select(t => t.Find("titleText").GetComponent<Text>().text).ToArray();
		}

		[Fact]
		public void BuyingGemsFailsUnpaidAndAPaidPurchaseAwardsTheGemsAndIsRecorded()
		{
			var game = Session.Named();
			game.Do("tap UiManager/mainScreen/storeButton");
			Assert.Equal(new[] { "Handful of gems", "Wallet of gems", "Stack of gems", "Pile of gems", "Heap of gems", "Treasury of gems" }, Titles(game));
			// Index [1] is the second item clone, Wallet of gems.
			Assert.Equal("160", game.Text(Item + "[1]/costText"));
			Assert.Equal("75", game.Text(Item + "[1]/gemsAmountText"));

			game.Do("tap " + Item + "[1]");
			// An unapproved purchase is declined and the gem count stays at the starting 20.
			Assert.Equal("Purchase failed. FailureReason : PaymentDeclined", game.Text(PopUp + "/acknowlegmentPopUpText"));
			Assert.Equal("20", game.Text(Store + "/gemCountText"));
			game.Do("tap " + PopUp + "/acknowlegmentPopUpButton");
			Assert.False(game.Shown(PopUp));

			StandInStore.ApproveNextPurchaseForTest();
			game.Do("tap " + Item + "[1]");
			// Once approved, the same item adds its gems: 20 + 75 = 95, also tallied as Bought and
			// marking the player a buyer.
			Assert.Equal("You got 75 Gems.", game.Text(PopUp + "/acknowlegmentPopUpText"));
			Assert.Equal("95", game.Text(Store + "/gemCountText"));
			Assert.Equal(75, Wallet.Instance.GetGemsEarned(GameConfig.GemsEarnedMode.Bought));
			Assert.True(Wallet.Instance.IsBuyer);
			game.player.Quit();
			// Read after Quit: the bought product id followed by a comma.
			Assert.Equal("com.evtetor.ludo.75gems,", PlayerPrefs.GetString("Metrics.IAPSBought"));
		}

		[Fact]
		public void APurchaseThatCompletesAfterThePlayerLeftTheStoreStillAwardsTheGems()
		{
			var game = Session.Named();
			game.Do("tap UiManager/mainScreen/storeButton");
			StandInStore.ApproveNextPurchaseForTest();
			// The store answers a frame after the tap: the player has left by then.
			Engine.Run(() => { game.At(Item + "[1]").GetComponent<Button>().Press(); game.At(Store + "/backButton").GetComponent<Button>().Press(); });
			game.Do("wait 1");
			Assert.False(game.Shown(Store));
			// 20 starting gems + 75 = 95, awarded although the store screen is gone.
			Assert.Equal(95, Wallet.Instance.GemCount);
			Assert.Equal(75, Wallet.Instance.GetGemsEarned(GameConfig.GemsEarnedMode.Bought));
		}

		[Fact]
		public void BoughtAdRemovalHidesItsItemAndTheLifetimePackHidesEveryAdsItem()
		{
			var game = Session.Named();
			// Items are split by ';' and fields by ','; the first field is the title, the second
			// the price, the fourth the gem count or months, the seventh the product id and the
			// last the kind.
			PlayerPrefs.SetString("IAP.StoreItemString", "No ads 3 months,100,Rs,3,0,pile1,com.evtetor.ludo.noads3,NonConsumable,Ads;"
				+ "No ads 6 months,180,Rs,6,0,pile1,com.evtetor.ludo.noads6,NonConsumable,Ads;"
				+ "Heap of gems+No ads,900,Rs,600,0,pile5,com.evtetor.ludo.600gemsnoads,NonConsumable,GemsAndAds");
			game.player.Quit();

			game = new Session(game.folder);
			game.Do("tap UiManager/mainScreen/storeButton");
			Assert.Equal(new[] { "No ads 3 months", "No ads 6 months", "Heap of gems+No ads" }, Titles(game));
			StandInStore.ApproveNextPurchaseForTest();
			game.Do("tap " + Item + "[0]");
			Assert.StartsWith("Ads removed till ", game.Text(PopUp + "/acknowlegmentPopUpText"));
			// Ad removal gives no gems; the end date is saved as UTC ticks at least three months
			// ahead, less a day of slack.
			Assert.Equal("20", game.Text(Store + "/gemCountText"));
			Assert.True(long.Parse(PlayerPrefs.GetString("AdManager.AdBlockEndDate")) > DateTime.UtcNow.AddMonths(3).AddDays(-1).Ticks);
			game.player.Quit();

			game = new Session(game.folder);
			game.Do("tap UiManager/mainScreen/storeButton");
			// The bought three-month item no longer appears on the next start.
			Assert.Equal(new[] { "No ads 6 months", "Heap of gems+No ads" }, Titles(game));
			StandInStore.ApproveNextPurchaseForTest();
			game.Do("tap " + Item + "[1]");
			Assert.Equal("Ads Removed.", game.Text(PopUp + "/acknowlegmentPopUpText"));
			// The GemsAndAds pack adds its 600 gems: 20 + 600 = 620.
			Assert.Equal("620", game.Text(Store + "/gemCountText"));
			game.player.Quit();

			game = new Session(game.folder);
			game.Do("tap UiManager/mainScreen/storeButton");
			// Once the GemsAndAds pack is owned, no ads item is listed.
			Assert.Equal(new[] { "Heap of gems" }, Titles(game));
			game.player.Quit();
		}

		[Fact]
		public void StoreItemsParseFromTheCatalogueStringAndBadEntriesThrow()
		{
			var game = new Session();
			try
			{
				PlayerPrefs.SetString("IAP.StoreItemString", "Big sale,80,Rs,35,50,pile1,gems.sale,Consumable,Gems;No ads,100,Rs,3,0,noads,ads.3,NonConsumable,Ads;Gems+No ads,900,Rs,600,0,pile5,gems.ads,NonConsumable,GemsAndAds");
				// Keyed by product id; cleared in finally so later tests see only configured
				// prices.
				Singleton<IAPManager>.Instance.priceFromStore["ads.3"] = "₹ 99.00";
				Dictionary<string, IAPManager.CustomProduct> products = Config.IAPManager.GetProducts();
				// Keys keep the catalogue's order.
				Assert.Equal(new[] { "gems.sale", "ads.3", "gems.ads" }, products.Keys.ToArray());
				// The store's price replaces the configured one where it has one.
				Assert.Equal(new[] { "80", "₹ 99.00", "900" }, products.Values.Select(p => p.price).ToArray());

				// Each malformed catalogue maps to the exception expected: a missing kind field, a
				// non-numeric amount, an unknown kind, and a repeated product id.
				var bad = new Dictionary<string, Type>
				{
					{ "Handful,80,Rs,35,0,pile1,gems.35,Consumable", typeof(IndexOutOfRangeException) },
					{ "Handful,80,Rs,many,0,pile1,gems.35,Consumable,Gems", typeof(FormatException) },
					{ "Handful,80,Rs,35,0,pile1,gems.35,Consumable,Coins", typeof(ArgumentException) },
					{ "Handful,80,Rs,35,0,pile1,gems.35,Consumable,Gems;Again,80,Rs,35,0,pile1,gems.35,Consumable,Gems", typeof(ArgumentException) },
				};
				foreach (var entry in bad)
				{
					PlayerPrefs.SetString("IAP.StoreItemString", entry.Key);
					Assert.Throws(entry.Value, () => Config.IAPManager.GetProducts());
				}
			}
			finally
			{
				Singleton<IAPManager>.Instance.priceFromStore.Clear();
				game.player.Quit();
			}
		}
	}
}

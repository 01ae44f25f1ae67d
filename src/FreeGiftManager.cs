/*
 * Runs a timed free-gift ladder. Each gift pairs a wait in seconds with a gem amount, and the gift
 * is ready once that many seconds have passed since giftStartTime. The current gift and the start
 * time persist in PlayerPrefs. Awake seeds them on first launch and then always reloads them.
 * Collecting adds the amount to the Wallet, steps to the next table entry, restarts the clock and
 * saves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FreeGiftManager : Core.Singleton<FreeGiftManager>
{
    private DateTime giftStartTime;

    /// <summary>
    /// Keys are waits in seconds, values are gem amounts. MoveToNextGift finds the current key here
    /// and takes the entry after it.
    /// </summary>
    private Dictionary<double, int> gifts = new Dictionary<double, int> { { 0.0, 100 }, { 30*60, 70 }, { 1*60*60, 50 }, { 2*60*60, 40 }, { 3*60*60, 20 }, { 84000, 20 } };

    private KeyValuePair<double, int> currentGift = new KeyValuePair<double, int>(0.0,100);

    private void Awake()
    {
        if (PlayerPrefs.GetInt("FreeGiftManager.Installed") < 1)
        {
            giftStartTime = DateTime.UtcNow;
            WriteToPlayerPrefs();
            PlayerPrefs.SetInt("FreeGiftManager.Installed", 1);
            PlayerPrefs.Save();
        }
        LoadFromPlayerPrefs();
    }

    private void LoadFromPlayerPrefs()
    {
        // The key is stored as a float. The table's waits are whole numbers small enough to
        // survive that round trip exactly, so they still compare equal to the table keys.
        currentGift = new KeyValuePair<double, int>(PlayerPrefs.GetFloat("FreeGiftManager.CurrentGiftKey",0.0f), PlayerPrefs.GetInt("FreeGiftManager.CurrentGiftValue"));
        // The start time is stored as a tick-count string. If the key is absent, the default makes
        // the start time now.
        giftStartTime = new DateTime(Int64.Parse(PlayerPrefs.GetString("FreeGiftManager.GiftStartTime", DateTime.UtcNow.Ticks.ToString())));
    }

    private void WriteToPlayerPrefs()
    {
        PlayerPrefs.SetFloat("FreeGiftManager.CurrentGiftKey", (float)currentGift.Key);
        PlayerPrefs.SetInt("FreeGiftManager.CurrentGiftValue", currentGift.Value);
        PlayerPrefs.SetString("FreeGiftManager.GiftStartTime", giftStartTime.Ticks.ToString());
        PlayerPrefs.Save();
    }

    public DateTime GiftStartTime {
        get{ return giftStartTime; }
    }

    public TimeSpan RemainingTime
    {
        // Negative once the gift is ready. Example: with key 1800 and a start 1000 s ago, 800 s
        // remain.
        get { return (giftStartTime.AddSeconds(currentGift.Key) - DateTime.UtcNow); }
    }

    private void MoveToNextGift()
    {
        // The entry after the one matching the current key becomes current. At key 84000, the last
        // entry, nothing follows, so the block below keeps that wait and draws a new amount from
        // 16 to 24, since the int Random.Range excludes its upper bound.
        bool getNext = false;
        foreach (KeyValuePair<double,int> gift in  gifts)
        {
            if(getNext)
            {
                currentGift = gift;
                break;
            }

            if (currentGift.Key == gift.Key)
                getNext = true;
        }

        // If no gift found ie we are scaling the gifts beyond the current dictionary, lets create a new gift dynamically
        if (currentGift.Key == 84000)
        {
             // Call random to make it different with each gift
            currentGift = new KeyValuePair<double, int>(84000, UnityEngine.Random.Range(16,25));
        }

        // The next wait counts from the moment of collection, not from when the gift became ready.
        giftStartTime = DateTime.UtcNow;
        WriteToPlayerPrefs();
    }

    /// <summary>
    /// Ready when the start time plus the current wait is at or before now. The first gift, with
    /// wait 0, is ready as soon as it is loaded.
    /// </summary>
    public bool IsGiftReady()
    {
        // A free gift is ready when current time is beyond giftStartTime + gift.Key
        if (giftStartTime.AddSeconds(currentGift.Key).CompareTo(DateTime.UtcNow) <= 0)
            return true;
        else
            return false;
    }

    public int OrbsAvailableToCollect()
    {
        if (IsGiftReady())
            return currentGift.Value;
        else
            return 0;
    }

    public void CollectFreeOrbs()
    {
        // A pair of (0, 0) is what missing keys read back as. Such a gift is never collected and
        // so never advances.
        if (IsGiftReady() && !currentGift.Equals(new KeyValuePair<double, int>(0.0, 0)))
        {
            Core.Singleton<Wallet>.Instance.GemCount += currentGift.Value;
            MoveToNextGift();
        }
    }
}

using System;
using UnityEngine;

/// <summary>
/// Holds one cross-promotion screen, built once from a Resources prefab and kept hidden until
/// ShowAd.
/// </summary>
public class CrossPromotionalAd
{
    public delegate void GenericEvent();
    public event GenericEvent OnAdClosed;

    private GameObject crossPromotionalAdScreen;

    public CrossPromotionalAd()
    {
        try
        {
            crossPromotionalAdScreen = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/CrossPromoScreen"));
            crossPromotionalAdScreen.SetActive(false);
            // Closing the screen hides it, which tells the subscribers that the ad has closed.
            crossPromotionalAdScreen.AddComponent<Core.QueueableDisplay>().OnClose += HandleOnClose;
            // Built while the loading scene is current: kept past its unload for the Game scene.
            UnityEngine.Object.DontDestroyOnLoad(crossPromotionalAdScreen);
        }
        catch(Exception exception)
        {

        }

    }

    /// <summary>
    /// Ready only when the prefab loaded and instantiated; a failed load leaves the screen null.
    /// </summary>
    public bool IsAdReady()
    {
        if (null != crossPromotionalAdScreen)
        {
            return true;
        }
        return false;
    }

    public void ShowAd()
    {
        if (IsAdReady())
        {
            crossPromotionalAdScreen.SetActive(true);
        }
    }

    void HandleOnClose(GameObject gameObject)
    {
        if(null != OnAdClosed)
        {
            OnAdClosed();
        }
    }
}

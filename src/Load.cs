/*
 * Runs the base Core.Load Awake first, then calls Init on each game singleton in a fixed order,
 * GameStateManager first and Core.PushNotification last.
 */
using UnityEngine;

public class Load : Core.Load
{
    void Awake()
    {
        base.Awake();

        GameStateManager.Instance.Init();
        RemoteConfig.Instance.Init();
        NativeLeaderboard.Instance.Init();
        NativeAchievementsManager.Instance.Init();
        Wallet.Instance.Init();
        Metrics.Instance.Init();
        DailyMetrics.Instance.Init();
        LevelManager.Instance.Init();
        AdManager.Instance.Init();
        AdPolicyManager.Instance.Init();
        Core.PushNotification.Instance.Init();
    }
}

/*
 * Wraps Unity Ads rewarded video. The constructor initialises the service only on supported
 * platforms, with isTestMode left at its default of false. ShowVideoAd plays the rewardedVideo
 * placement only when it is ready.
 */
using UnityEngine;
using UnityEngine.Advertisements;


public class UnityAd {
    public delegate void GenericEvent();
    public event GenericEvent OnAdFinished;

    private bool isTestMode;
    private string unityGameID = string.Empty;
    private string adUnityId = string.Empty;

    public UnityAd(string unityGameId) {
        unityGameID = unityGameId;
        if (Advertisement.isSupported) {
            Advertisement.Initialize(unityGameID, isTestMode);
        }
    }

    void UnityShowResult(ShowResult result) {
        // Skipped and Failed results raise nothing, so OnAdFinished fires only for a fully watched
        // ad.
        if (result == ShowResult.Finished) {
            if (OnAdFinished != null) {
                OnAdFinished();
            }
        }
    }

    public bool IsVideoAdReady() {
        if (Advertisement.isInitialized && Advertisement.IsReady("rewardedVideo")) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Does nothing when no ad is ready, and no event is raised in that case.
    /// </summary>
    public void ShowVideoAd() {
        if (IsVideoAdReady()) {
            ShowOptions showOptions = new ShowOptions();
            showOptions.resultCallback = UnityShowResult;
            Advertisement.Show("rewardedVideo", showOptions);
        }
    }
}

/*
 * Wraps the Facebook SDK in a singleton and reports every outcome through parameterless events
 * that callers subscribe to. Awake initializes the SDK. Both the init callback and a successful
 * login fetch the profile, which fills the name, the ID and userTexture, then raises
 * OnFBProfileDataFetched. GetScoresAsync pulls the app's score list, merges the player's entry
 * with the trophy counts in Metrics, pushes the merged score back and assigns Leaderboard, which
 * raises OnLeaderboardUpdated. Friend pictures are loaded on demand, cached as sprites in
 * friendsImages, and each new one raises OnAcquiringAnImage.
 */
using Facebook.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    public class FacebookManager : Singleton<FacebookManager>
    {
        /// <summary>
        /// Shared signature for every event below; handlers get no payload and must read state such
        /// as Leaderboard or UserFirstName from this instance.
        /// </summary>
        public delegate void GenericEvent();

        public event GenericEvent OnLoginSucceeded;
        public event GenericEvent OnLoginCancelled;
        public event GenericEvent OnLoginFailed;

        public event GenericEvent OnShareSucceeded;
        public event GenericEvent OnShareFailed;
        public event GenericEvent OnShareCancelled;

        public event GenericEvent OnAppInviteSucceeded;
        public event GenericEvent OnAppInviteFailed;
        public event GenericEvent OnAppInviteCancelled;

        public event GenericEvent OnUpdateScoreSucceeded;
        public event GenericEvent OnUpdateScoreFailed;

        public event GenericEvent OnLeaderboardUpdated;

        public event GenericEvent OnAcquiringPublicPermissionsSucceeded;
        public event GenericEvent OnAcquiringPublicPermissionsFailed;
        public event GenericEvent OnAcquiringPublicPermissionsCancelled;

        public event GenericEvent OnAcquiringAnImage;

        public event GenericEvent OnFBProfileDataFetched;

        private enum Actions
        {
            None,
            Share,
            AppInvite
        }

        /// <summary>
        /// Holds the merged server-plus-offline score computed in HandleScoresData for the current
        /// player.
        /// </summary>
        public long playerTrophies = 0;

        /// <summary>
        /// Reset to None and cleared each time an app invite request is sent.
        /// </summary>
        private Dictionary<string, object> pendingActionParameters = new Dictionary<string, object>();
        private Actions pendingAction = Actions.None;

        private string userFirstName = string.Empty;
        private string userID = string.Empty;

        public Texture userTexture;

        /// <summary>
        /// Filled from the "data" array of the friends query response; it stays null until that
        /// response arrives.
        /// </summary>
        private List<object> friendsList;
        private List<object> invitableFriends;
        private List<object> leaderboard;

        /// <summary>
        /// Keyed by Facebook user ID; sprites are added by GetImageFromID and HandleScoresData and
        /// never removed.
        /// </summary>
        public Dictionary<string, Sprite> friendsImages = new Dictionary<string, Sprite>();

        public string UserFirstName
        {
            get
            {
                return userFirstName;
            }
        }

        public string UserID
        {
            get
            {
                return userID;
            }
        }

        /// <summary>
        /// The private setter raises OnLeaderboardUpdated after assigning, so handlers already see
        /// the new list.
        /// </summary>
        public List<object> Leaderboard
        {
            get
            {
                return leaderboard;
            }
            private set
            {
                leaderboard = value;
                if (OnLeaderboardUpdated != null)
                {
                    OnLeaderboardUpdated();
                }
            }
        }

        /// <summary>
        /// Returns null until the picture for this ID has been loaded; callers can request it with
        /// GetImageFromID and recheck on OnAcquiringAnImage.
        /// </summary>
        public Sprite GetImageFromDict(string userId)
        {
            if (friendsImages.ContainsKey(userId))
                return friendsImages[userId];
            else
                return null;
        }

        /// <summary>
        /// The cache is checked again inside the callback because two requests for the same ID can
        /// be in flight at once, and Dictionary.Add throws on a duplicate key. The sprite covers
        /// the whole texture, with a centered pivot and 1 pixel per unit.
        /// </summary>
        public void GetImageFromID(string id)
        {
            if (!friendsImages.ContainsKey(id))
            {
                LoadFriendImgFromID(id, (pictureTexture) =>
                {
                    if (pictureTexture != null)
                    {
                        if (!friendsImages.ContainsKey(id))
                        {
                            Sprite sprite = Sprite.Create(pictureTexture, new Rect(0f, 0f, pictureTexture.width, pictureTexture.height), new Vector2(0.5f, 0.5f), 1f);
                            friendsImages.Add(id, sprite);
                        }
                        if (OnAcquiringAnImage != null)
                        {
                            OnAcquiringAnImage();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Init runs only when the SDK is not yet initialized; if it already is, InitCallBack does
        /// not run and no profile fetch starts here.
        /// </summary>
        private void Awake()
        {
            if (!FB.IsInitialized)
            {
                FB.Init(InitCallBack, OnHideUnity);
            }
        }

        private void InitCallBack()
        {
            GetUserProfile();
        }

        /// <summary>
        /// Freezes game time while the SDK's UI hides the game and restores normal speed when the
        /// game is shown again.
        /// </summary>
        private void OnHideUnity(bool isGameShown)
        {
            if (!isGameShown)
            {
                Time.timeScale = 0;
            }
            else
            {
                Time.timeScale = 1;
            }
        }

        /// <summary>
        /// Reports an app activation each time the game resumes, but only once the SDK is
        /// initialized.
        /// </summary>
        private void OnApplicationPause(bool isPaused)
        {
            if (!isPaused)
            {
                if (FB.IsInitialized)
                {
                    FB.ActivateApp();
                }
            }
        }

        /// <summary>
        /// Scans the current access token's granted permissions for an exact match; it returns
        /// false whenever no one is logged in.
        /// </summary>
        private bool HavePermission(string permission)
        {
            if (FB.IsLoggedIn)
            {
                foreach (string p in AccessToken.CurrentAccessToken.Permissions)
                {
                    if (permission.Equals(p))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing when the SDK is not initialized or a user is already logged in; the result
        /// arrives in LoginCallBack.
        /// </summary>
        public void Login()
        {
            if (FB.IsInitialized)
            {
                if (!FB.IsLoggedIn)
                {
                    List<string> permissions = new List<string>() { "public_profile", "email", "user_friends" };
                    FB.LogInWithReadPermissions(permissions, LoginCallBack);
                }
            }
        }

        /// <summary>
        /// Asks for publish_actions only when logged in and not yet granted; the outcome is
        /// reported by GrantPermissionCallBack.
        /// </summary>
        public void RequestPublishPermissions()
        {
            if (FB.IsInitialized)
            {
                if (FB.IsLoggedIn)
                {
                    if (!HavePermission("publish_actions"))
                    {
                        List<string> permissions = new List<string>() { "publish_actions" };
                        FB.LogInWithPublishPermissions(permissions, GrantPermissionCallBack);
                    }
                }
            }
        }

        public bool HasPublishPermissions()
        {
            return HavePermission("publish_actions") ? true : false;
        }

        public void Logout()
        {
            if (FB.IsLoggedIn)
            {
                FB.LogOut();
            }
        }

        public bool IsLoggedIn()
        {
            return FB.IsLoggedIn;
        }

        /// <summary>
        /// Cancellation is tested before the error string, so a cancelled login raises only
        /// OnLoginCancelled. On success the event fires before the profile request starts.
        /// </summary>
        private void LoginCallBack(ILoginResult result)
        {
            if (result.Cancelled)
            {
                if (OnLoginCancelled != null)
                {
                    OnLoginCancelled();
                }
            }
            else if (string.IsNullOrEmpty(result.Error))
            {
                if (OnLoginSucceeded != null)
                {
                    OnLoginSucceeded();
                }
                GetUserProfile();
            }
            else if (OnLoginFailed != null)
            {
                OnLoginFailed();
            }
        }

        /// <summary>
        /// Uses the same cancel, then error, ordering as LoginCallBack, mapped onto the permission
        /// events.
        /// </summary>
        private void GrantPermissionCallBack(ILoginResult result)
        {
            Debug.LogError("GrantPermissionCallBack.Enter");
            if (result.Cancelled)
            {
                if (OnAcquiringPublicPermissionsCancelled != null)
                {
                    OnAcquiringPublicPermissionsCancelled();
                    Debug.LogError("OnAcquiringPublicPermissionsCancelled");
                }
                Debug.LogError("result.Cancelled");
            }
            else
            {
                if (string.IsNullOrEmpty(result.Error))
                {
                    if (OnAcquiringPublicPermissionsSucceeded != null)
                    {
                        OnAcquiringPublicPermissionsSucceeded();
                        Debug.LogError("OnAcquiringPublicPermissionsSucceeded");
                    }
                }
                else
                {
                    if (OnAcquiringPublicPermissionsFailed != null)
                    {
                        OnAcquiringPublicPermissionsFailed();
                        Debug.LogError("OnAcquiringPublicPermissionsFailed");
                    }
                }
                Debug.LogError("GrantPermissionCallBack.AfterElse");
            }
        }

        /// <summary>
        /// When initialized but not logged in, no request is sent and no event is raised; only an
        /// uninitialized SDK raises OnAppInviteFailed.
        /// </summary>
        public void AppInvite(Uri appLinkUrl)
        {
            if (FB.IsInitialized)
            {
                if (FB.IsLoggedIn)
                {
                    FB.Mobile.AppInvite(appLinkUrl, null, AppInviteCallBack);
                    pendingAction = Actions.None;
                    pendingActionParameters.Clear();
                }
            }
            else
            {
                Debug.Log("FB Not Initialised");
                if (OnAppInviteFailed != null)
                {
                    OnAppInviteFailed();
                }
            }
        }

        private void AppInviteCallBack(IAppInviteResult result)
        {
            if (result.Cancelled)
            {
                if (OnAppInviteCancelled != null)
                {
                    OnAppInviteCancelled();
                }
            }
            else if (string.IsNullOrEmpty(result.Error))
            {
                if (OnAppInviteSucceeded != null)
                {
                    OnAppInviteSucceeded();
                }
            }
            else
            {
                if (OnAppInviteFailed != null)
                {
                    OnAppInviteFailed();
                }
            }
        }

        /// <summary>
        /// scoreRequestSuccess stays true both when the POST is sent and when the user is logged in
        /// without publish_actions; in the first case UpdateScoreCallBack raises the result event,
        /// in the second no event fires.
        /// </summary>
        public void UpdateScore(long score)
        {
            bool scoreRequestSuccess = true;
            if (FB.IsInitialized)
            {
                if (FB.IsLoggedIn)
                {
                    if (HavePermission("publish_actions"))
                    {
                        Debug.Log("Update Score");
                        var dict = new Dictionary<string, string>();
                        dict["score"] = score.ToString();
                        FB.API("/me/scores", HttpMethod.POST, UpdateScoreCallBack, dict);
                    }
                }
                else
                {
                    scoreRequestSuccess = false;
                }
            }
            else
            {
                scoreRequestSuccess = false;
            }

            if (!scoreRequestSuccess && OnUpdateScoreFailed != null)
            {
                OnUpdateScoreFailed();
            }
        }

        /// <summary>
        /// Sends a DELETE to the same scores endpoint and shares UpdateScoreCallBack, so it raises
        /// the same success and failure events as UpdateScore.
        /// </summary>
        public void DeleteScore()
        {
            bool scoreRequestSuccess = true;
            if (FB.IsInitialized)
            {
                if (FB.IsLoggedIn)
                {
                    if (HavePermission("publish_actions"))
                    {
                        var dict = new Dictionary<string, string>();
                        dict["score"] = "0";
                        FB.API("/me/scores", HttpMethod.DELETE, UpdateScoreCallBack, dict);
                    }
                }
                else
                {
                    scoreRequestSuccess = false;
                }
            }
            else
            {
                scoreRequestSuccess = false;
            }

            if (!scoreRequestSuccess && OnUpdateScoreFailed != null)
            {
                OnUpdateScoreFailed();
            }
        }

        /// <summary>
        /// Any non-empty error string counts as failure; otherwise the write is reported as
        /// succeeded.
        /// </summary>
        private void UpdateScoreCallBack(IGraphResult result)
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                if (OnUpdateScoreSucceeded != null)
                {
                    OnUpdateScoreSucceeded();
                }
            }
            else
            {
                if (OnUpdateScoreFailed != null)
                {
                    OnUpdateScoreFailed();
                }
            }
        }

        private void GetUserProfile()
        {
            if (FB.IsLoggedIn)
            {
                // Requests the ID, first name and a 120 by 120 picture in one Graph call.
                string queryProfile = "/me?fields=id,first_name,picture.width(120).height(120)";
                FB.API(queryProfile, HttpMethod.GET, GetUserProfileCallback);
            }
        }

        /// <summary>
        /// OnFBProfileDataFetched is raised only after the picture download completes successfully;
        /// an API error returns early, and a failed download never invokes the callback.
        /// </summary>
        private void GetUserProfileCallback(IGraphResult result)
        {
            if (result.Error != null)
            {
                Debug.LogError(result.Error);
                return;
            }

            Debug.Log(result.RawResult);

            if (result.ResultDictionary.TryGetValue("first_name", out var nameO))
            {
                userFirstName = (string)nameO;
            }
            if (result.ResultDictionary.TryGetValue("id", out var idO))
            {
                userID = (string)idO;
            }

            string picurl = DeserializePictureURL(result.ResultDictionary);

            LoadImgFromURL(picurl, pictureTexture =>
            {
                if (pictureTexture != null)
                {
                    userTexture = pictureTexture;
                }

                if (OnFBProfileDataFetched != null)
                {
                    OnFBProfileDataFetched();
                }

            });
        }

        /// <summary>
        /// Expects the nested shape picture.data.url and returns null when there is no "picture"
        /// key; the argument must be a Dictionary&lt;string, object&gt;, because the "as" cast
        /// otherwise yields null.
        /// </summary>
        public string DeserializePictureURL(object userObject)
        {
            var user = userObject as Dictionary<string, object>;
            if (user.TryGetValue("picture", out var picData))
            {
                var pictureInfo = ((Dictionary<string, object>)picData)["data"];
                return (string)((Dictionary<string, object>)pictureInfo)["url"];
            }
            return null;
        }

        public void LoadImgFromURL(string imgURL, Action<Texture> callback)
        {
            StartCoroutine(LoadImgEnumerator(imgURL, callback));
        }

        /// <summary>
        /// The callback runs only when the download has no error, so callers are not notified about
        /// failures. The request is disposed after it has been read in either case.
        /// </summary>
        public System.Collections.IEnumerator LoadImgEnumerator(string imgURL, Action<Texture> callback)
        {
            WWW www = new WWW(imgURL);
            yield return www;

            if (www.error != null)
            {
                Debug.LogError(www.error);
            }
            else
            {
                callback(www.texture);
            }
            www.Dispose();
        }

        public void GetFriends()
        {
            if (FB.IsLoggedIn)
            {
                // Returns at most 100 friends per page; only that first page is stored.
                string query = "/me/friends?fields=id,first_name,picture.width(128).height(128)&limit=100";
                FB.API(query, HttpMethod.GET, GetFriendsCallback);
            }
        }

        private void GetFriendsCallback(IGraphResult result)
        {
            if (result.Error != null)
            {
                Debug.LogError(result.Error);
                return;
            }

            Debug.Log(result.RawResult);

            if (result.ResultDictionary.TryGetValue("data", out object friends))
            {
                friendsList = (List<object>)friends;
            }
        }

        private void GetInvitableFriends()
        {
            if (FB.IsLoggedIn)
            {
                // Same shape and page size as GetFriends, stored in invitableFriends.
                string query = "/me/invitable_friends?fields=id,first_name,picture.width(128).height(128)&limit=100";
                FB.API(query, HttpMethod.GET, GetInvitableFriendsCallback);
            }
        }

        private void GetInvitableFriendsCallback(IGraphResult result)
        {
            Debug.Log("GetInvitableFriendsCallback");

            if (result.Error != null)
            {
                Debug.LogError(result.Error);
                return;
            }

            Debug.Log(result.RawResult);

            if (result.ResultDictionary.TryGetValue("data", out var friends))
            {
                invitableFriends = (List<object>)friends;
            }
        }

        public void GetScoresAsync()
        {
            if (FB.IsLoggedIn)
            {
                // Requests each score with its user object for this app, with limit(20) applied to
                // the user field.
                FB.API("/app/scores?fields=score,user.limit(20)", HttpMethod.GET, GetScoresCallback);
            }
        }

        private void GetScoresCallback(IGraphResult result)
        {
            Debug.Log("GetScoresCallback");

            if (result.Error != null)
            {
                Debug.LogError(result.Error);
                return;
            }

            Debug.Log(result.RawResult);

            // Defaults to an empty list, so a response without "data" still reaches
            // HandleScoresData and sets Leaderboard to an empty list.
            List<object> scoresList = new List<object>();

            // Extract Scores
            if (result.ResultDictionary.TryGetValue("data", out var scoresO))
            {
                scoresList = (List<object>)scoresO;
            }

            HandleScoresData(scoresList);
        }

        /// <summary>
        /// Each entry must be a dictionary holding a "user" dictionary with an "id" and a "score";
        /// otherwise a cast or lookup throws.
        /// </summary>
        private void HandleScoresData(List<object> scoresResponse)
        {
            List<object> filteredListForLocalData = new List<object>();
            foreach (var scoreEntry in scoresResponse)
            {
                var entry = (Dictionary<string, object>)scoreEntry;
                var user = (Dictionary<string, object>)entry["user"];

                // If entry belongs to player resync score to server if it is different.
                string userId = (string)user["id"];
                // Only the entry whose user ID matches the current access token is merged with
                // local data.
                if (string.Equals(userId, AccessToken.CurrentAccessToken.UserId))
                {
                    //If player has an offline difference from the platform account, add it to its currentTrophies
                    playerTrophies = GetScoreFromEntry(entry);
                    Debug.Log("Local players score on server is " + playerTrophies);
                    // Both branches add the offline trophies. With server 50, Trophies 60 and
                    // offline 5, the first branch gives 65; with server 70, Trophies 60 and
                    // offline 5, the second gives 75. Either way the result is pushed with
                    // UpdateScore.
                    if (playerTrophies < Metrics.Instance.Trophies)
                    {
                        //the local score (after an offline gameplay) is higher than the score on the server, so update the server to have the synched score.
                        playerTrophies = (Metrics.Instance.Trophies + Metrics.Instance.OfflineTrophies);
                        UpdateScore(playerTrophies);
                    }
                    else
                    {
                        playerTrophies = playerTrophies + Metrics.Instance.OfflineTrophies;
                        UpdateScore(playerTrophies);
                    }

                    // Offline trophies are zeroed once folded in, so they are not added twice on
                    // the next fetch.
                    Metrics.Instance.OfflineTrophies = 0;

                    // The entry is rewritten as a string so that the leaderboard shows the merged
                    // score; GetScoreFromEntry converts that form back to a number too.
                    entry["score"] = (playerTrophies).ToString();
                    Metrics.Instance.Trophies = playerTrophies;
                    Metrics.Instance.TotalTrophiesFirebase = Metrics.Instance.Trophies;
                    Metrics.Instance.SyncWithDatabase();
                }

                // Every entry is kept, including the player's own, in server order.
                filteredListForLocalData.Add(entry);

                // Uses the same double-checked caching as GetImageFromID, here for each
                // leaderboard user.
                if (!friendsImages.ContainsKey(userId))
                {
                    LoadFriendImgFromID(userId, (pictureTexture) =>
                    {
                        if (pictureTexture != null)
                        {
                            if (!friendsImages.ContainsKey(userId))
                            {
                                Sprite sprite = Sprite.Create(pictureTexture, new Rect(0f, 0f, pictureTexture.width, pictureTexture.height), new Vector2(0.5f, 0.5f), 1f);
                                friendsImages.Add(userId, sprite);
                            }
                            if (OnAcquiringAnImage != null)
                            {
                                OnAcquiringAnImage();
                            }
                        }
                    });
                }
            }

            // Assigning through the property raises OnLeaderboardUpdated, possibly before any of
            // the picture requests above have completed.
            Leaderboard = filteredListForLocalData;
        }

        /// <summary>
        /// Fetches a 128 by 128 picture through the Graph API; the callback is skipped when the
        /// result has an error or no texture.
        /// </summary>
        private void LoadFriendImgFromID(string userID, Action<Texture2D> callback)
        {
            FB.API(GetPictureQuery(userID, 128, 128), HttpMethod.GET, result =>
            {
                // Some error occured. Display it.
                if (result.Error != null)
                {
                    Debug.LogError(result.Error + ": for friend " + userID);
                    return;
                }

                // Texture returned was incorrectly set to null. Print a message and return.
                if (result.Texture == null)
                {
                    Debug.Log("LoadFriendImg: No Texture returned");
                    return;
                }

                // Valid Texture returned and everything was ok. Invoke callback
                callback(result.Texture);

            }, null);
        }

        /// <summary>
        /// Convert.ToInt64 accepts both a numeric value and a numeric string such as "65".
        /// </summary>
        private long GetScoreFromEntry(object obj)
        {
            var entry = (Dictionary<string, object>)obj;
            return Convert.ToInt64(entry["score"]);
        }

        /// <summary>
        /// Every parameter is appended with a leading "&amp;" after "?g". For example, ID 123 with
        /// width and height 128 gives "/123/picture?g&amp;width=128&amp;height=128"; with no
        /// options the bare "/123/picture" is returned.
        /// </summary>
        public string GetPictureQuery(string facebookID, int? width = null, int? height = null, string type = null, bool onlyURL = false)
        {
            string query = string.Format("/{0}/picture", facebookID);

            string qParams = width != null ? "&width=" + width.ToString() : string.Empty;
            qParams += height != null ? "&height=" + height.ToString() : string.Empty;
            qParams += type != null ? "&type=" + type : string.Empty;
            qParams += onlyURL ? "&redirect=false" : string.Empty;

            if (qParams != string.Empty)
            {
                query += ("?g" + qParams);
            }

            return query;
        }
    }
}

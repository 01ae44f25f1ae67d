/*
 * Runs a leaderboard screen with two tabs: a friends board built from FacebookManager's score list
 * and a weekly global board built from DatabaseWeeklyLeaderboard's top-50 fetch. OnEnable
 * subscribes to login, score and top-50 events, and those events feed PopulateLeaderboard and
 * PopulateGlobalLeaderboard, which sort or group the entries and lay out pooled entry bars and
 * division headers in the two scroll containers. Bars and headers are reused: each pass records
 * what it placed in socialEntriesToReset or globalEntriesToReset, and the reset coroutines
 * deactivate those objects and park them under UiManager's fb_ProfilePool before the next pass.
 * The Generate pool methods need to have run before any pass, since the getters search their lists
 * and PopulateLeaderboard uses the subtitle they create.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Facebook.Unity;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.UI;
using Core;

public class LeaderScreenController : MonoBehaviour
{
    public Button infoButton;
    public GameObject infoContainer, android_GC, android_Achievement, ios_GC;
    public Button infoContainerOKButton;

    public GameObject fbLoginPopUp, loginOverlay, socialPanel, globalPanel;
    public GameObject friendsSubtitleBar;
    public Text currentWeek, lastWeek, timeLeftAmountText;

    public GameObject socialTabButton, globalTabButton, inviteButton, globalFBButton, resultsButton, homeButton;

    public Text subtitle;
    /// <summary>
    /// Set false on each enable and true by OnHomeButtonClicked; the global layout coroutine stops
    /// placing bars when it sees true.
    /// </summary>
    private bool breakLoop = false;

    /// <summary>
    /// True from the global tab's top-50 request until PopulateGlobalLeaderboard receives the
    /// result; Update uses it to decide whether to show the loading wheel.
    /// </summary>
    bool fetchingTop50;

    public GameObject divisionPrefab;
    public LeaderboardContentController leaderboardContentPrefab;
    public GameObject socialScrollContainer, globalScrollContainer;
    /// <summary>
    /// Ordered from the top division down; the global pass reads each division's number as how many
    /// entries it holds before the next header, and the friends board always uses the first
    /// division's colours. If the counts are 3, 7, 10 and 30, ranks 1–3, 4–10, 11–20 and 21–50 fall
    /// under the four headers.
    /// </summary>
    public List<Division> divDict = new List<Division>() { new Division("DIAMOND", Color.black, 3, Color.black),
                                                           new Division("GOLD", Color.black, 7, Color.black ),
                                                           new Division("SILVER", Color.black, 10, Color.black),
                                                           new Division("BRONZE", Color.black, 30, Color.black) };

    private Uri fbLink = new System.Uri("https://invite.example/leaderboard");


    public List<LeaderBoardItem> fbLbEntries = new List<LeaderBoardItem>();
    public List<LeaderBoardItem> globalLbEntries = new List<LeaderBoardItem>();

    public Text socialTabText, globalTabText;
    public Font selectedFont, unselectedFont;
    public Color unselectedColor, selectedColor;

    public GameObject globalGroup, withResultsPos, withoutResultPos;
    public GameObject socialGroup, withInvitePos, withoutInvitePos;

    public ScrollRect socialScroll, globalScroll;
    public GameObject loadingWheel;
    public bool allowScrollGlobal, allowScrollSocial, didGlobalScrollOnce, didSocialScrollOnce;

    /// <summary>
    /// How many bars the Generate methods pre-create for each board.
    /// </summary>
    public int pooledGlobalAmount, pooledSocialAmount;

    /// <summary>
    /// When true, the pool getters create a new bar once every pooled bar is in use; when false
    /// they return null instead.
    /// </summary>
    public bool willPoolListGrow = true;
    int pooledListIndex;

    public List<LeaderboardContentController> globalLBEntryBarPoolList, socialLBEntryBarPoolList;
    /// <summary>
    /// The two ToReset lists hold every object the last social or global pass placed, so the reset
    /// coroutines know what to park back in the pool.
    /// </summary>
    public List<GameObject> rankHeaderPoolList, socialEntriesToReset = new List<GameObject>(), globalEntriesToReset = new List<GameObject>();

    /// <summary>
    /// A single instance created in GenerateRankHeaderPool and moved to the top of the social list
    /// on every pass.
    /// </summary>
    GameObject friendsSubtitle;
    public GameObject maintainanceMessage;

    public Button infoPopUpCloseButton, infoPopUpNextButton, infoPopUpPrevButton;
    public GameObject infoPopUpPageOne, infoPopUpPageTwo;

    /// <summary>
    /// Returns a new list ordered by trophy from highest to lowest, leaving the input untouched;
    /// OrderByDescending is stable, so equal trophies keep their incoming order.
    /// </summary>
    public List<LeaderBoardItem> SortEntriesByScore(List<LeaderBoardItem> listToSort)
    {
        return listToSort.OrderByDescending(o => o.trophy).ToList();
    }

    /// <summary>
    /// Subscribed to both OnLoginSucceeded and OnFBProfileDataFetched. It requests scores again,
    /// and the result comes back through OnLeaderboardUpdated into HandleOnLeaderboardUpdated.
    /// </summary>
    private void HandleOnLoginSucceeded()
    {
        Singleton<FacebookManager>.Instance.GetScoresAsync();


        // Once publish permissions exist the global login button is no longer needed, so it is
        // hidden and a full-success event is logged.
        if (Singleton<FacebookManager>.Instance.HasPublishPermissions())
        {
            if (globalFBButton.activeSelf == true)
            {
                globalFBButton.SetActive(false);
            }
            Firebase.Analytics.FirebaseAnalytics.LogEvent("Leaderboard_FBLogin_FullSuccess");
        }
    }

    /// <summary>
    /// Rebuilds fbLbEntries from FacebookManager's raw Leaderboard, where each element is a
    /// dictionary with a "user" dictionary holding "name" and "id" and a "score" value.
    /// </summary>
    private void HandleOnLeaderboardUpdated()
    {
        fbLbEntries.Clear();
        for (var i = 0; i < Singleton<FacebookManager>.Instance.Leaderboard.Count; i++)
        {
            var entryAll = ((Dictionary<string, object>)Singleton<FacebookManager>.Instance.Leaderboard.ElementAt(i));
            var userInfo = ((Dictionary<string, object>)entryAll["user"]);
            // Only the first space-separated word of the name is kept, so "Ann Lee" becomes "Ann".
            string name = ((string)userInfo["name"]).Split(new char[] { ' ' })[0];
            string id = ((string)userInfo["id"]);
            int score = System.Convert.ToInt32((entryAll["score"]));
            LeaderScreenController.LeaderBoardItem leaderboardItem = new LeaderScreenController.LeaderBoardItem(name, score, id);
            fbLbEntries.Add(leaderboardItem);
        }

        // While the login popup is up the entries are stored but not drawn; a later
        // PopulateLeaderboard call draws them.
        if (fbLoginPopUp.activeSelf)
        {
            return;
        }
        PopulateLeaderboard();
    }

    /// <summary>
    /// Creates pooledGlobalAmount bars, each inactive, parked under fb_ProfilePool, flagged
    /// isGlobal and named with its index so bars can be told apart in the hierarchy.
    /// </summary>
    public void GenerateGlobalLBEntryBarPool()
    {
        globalLBEntryBarPoolList = new List<LeaderboardContentController>();
        for (int i = 0; i < pooledGlobalAmount; i++)
        {
            LeaderboardContentController entryBar = Instantiate(leaderboardContentPrefab);
            entryBar.gameObject.name = leaderboardContentPrefab.gameObject.name + "_GLOBAL_" + i.ToString();
            entryBar.transform.SetParent(UiManager.Instance.fb_ProfilePool.transform, false);
            entryBar.transform.localPosition = new Vector3(0f, 0f, 0f);
            entryBar.isGlobal = true;
            entryBar.gameObject.SetActive(false);
            globalLBEntryBarPoolList.Add(entryBar);
        }
    }

    /// <summary>
    /// Same as the global pool but for the friends board, with isGlobal false.
    /// </summary>
    public void GenerateSocialLBEntryBarPool()
    {
        socialLBEntryBarPoolList = new List<LeaderboardContentController>();
        for (int i = 0; i < pooledSocialAmount; i++)
        {
            LeaderboardContentController entryBar = Instantiate(leaderboardContentPrefab);
            entryBar.gameObject.name = leaderboardContentPrefab.gameObject.name + "_SOCIAL_" + i.ToString();
            entryBar.transform.SetParent(UiManager.Instance.fb_ProfilePool.transform, false);
            entryBar.transform.localPosition = new Vector3(0f, 0f, 0f);
            entryBar.isGlobal = false;
            entryBar.gameObject.SetActive(false);
            socialLBEntryBarPoolList.Add(entryBar);
        }
    }

    /// <summary>
    /// Four headers are created, one per default division, so each pass can place at most four
    /// before GetRankHeaderFromPool returns null; the single friends subtitle is created here too.
    /// </summary>
    public void GenerateRankHeaderPool()
    {
        rankHeaderPoolList = new List<GameObject>();
        for (int i = 0; i < 4; i++)
        {
            GameObject rankHeader = Instantiate(divisionPrefab);
            rankHeader.SetActive(false);
            rankHeaderPoolList.Add(rankHeader);
        }

        friendsSubtitle = Instantiate(friendsSubtitleBar);
        friendsSubtitle.SetActive(false);
    }

    public GameObject GetRankHeaderFromPool()
    {
        // A header counts as free when it is not active in the hierarchy, which is also true while
        // its parent is inactive.
        for (int i = 0; i < rankHeaderPoolList.Count; i++)
        {
            if (!rankHeaderPoolList[i].gameObject.activeInHierarchy)
            {
                return rankHeaderPoolList[i];
            }
        }

        return null;
    }

    public LeaderboardContentController GetGlobalLBEntryBarFromPool()
    {
        // This getter tests activeInHierarchy, while the social getter tests activeSelf, so here a
        // bar that is active itself but under an inactive parent counts as free.
        LeaderboardContentController foundItem = globalLBEntryBarPoolList.Find(x => x.gameObject.activeInHierarchy == false);

        if (foundItem)
        {
            return foundItem;
        }
        else
        {
            // A grown bar is added to the pool and returned already active, so the next search
            // sees it as in use.
            if (willPoolListGrow)
            {
                LeaderboardContentController entryBar = Instantiate(leaderboardContentPrefab);
                entryBar.transform.SetParent(UiManager.Instance.fb_ProfilePool.transform, false);
                entryBar.transform.localPosition = new Vector3(0f, 0f, 0f);
                globalLBEntryBarPoolList.Add(entryBar);
                entryBar.gameObject.SetActive(true);
                return entryBar;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// A social bar is free only when its own active flag is off, regardless of its parent.
    /// </summary>
    public LeaderboardContentController GetSocialLBEntryBarFromPool()
    {
        LeaderboardContentController foundItem = socialLBEntryBarPoolList.Find(x => x.gameObject.activeSelf == false);

        if (foundItem)
        {
            return foundItem;
        }
        else
        {
            if (willPoolListGrow)
            {
                LeaderboardContentController entryBar = Instantiate(leaderboardContentPrefab);
                entryBar.transform.SetParent(UiManager.Instance.fb_ProfilePool.transform, false);
                entryBar.transform.localPosition = new Vector3(0f, 0f, 0f);
                socialLBEntryBarPoolList.Add(entryBar);
                entryBar.gameObject.SetActive(true);
                return entryBar;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Wires every button once for the object's lifetime; the close button reuses the OK handler,
    /// and the previous button reuses OnInfoButtonClicked, which goes back to page one.
    /// </summary>
    private void Awake()
    {
        android_GC.SetActive(true);
        android_Achievement.SetActive(true);
        android_GC.GetComponent<Button>().onClick.AddListener(OnGCClicked);
        ios_GC.GetComponent<Button>().onClick.AddListener(OnGCClicked);
        android_Achievement.GetComponent<Button>().onClick.AddListener(OnAchievementClicked);
        socialTabButton.GetComponent<Button>().onClick.AddListener(OnSocialTabClicked);
        globalTabButton.GetComponent<Button>().onClick.AddListener(OnGlobalTabClicked);
        homeButton.GetComponent<Button>().onClick.AddListener(OnHomeButtonClicked);
        resultsButton.GetComponent<Button>().onClick.AddListener(OnResultsClicked);
        globalFBButton.GetComponent<Button>().onClick.AddListener(OnFBButtonClicked);
        inviteButton.GetComponent<Button>().onClick.AddListener(OnInviteButtonClicked);
        infoButton.onClick.AddListener(OnInfoButtonClicked);
        infoContainerOKButton.onClick.AddListener(OnInfoContainerOKButtonClicked);

        infoPopUpCloseButton.onClick.AddListener(OnInfoContainerOKButtonClicked);
        infoPopUpNextButton.onClick.AddListener(OnInfoNextClicked);
        infoPopUpPrevButton.onClick.AddListener(OnInfoButtonClicked);
    }

    /// <summary>
    /// Both connectivity handlers are subscribed and a check started, but achievements open
    /// straight away without waiting for the result; the available handler later removes both
    /// subscriptions.
    /// </summary>
    private void OnAchievementClicked()
    {
        FirebaseAnalytics.LogEvent("PlayStore_Achievements");

        Singleton<InternetConnectionNotifier>.Instance.OnConnectionUnAvailable += Core_InternetConnectionChecker_Instance_OnConnectionUnAvailable;
        Singleton<InternetConnectionNotifier>.Instance.OnConnectionAvailable += Core_InternetConnectionChecker_Instance_OnConnectionAvailable;
        StartCoroutine(Singleton<InternetConnectionNotifier>.Instance.Check());

        Singleton<NativeAchievementsManager>.Instance.ShowAchievement();
    }

    /// <summary>
    /// Also subscribed to UserProfileManager's authentication success while the screen is enabled,
    /// so a completed sign-in reopens the native leaderboard.
    /// </summary>
    private void OnGCClicked()
    {
        FirebaseAnalytics.LogEvent("LeaderBoard_GC");

        Singleton<InternetConnectionNotifier>.Instance.OnConnectionUnAvailable += Core_InternetConnectionChecker_Instance_OnConnectionUnAvailable;
        Singleton<InternetConnectionNotifier>.Instance.OnConnectionAvailable += Core_InternetConnectionChecker_Instance_OnConnectionAvailable;
        StartCoroutine(Singleton<InternetConnectionNotifier>.Instance.Check());

        Singleton<NativeLeaderboard>.Instance.ShowLeaderboard();
    }

    private void OnEnable()
    {

        // Registers this screen with PlayersManager as the one shown when the application pauses.
        Singleton<PlayersManager>.Instance.screenEnabledOnApplicationPause = this.gameObject; 


        // The maintenance message is shown exactly when the global board is switched off.
        if (Singleton<DatabaseWeeklyLeaderboard>.Instance.ShowGlobalLB)
        {
            maintainanceMessage.SetActive(false);
        }
        else
        {
            maintainanceMessage.SetActive(true);
        }

        breakLoop = false;
        // Added on each enable and removed in OnDisable.
        Singleton<UserProfileManager>.Instance.OnAuthenticationSucceded += OnGCClicked;
        Singleton<FacebookManager>.Instance.OnLoginSucceeded += HandleOnLoginSucceeded;
        Singleton<FacebookManager>.Instance.OnLoginFailed += HandleOnFBLoginFailed;
        Singleton<FacebookManager>.Instance.OnLeaderboardUpdated += HandleOnLeaderboardUpdated;
        Singleton<FacebookManager>.Instance.OnFBProfileDataFetched += HandleOnLoginSucceeded;
        Singleton<FacebookManager>.Instance.OnFBProfileDataFetched += PopulateLeaderboard;
        Singleton<DatabaseWeeklyLeaderboard>.Instance.OnTop50Fetched += PopulateGlobalLeaderboard;
        // Parks the global bars left from the previous visit, since OnHomeButtonClicked only parks
        // social ones.
        StartCoroutine(ResetGlobalPoolEntries());
        // Showing the login popup first makes PopulateLeaderboard and HandleOnLeaderboardUpdated
        // skip drawing for as long as it stays open.
        fbLoginPopUp.SetActive(true);
        OnSocialTabClicked();
        Singleton<FacebookManager>.Instance.GetScoresAsync();
        CheckIfResultsShouldBeDisplayed();

        if (Singleton<FacebookManager>.Instance.IsLoggedIn())
        {
            PopulateLeaderboard();
        }

        // The invite button needs both publish permissions and a closed login popup;
        // ShowInviteButtonAndLoadLB can show it later.
        if (Singleton<FacebookManager>.Instance.HasPublishPermissions() && !fbLoginPopUp.activeSelf)
        {
            ShowInviteButton();
        }
        else
        {
            HideInviteButton();
        }
        // Both scroll contents are moved back to y 0 so each list starts at its top; x and z are
        // kept.
        socialScrollContainer.transform.localPosition = new Vector3(socialScrollContainer.transform.localPosition.x, 0f, socialScrollContainer.transform.localPosition.z);
        globalScrollContainer.transform.localPosition = new Vector3(globalScrollContainer.transform.localPosition.x, 0f, globalScrollContainer.transform.localPosition.z);

        allowScrollGlobal = false;
        allowScrollSocial = false;
        didGlobalScrollOnce = false;
        // Update hides the wheel again on the next frame unless a top-50 fetch is pending for an
        // empty, visible global list.
        loadingWheel.SetActive(true);

        // Only the unavailable handler is subscribed here; it sends the player home with an alert
        // if the check fails.
        Singleton<InternetConnectionNotifier>.Instance.OnConnectionUnAvailable += Core_InternetConnectionChecker_Instance_OnConnectionUnAvailable;
        StartCoroutine(Singleton<InternetConnectionNotifier>.Instance.Check());
    }

    /// <summary>
    /// Leaves the screen, shows the alert, then removes itself so one failed check shows one alert,
    /// and releases the notifier so that the next check's first result raises its event again.
    /// </summary>
    void Core_InternetConnectionChecker_Instance_OnConnectionUnAvailable()
    {
        OnHomeButtonClicked();
        UiManager.Instance.alertScreen.gameObject.SetActive(true);
        UiManager.Instance.alertScreen.DisplayMessage("Please Check Internet Settings");
        Singleton<InternetConnectionNotifier>.Instance.OnConnectionUnAvailable -= Core_InternetConnectionChecker_Instance_OnConnectionUnAvailable;
        Singleton<InternetConnectionNotifier>.Instance.Release();
    }

    /// <summary>
    /// Removes both handlers after a successful check so a later check's result does not act on
    /// this screen.
    /// </summary>
    void Core_InternetConnectionChecker_Instance_OnConnectionAvailable()
    {
        Singleton<InternetConnectionNotifier>.Instance.OnConnectionUnAvailable -= Core_InternetConnectionChecker_Instance_OnConnectionUnAvailable;
        Singleton<InternetConnectionNotifier>.Instance.OnConnectionAvailable -= Core_InternetConnectionChecker_Instance_OnConnectionAvailable;
    }

    /// <summary>
    /// Undoes the OnEnable subscriptions and any connectivity handlers added by button clicks; the
    /// login-flow handlers from OnFBButtonClicked are removed by their own handlers.
    /// </summary>
    private void OnDisable()
    {
        Singleton<UserProfileManager>.Instance.OnAuthenticationSucceded -= OnGCClicked;
        Singleton<FacebookManager>.Instance.OnLoginFailed -= HandleOnFBLoginFailed;
        Singleton<FacebookManager>.Instance.OnLoginSucceeded -= HandleOnLoginSucceeded;
        Singleton<FacebookManager>.Instance.OnLeaderboardUpdated -= HandleOnLeaderboardUpdated;
        Singleton<FacebookManager>.Instance.OnFBProfileDataFetched -= HandleOnLoginSucceeded;
        Singleton<FacebookManager>.Instance.OnFBProfileDataFetched -= PopulateLeaderboard;
        Singleton<InternetConnectionNotifier>.Instance.OnConnectionUnAvailable -= Core_InternetConnectionChecker_Instance_OnConnectionUnAvailable;
        Singleton<InternetConnectionNotifier>.Instance.OnConnectionAvailable -= Core_InternetConnectionChecker_Instance_OnConnectionAvailable;
        Singleton<DatabaseWeeklyLeaderboard>.Instance.OnTop50Fetched -= PopulateGlobalLeaderboard;
    }

    /// <summary>
    /// The referral subscription is added once for the object's lifetime rather than on each
    /// enable.
    /// </summary>
    void Start()
    {
        Singleton<ReferralManager>.Instance.OnReferralBonusAvailable += Core_ReferralManager_Instance_OnReferralBonusAvailable;
    }

    void Core_ReferralManager_Instance_OnReferralBonusAvailable()
    {
        Singleton<ReferralManager>.Instance.NotifyPendingReferralBonusGemsEarned();
    }

    private void Update()
    {
        // Escape closes the info popup when it is open and otherwise leaves the screen.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (infoContainer.activeInHierarchy)
            {
                infoContainer.SetActive(false);
            }
            else
            {
                OnHomeButtonClicked();
            }
        }
        // Each frame this steps the scroll 0.05 toward the bottom, where
        // verticalNormalizedPosition is 0; from the top at 1 it takes 20 frames and stops once the
        // value reaches 0 or below.
        if (allowScrollGlobal && !didGlobalScrollOnce)
        {
            if (globalScroll.verticalNormalizedPosition > 0f)
            {
                globalScroll.verticalNormalizedPosition -= 0.05f;
            }
        }

        if (allowScrollSocial && !didSocialScrollOnce)
        {
            if (socialScroll.verticalNormalizedPosition > 0f)
            {
                socialScroll.verticalNormalizedPosition -= 0.05f;
            }
        }

        // The wheel shows only while the top-50 fetch is pending, the global container has no
        // children, the user is logged in and the container is visible; in every other frame it is
        // hidden.
        if (fetchingTop50 && globalScrollContainer.transform.childCount == 0
            && Singleton<FacebookManager>.Instance.IsLoggedIn() && globalScrollContainer.activeInHierarchy)
        {
            loadingWheel.SetActive(true);
            currentWeek.gameObject.SetActive(false);
            timeLeftAmountText.gameObject.SetActive(false);
        }
        else
        {
            loadingWheel.SetActive(false);
        }

        // When logged out, the week and time labels are hidden each frame, overriding
        // DisplayTimeLeftAndWeekNumber.
        if (!Singleton<FacebookManager>.Instance.IsLoggedIn())
        {
            currentWeek.gameObject.SetActive(false);
            timeLeftAmountText.gameObject.SetActive(false);
        }
    }

    void PopulateLeaderboard()
    {

        // StartCoroutine runs the reset up to its first yield at once, so the previous pass's
        // objects are parked before the list is cleared on the next line.
        StartCoroutine(ResetSocialPoolEntries());
        socialEntriesToReset.Clear();

        // Returning here after the reset leaves the friends list empty until permissions exist and
        // the popup closes.
        if (!Singleton<FacebookManager>.Instance.HasPublishPermissions() || fbLoginPopUp.activeSelf)
        {
            return;
        }

        LeaderBoardItem myEntry = fbLbEntries.Find(e => e.id == Singleton<FacebookManager>.Instance.UserID);


        fbLbEntries = SortEntriesByScore(fbLbEntries);

        // Children are collected into a list first so the transform is not iterated while being
        // changed; Destroy takes effect at the end of the frame. Pooled bars were already
        // reparented by the reset, so only other children are removed.
        List<GameObject> children = new List<GameObject>();
        foreach (Transform child in socialScrollContainer.transform) children.Add(child.gameObject);
        children.ForEach(child => Destroy(child));

        // The subtitle is parented first so it sits above every entry bar in sibling order.
        friendsSubtitle.transform.SetParent(socialScrollContainer.transform, false);
        friendsSubtitle.transform.localPosition = new Vector3(friendsSubtitle.transform.localPosition.x, friendsSubtitle.transform.localPosition.y, 0f);
        friendsSubtitle.transform.localScale = friendsSubtitleBar.transform.localScale;
        friendsSubtitle.transform.rotation = friendsSubtitleBar.transform.rotation;
        friendsSubtitle.SetActive(true);

        socialEntriesToReset.Add(friendsSubtitle);

        // Ranks follow the sorted order starting at 1, so entries with equal trophies still get
        // distinct consecutive ranks.
        int i = 0;

        for (int y = 0; y < fbLbEntries.Count; y++)
        {
            LeaderBoardItem entry = fbLbEntries.ElementAt(y);
            LeaderboardContentController entryBar = GetSocialLBEntryBarFromPool();

            entryBar.transform.SetParent(socialScrollContainer.transform, false);
            entryBar.transform.localPosition = new Vector3(entryBar.transform.localPosition.x, entryBar.transform.localPosition.y, 0f);
            entryBar.transform.localScale = leaderboardContentPrefab.transform.localScale;
            entryBar.transform.rotation = leaderboardContentPrefab.transform.rotation;
            entryBar.gameObject.SetActive(true);
            // Only the last bar gets true for the seventh argument; the final false marks this as
            // the friends pass, where the global pass passes true.
            if (y == fbLbEntries.Count - 1)
            {
                entryBar.Populate(i+=1, entry.name, entry.trophy, entry.id, divDict.ElementAt(0).fillColor, divDict.ElementAt(0).meColor, true, false);
            }
            else
            {
                entryBar.Populate(i+=1, entry.name, entry.trophy, entry.id, divDict.ElementAt(0).fillColor, divDict.ElementAt(0).meColor, false, false);
            }
            socialEntriesToReset.Add(entryBar.gameObject);
        }
    }

    /// <summary>
    /// Receives the top-50 rows, converts them into globalLbEntries, refreshes the week labels,
    /// clears the pending flag so Update can hide the wheel, then lays the board out.
    /// </summary>
    void PopulateGlobalLeaderboard(List<WeekTables.Entry> top50)
    {
        StopCoroutine(PopulateGlobalLeaderBoardCoRoutine());

        globalLbEntries.Clear();

        foreach (WeekTables.Entry entry in top50)
        {
            LeaderBoardItem leaderboardItem = new LeaderBoardItem(entry.UserName, entry.Score, entry.FacebookID);
            globalLbEntries.Add(leaderboardItem);
        }
        DisplayTimeLeftAndWeekNumber();
        fetchingTop50 = false;
        StartCoroutine(PopulateGlobalLeaderBoardCoRoutine());
    }

    IEnumerator PopulateGlobalLeaderBoardCoRoutine()
    {
        // The reset runs to its yield straight away, so the old global objects are parked before
        // the list is cleared.
        StartCoroutine(ResetGlobalPoolEntries());
        globalEntriesToReset.Clear();

        // If the global container is hidden nothing is laid out; the entries stay in
        // globalLbEntries but show only after the next fetch.
        if (globalScrollContainer.activeInHierarchy == false)
        {
            yield break;
        }
        // A logged-out player gets an empty global board.
        if (Singleton<FacebookManager>.Instance.IsLoggedIn())
        {
            if (globalLbEntries.Count > 0)
            {
                // The first division's header goes above the first entry.
                PlaceDivider(0);
            }
            

            // x counts entries in the current division, y is the division index into divDict, and
            // k is the rank, which carries on across divisions.
            int x = 0;
            int y = 0;
            int k = 0;
            // The loop never yields, so the whole list is laid out within the StartCoroutine call;
            // breakLoop only stops a pass that starts while it is still true.
            for (var i = 0; i < globalLbEntries.Count; i++)
            {

                if (breakLoop)
                {
                    yield break;
                }
                // With counts 3 and 7: entries 0–2 go under the first header; at i 3, x is 3, so y
                // becomes 1, the second header is placed and x restarts; at i 10 the third header
                // follows.
                if (x >= divDict.ElementAt(y).number)
                {
                    y++;
                    PlaceDivider(y);
                    x = 0;
                }

                LeaderBoardItem entry = globalLbEntries.ElementAt(i);
                LeaderboardContentController entryBar = GetGlobalLBEntryBarFromPool();

                entryBar.transform.SetParent(globalScrollContainer.transform, false);
                entryBar.transform.localPosition = new Vector3(entryBar.transform.localPosition.x, entryBar.transform.localPosition.y, 0f);
                entryBar.transform.localScale = leaderboardContentPrefab.transform.localScale;
                entryBar.transform.rotation = leaderboardContentPrefab.transform.rotation;
                entryBar.gameObject.SetActive(true);
                // Asks FacebookManager for each entry's profile image by its id.
                Singleton<FacebookManager>.Instance.GetImageFromID(entry.id);
                if (i == globalLbEntries.Count - 1)
                {
                    entryBar.Populate(k=k+1, entry.name, entry.trophy, entry.id, divDict.ElementAt(y).fillColor, divDict.ElementAt(y).meColor, true, true);
                }
                else
                {
                    entryBar.Populate(k=k+1, entry.name, entry.trophy, entry.id, divDict.ElementAt(y).fillColor, divDict.ElementAt(y).meColor, false, true);
                }
                globalEntriesToReset.Add(entryBar.gameObject);

                x++;
            }
        }
        yield return null;

    }

    /// <summary>
    /// Takes a free header, appends it after the container's current children, fills it from
    /// division i and records it so the next reset parks it.
    /// </summary>
    void PlaceDivider(int i)
    {
        GameObject divider = GetRankHeaderFromPool();
        divider.transform.SetParent(globalScrollContainer.transform, false);
        divider.transform.localPosition = new Vector3(divider.transform.localPosition.x, divider.transform.localPosition.y, 0f);
        divider.transform.rotation = divisionPrefab.transform.rotation;
        divider.transform.localScale = divisionPrefab.transform.localScale;
        divider.GetComponent<LeaderboardDivisionController>().Populate(divDict.ElementAt(i));
        divider.SetActive(true);
        globalEntriesToReset.Add(divider.gameObject);
    }

    /// <summary>
    /// The selected tab loses its shadow and takes selectedColor and selectedFont; only the panels
    /// switch, and no data is fetched.
    /// </summary>
    public void OnSocialTabClicked()
    {
        FirebaseAnalytics.LogEvent("Leaderboard_Social");
        subtitle.text = Singleton<LanguageManager>.Instance.Localise("Compete with friends");
        socialTabButton.GetComponent<Shadow>().enabled = false;
        globalTabButton.GetComponent<Shadow>().enabled = true;
        socialTabButton.GetComponent<Image>().color = selectedColor;
        globalTabButton.GetComponent<Image>().color = unselectedColor;
        socialTabText.font = selectedFont;
        globalTabText.font = unselectedFont;
        socialPanel.SetActive(true);
        globalPanel.SetActive(false);
    }

    public void OnGlobalTabClicked()
    {
        FirebaseAnalytics.LogEvent("Leaderboard_Global");
        subtitle.text = Singleton<LanguageManager>.Instance.Localise("Compete for Weekly trophies");
        socialTabButton.GetComponent<Shadow>().enabled = true;
        globalTabButton.GetComponent<Shadow>().enabled = false;
        socialTabButton.GetComponent<Image>().color = unselectedColor;
        globalTabButton.GetComponent<Image>().color = selectedColor;
        socialTabText.font = unselectedFont;
        globalTabText.font = selectedFont;

        socialPanel.SetActive(false);
        globalPanel.SetActive(true);

        // The global login button shows only while publish permissions are missing.
        if (Singleton<FacebookManager>.Instance.HasPublishPermissions())
        {
            if (globalFBButton.activeSelf == true)
            {
                globalFBButton.SetActive(false);
            }
        }
        else
        {
            if (globalFBButton.activeSelf == false)
            {
                globalFBButton.SetActive(true);
            }
        }

        CheckIfResultsShouldBeDisplayed();

        // Each visit to the tab starts the profile fetcher and a new top-50 request, whose result
        // arrives through OnTop50Fetched into PopulateGlobalLeaderboard.
        if (Singleton<DatabaseWeeklyLeaderboard>.Instance.ShowGlobalLB)
        {
            Singleton<DBWeeklyLeaderboardProfileFetcher>.Instance.BeginProcessAsync();
            fetchingTop50 = true;
            Singleton<DatabaseWeeklyLeaderboard>.Instance.FetchTop50Async();
        }
        else
        {
            currentWeek.gameObject.SetActive(false);
            timeLeftAmountText.gameObject.SetActive(false);
        }

        Singleton<InternetConnectionNotifier>.Instance.OnConnectionUnAvailable += Core_InternetConnectionChecker_Instance_OnConnectionUnAvailable;
        Singleton<InternetConnectionNotifier>.Instance.OnConnectionAvailable += Core_InternetConnectionChecker_Instance_OnConnectionAvailable;
        StartCoroutine(Singleton<InternetConnectionNotifier>.Instance.Check());

    }

    /// <summary>
    /// Returns to the main screen, flags any global pass to stop, and parks the friends bars;
    /// global bars are parked on the next OnEnable.
    /// </summary>
    public void OnHomeButtonClicked()
    {
        UiManager.Instance.mainScreen.gameObject.SetActive(true);
        breakLoop = true;
        StopCoroutine(PopulateGlobalLeaderBoardCoRoutine());
        StartCoroutine(ResetSocialPoolEntries());
        // The ad flag is stored as text and defaults to "false"; bool.Parse throws on anything
        // other than true or false in any letter case.
        UiManager.Instance.mainScreen.GetComponent<MainScreenController>().showScreenChangeAd = bool.Parse(PlayerPrefs.GetString("Ads.LB.Show", "false"));
        // Deactivating the screen runs OnDisable, which drops the event subscriptions.
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sends fbLink through FacebookManager's app invite and logs the tap.
    /// </summary>
    private void OnInviteButtonClicked()
    {
        FirebaseAnalytics.LogEvent("Leaderboard_FBInvite");
        Singleton<FacebookManager>.Instance.AppInvite(fbLink);
    }

    /// <summary>
    /// Shows and fills the week and time labels only when the global board is enabled, otherwise
    /// hides them.
    /// </summary>
    void DisplayTimeLeftAndWeekNumber()
    {
        if (!Singleton<DatabaseWeeklyLeaderboard>.Instance.ShowGlobalLB)
        {
            currentWeek.gameObject.SetActive(false);
            timeLeftAmountText.gameObject.SetActive(false);
            return;
        }

        currentWeek.gameObject.SetActive(true);
        timeLeftAmountText.gameObject.SetActive(true);
        OnTimeFetched();
    }

    /// <summary>
    /// With 3 days left the label reads 3 followed by the localised "days left"; with 1 it uses the
    /// single-day phrase; 0 or a negative count shows "Last day". The week label joins the
    /// localised "WEEK" with WeekTables' current week.
    /// </summary>
    void OnTimeFetched()
    {
        int daysLeft = Singleton<DatabaseWeeklyLeaderboard>.Instance.DaysLeft();
        string displayFormat = string.Empty;

        if (daysLeft > 1)
        {
            displayFormat = daysLeft + " " + Singleton<LanguageManager>.Instance.Localise("days left");
        }
        else if (daysLeft == 1)
        {
            displayFormat = Singleton<LanguageManager>.Instance.Localise("1 day left");
        }
        else
        {
            displayFormat = Singleton<LanguageManager>.Instance.Localise("Last day");
        }

        timeLeftAmountText.text = displayFormat;

        currentWeek.text = Singleton<LanguageManager>.Instance.Localise("WEEK") + " " + Singleton<Core.WeekTables>.Instance.CurrentWeek.ToString();
    }

    /// <summary>
    /// The results button appears only when the global board is enabled, a last played week above 0
    /// exists and the user is logged in; globalGroup moves to the anchor for whichever layout
    /// applies, and stays put when the board is disabled.
    /// </summary>
    void CheckIfResultsShouldBeDisplayed()
    {
        if (!Singleton<DatabaseWeeklyLeaderboard>.Instance.ShowGlobalLB)
        {
            HideResultsButton();
            return;
        }
        if (Singleton<DatabaseWeeklyLeaderboard>.Instance.LastPlayedWeek() > 0L)
        {
            if (Singleton<FacebookManager>.Instance.IsLoggedIn())
            {
                ShowResultsButton();
                globalGroup.transform.localPosition = withResultsPos.transform.localPosition;
            }
            else
            {
                HideResultsButton();
                globalGroup.transform.localPosition = withoutResultPos.transform.localPosition;
            }
        }
        else
        {
            HideResultsButton();
            globalGroup.transform.localPosition = withoutResultPos.transform.localPosition;
        }
    }

    /// <summary>
    /// The button label shows the last played week number.
    /// </summary>
    void ShowResultsButton()
    {
        resultsButton.SetActive(true);
        lastWeek.text = "WEEK " + Singleton<DatabaseWeeklyLeaderboard>.Instance.LastPlayedWeek().ToString();
    }

    void HideResultsButton()
    {
        resultsButton.SetActive(false);
    }

    void OnResultsClicked()
    {
        FirebaseAnalytics.LogEvent("Leaderboard_SeeLastResult");
        UiManager.Instance.resultScreen.SetActive(true);
    }

    /// <summary>
    /// Moves socialGroup to the invite anchor's x and y while keeping its own z.
    /// </summary>
    void ShowInviteButton()
    {
        inviteButton.SetActive(true);
        socialGroup.transform.localPosition = new Vector3(withInvitePos.transform.localPosition.x, withInvitePos.transform.localPosition.y, socialGroup.transform.localPosition.z);
    }

    void HideInviteButton()
    {
        inviteButton.SetActive(false);
        socialGroup.transform.localPosition = new Vector3(withoutInvitePos.transform.localPosition.x, withoutInvitePos.transform.localPosition.y, socialGroup.transform.localPosition.z);
    }

    /// <summary>
    /// Redraws the friends list and shows the invite button once publish permissions exist;
    /// PopulateLeaderboard still draws nothing while the login popup is open.
    /// </summary>
    public void ShowInviteButtonAndLoadLB()
    {
        if (Singleton<FacebookManager>.Instance.HasPublishPermissions())
        {
            PopulateLeaderboard();
            ShowInviteButton();
        }
    }

    /// <summary>
    /// Starts a login only when logged out; the three handlers subscribed here each remove all
    /// three, so only the first outcome (profile fetched, cancelled or failed) is handled.
    /// </summary>
    public void OnFBButtonClicked()
    {
        if (!Singleton<FacebookManager>.Instance.IsLoggedIn())
        {
            UiManager.Instance.leaderScreen.loginOverlay.SetActive(true);
            Singleton<FacebookManager>.Instance.OnFBProfileDataFetched += HandleOnFBProfileDataFetched;
            Singleton<FacebookManager>.Instance.OnLoginCancelled += Core_FacebookManager_Instance_OnLoginCancelled;
            Singleton<FacebookManager>.Instance.OnLoginFailed += HandleOnFBLoginFailed;
            Singleton<FacebookManager>.Instance.Login();
            Singleton<PlayersManager>.Instance.FBSignIn();
        }
    }


    /// <summary>
    /// Success path: hides the overlay and the login button, then drops the login-flow handlers.
    /// </summary>
    void HandleOnFBProfileDataFetched()
    {
        loginOverlay.SetActive(false);
        globalFBButton.SetActive(false);
        Singleton<FacebookManager>.Instance.OnFBProfileDataFetched -= HandleOnFBProfileDataFetched;
        Singleton<FacebookManager>.Instance.OnLoginCancelled -= Core_FacebookManager_Instance_OnLoginCancelled;
        Singleton<FacebookManager>.Instance.OnLoginFailed -= HandleOnFBLoginFailed;

    }

    /// <summary>
    /// Returns to the main screen, parks both lists, hides the overlay and deactivates this screen,
    /// which runs OnDisable, before showing the connection alert and dropping the login-flow
    /// handlers.
    /// </summary>
    void HandleOnFBLoginFailed()
    {
        UiManager.Instance.mainScreen.SetActive(true);
        StartCoroutine(ResetGlobalPoolEntries());
        StartCoroutine(ResetSocialPoolEntries());
        loginOverlay.SetActive(false);
        this.gameObject.SetActive(false);

        UiManager.Instance.alertScreen.gameObject.SetActive(true);
        FirebaseAnalytics.LogEvent("Leaderboard_FBLogin_Fail_NIN");
        UiManager.Instance.alertScreen.DisplayMessage("Please Check Internet Settings");

        Singleton<FacebookManager>.Instance.OnFBProfileDataFetched -= HandleOnFBProfileDataFetched;
        Singleton<FacebookManager>.Instance.OnLoginCancelled -= Core_FacebookManager_Instance_OnLoginCancelled;
        Singleton<FacebookManager>.Instance.OnLoginFailed -= HandleOnFBLoginFailed;
    }

    /// <summary>
    /// A cancelled login only hides the overlay; the player stays on the leaderboard.
    /// </summary>
    void Core_FacebookManager_Instance_OnLoginCancelled()
    {
        UiManager.Instance.leaderScreen.loginOverlay.SetActive(false);
        Singleton<FacebookManager>.Instance.OnFBProfileDataFetched -= HandleOnFBProfileDataFetched;
        Singleton<FacebookManager>.Instance.OnLoginCancelled -= Core_FacebookManager_Instance_OnLoginCancelled;
        Singleton<FacebookManager>.Instance.OnLoginFailed -= HandleOnFBLoginFailed;
    }

    /// <summary>
    /// Opens the info popup on its first page; the previous button uses this too.
    /// </summary>
    void OnInfoButtonClicked()
    {
        infoContainer.SetActive(true);
        infoPopUpPageOne.SetActive(true);
        infoPopUpPageTwo.SetActive(false);
    }

    /// <summary>
    /// Switches the info popup to its second page.
    /// </summary>
    void OnInfoNextClicked()
    {
        infoContainer.SetActive(true);
        infoPopUpPageOne.SetActive(false);
        infoPopUpPageTwo.SetActive(true);
    }

    void OnInfoContainerOKButtonClicked()
    {
        infoContainer.SetActive(false);
    }

    /// <summary>
    /// All the work happens before the yield, so it finishes inside the StartCoroutine call and
    /// callers can clear the list right after.
    /// </summary>
    IEnumerator ResetSocialPoolEntries()
    {
        for (int i = 0; i < socialEntriesToReset.Count; i++)
        {
            socialEntriesToReset[i].SetActive(false);
            socialEntriesToReset[i].transform.SetParent(UiManager.Instance.fb_ProfilePool.transform, false);
        }

        yield return null;
    }

    /// <summary>
    /// Same parking as the social reset, for the global bars and headers.
    /// </summary>
    IEnumerator ResetGlobalPoolEntries()
    {
        for (int i = 0; i < globalEntriesToReset.Count; i++)
        {
                globalEntriesToReset[i].SetActive(false);
                globalEntriesToReset[i].transform.SetParent(UiManager.Instance.fb_ProfilePool.transform, false);
        }
        yield return null;
    }
    /// <summary>
    /// Holds one row for either board; trophy is a long, friends scores arrive through an int
    /// conversion, and pic is never set here.
    /// </summary>
    public class LeaderBoardItem
    {
        public string name;
        public long trophy;
        public Texture2D pic;
        public string id;
        public LeaderBoardItem(string name, long trophy, string id)
        {
            this.name = name;
            this.trophy = trophy;
            this.id = id;
        }
    }
}

using Core;
using UnityEngine;
using UnityEngine.UI;
using Firebase.Analytics;


/// <summary>
/// Notification screen for a pending referral bonus.
/// </summary>
public class ReferralEarnedPendingNotificationScreen : MonoBehaviour
{
  /// <summary>
  /// The title.
  /// </summary>
  public Text title;
  /// <summary>
  /// The message.
  /// </summary>
  public Text message;
  /// <summary>
  /// The close button.
  /// </summary>
  public Button closeButton;

  private void Awake()
  {
    if (null == title)
    {
      throw new System.NullReferenceException("title");
    }
    if (null == message)
    {
      throw new System.NullReferenceException("message");
    }
    if (null == closeButton)
    {
      throw new System.NullReferenceException("closeButton");
    }
  }

  private void OnEnable()
  {
    // The pending amount is credited and cleared here, so each bonus is added once however often
    // the screen is enabled.
    Singleton<Wallet>.Instance.GemCount += Singleton<ReferralManager>.Instance.ReferralBonusEarnedInGemsPendingNotification;
    Singleton<Wallet>.Instance.SetGemsEarned(GameConfig.GemsEarnedMode.Referrals, Singleton<ReferralManager>.Instance.ReferralBonusEarnedInGemsPendingNotification);
    new UserInfo().Log();
    title.text = "Referral Bonus Received";
    message.text = "Your friend(s) used your code. You received " + Singleton<ReferralManager>.Instance.ReferralBonusEarnedInGemsPendingNotification + " gems";
    Singleton<ReferralManager>.Instance.ReferralBonusEarnedInGemsPendingNotification = 0;
    // Removed first, so repeated opens keep one handler on the close button.
    closeButton.onClick.RemoveListener(OnCloseButtonClicked);
    closeButton.onClick.AddListener(OnCloseButtonClicked);
  }

  private void OnCloseButtonClicked()
  {
    gameObject.SetActive(false);
  }
}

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
    // Gems are added every time the screen is enabled. The pending amount is only cleared on
    // close, so enabling it twice before closing adds the same bonus twice.
    Singleton<Wallet>.Instance.GemCount += Singleton<ReferralManager>.Instance.ReferralBonusEarnedInGemsPendingNotification;
    new UserInfo().Log();
    title.text = "Referral Bonus Received";
    message.text = "Your friend(s) used your code. You received " + Singleton<ReferralManager>.Instance.ReferralBonusEarnedInGemsPendingNotification + " gems";
    // A listener is added on every enable and never removed, so repeated opens stack handlers on
    // the close button.
    closeButton.onClick.AddListener(OnCloseButtonClicked);
  }

  private void OnCloseButtonClicked()
  {
    // Clearing to 0 after the credit in OnEnable means a later reopen adds nothing for this batch.
    Singleton<ReferralManager>.Instance.ReferralBonusEarnedInGemsPendingNotification = 0;
    gameObject.SetActive(false);
  }
}

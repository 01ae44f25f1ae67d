using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An opponent's tile on the waiting screen. It shows the opponent's name and holds the player ID
/// and picture name; the WaitingScreenPicController_new below it reads them to show the picture
/// through AvatarManager.
/// </summary>
public class WaitingForOppProfile : MonoBehaviour
{
    public Text nameText;

    // Empty until set, as a serialized string starts, which the picture reads as "not yet known".
    public string playerID { get; private set; } = string.Empty;

    public string profilePicName { get; private set; } = string.Empty;

    public void SetName(string playerName)
    {
        nameText.text = playerName;
    }

    public void SetPlayerID(string id)
    {
        playerID = id;
    }

    /// <summary>
    /// A picture that is already showing reads the name only when it is enabled, so it is enabled
    /// again to pick up the new one.
    /// </summary>
    public void SetProfilePic(string picName)
    {
        profilePicName = picName;

        foreach (WaitingScreenPicController_new picture in GetComponentsInChildren<WaitingScreenPicController_new>())
        {
            if (picture.enabled)
            {
                picture.enabled = false;
                picture.enabled = true;
            }
        }
    }
}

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
    public string playerID;
    public string profilePicName;

    public void SetName(string playerName)
    {
        nameText.text = playerName;
    }

    public void SetPlayerID(string id)
    {
        playerID = id;
    }

    public void SetProfilePic(string picName)
    {
        profilePicName = picName;
    }
}

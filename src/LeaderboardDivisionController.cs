/*
 * Fills a division header row with its background, colour, title and a medal sprite picked from
 * the title.
 */
using UnityEngine;

public class LeaderboardDivisionController : MonoBehaviour {

    public Sprite firstElementBG;
    public UnityEngine.UI.Image bg;
    public UnityEngine.UI.Text title;
    public Sprite diamondSprite, goldSprite, silverSprite, bronzeSprite;
    public UnityEngine.UI.Image medalImage;

    public void Populate(Division d)
    {
        // Only division number 3 gets the sliced firstElementBG sprite; all others have their
        // sprite cleared.
        if(d.number == 3)
        {
            bg.sprite = firstElementBG;
            bg.type = UnityEngine.UI.Image.Type.Sliced;
        }
        else
        {
            bg.sprite = null;
        }
        bg.color = d.divisionColor;
        title.text = d.title;

        // The medal is matched against localised names, so the title must equal the current
        // language's text exactly; a title matching none leaves the previous medal sprite.
        if(d.title == Core.Singleton<LanguageManager>.Instance.Localise("DIAMOND"))
        {
            medalImage.sprite = diamondSprite;
        }
        else if(d.title == Core.Singleton<LanguageManager>.Instance.Localise("GOLD"))
        {
            medalImage.sprite = goldSprite;
        }
        else if (d.title == Core.Singleton<LanguageManager>.Instance.Localise("SILVER"))
        {
            medalImage.sprite = silverSprite;
        }
        else if (d.title == Core.Singleton<LanguageManager>.Instance.Localise("BRONZE"))
        {
            medalImage.sprite = bronzeSprite;
        }
    }
}

/*
 * Each time it is enabled, it sets its Image sprite by game type: the classic sprite for Normal,
 * and the blitz sprite for every other type.
 */
using UnityEngine;

public class Bg : MonoBehaviour
{

    public Sprite bGTextureClassic;
    public Sprite bgTextureBlitz;


    void Awake()
    {
    }

    public void OnEnable()
    {
        if (Core.Singleton<GameStateManager>.Instance.CurrentGameType == GameStateManager.GameType.Normal)
        {
            transform.GetComponent<UnityEngine.UI.Image>().sprite = bGTextureClassic;
        }
        else
        {
            transform.GetComponent<UnityEngine.UI.Image>().sprite = bgTextureBlitz;
        }

    }

    private void Update()
    {

    }

}

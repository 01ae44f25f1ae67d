/*
 * Each frame, sets this RectTransform's width to the text's preferred width plus gap and keeps its
 * height.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContentTextFitter : MonoBehaviour
{
    RectTransform rt;
    public Text txt; // Assign text to this variable
    public int gap = 80;

    void Awake()
    {
        rt = gameObject.GetComponent<RectTransform>();
    }

    void Update()
    {
        rt.sizeDelta = new Vector2(txt.preferredWidth + gap, rt.rect.height);
    }
}

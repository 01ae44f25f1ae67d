using UnityEngine;

/// <summary>
/// Spreads the letters of the Text on the same object. Translated labels switch it off through
/// enabled.
/// </summary>
public class LetterSpacing : MonoBehaviour
{
}

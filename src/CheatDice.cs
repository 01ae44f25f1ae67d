using UnityEngine;

/// <summary>
/// A testing aid on the dice: when enabled, the face it holds replaces the rolled number.
/// It is off, and no face is entered, so every roll is the real one.
/// </summary>
public class CheatDice : MonoBehaviour
{
    public bool enableCheatDice;

    /// <summary>
    /// The entered face, or -1 when none is entered.
    /// </summary>
    public int GetDiceEntry()
    {
        return -1;
    }
}

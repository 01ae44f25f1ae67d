using UnityEngine;

/// <summary>
/// Sits on the blitz timer and holds the colour of the player who leads, as a
/// Utility.ColorChoices index, for the "Leads" banner.
/// </summary>
public class TeamLeads : MonoBehaviour
{
    public int currentColour;
}

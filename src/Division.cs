using UnityEngine;

/// <summary>
/// A ranking division entry. meColor is not set by the constructor, so it keeps its serialized or
/// default value.
/// </summary>
[System.Serializable]
public class Division
{
	public string title;
	public Color divisionColor;
	public int number;
	public Color fillColor;
	public Color meColor;

	public Division(string tt, Color dc, int n, Color fc)
	{
		title = tt;
		divisionColor = dc;
		number = n;
		fillColor = fc;
	}
}

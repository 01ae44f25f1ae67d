/*
 * Serializable record of a division's title, number and colours; the constructor sets four fields
 * and leaves meColor unset.
 */
using UnityEngine;

[System.Serializable]
public class Division
{
	public string title;
	public Color divisionColor;
	public int number;
	public Color fillColor;
	public Color meColor;

	public Division(string title, Color divisionColor, int number, Color fillColor)
	{
		this.title = title;
		this.divisionColor = divisionColor;
		this.number = number;
		this.fillColor = fillColor;
	}
}

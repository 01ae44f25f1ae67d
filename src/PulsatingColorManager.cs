using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out the shared materials for the board's pulses and the pack effect, one per colour,
/// loaded once. GridPulsate drives their "_PulsateValue" over time. pulsatingObjects holds the
/// pawns that pulse to show they can move, until StopAllPulsatingObjects stops them.
/// </summary>
public class PulsatingColorManager : Core.Singleton<PulsatingColorManager>
{
    public List<GameObject> pulsatingObjects = new List<GameObject>();

    private Material yellowPulsating, greenPulsating, bluePulsating, redPulsating, whitePulsating;
    private Material yellowPulsating2, greenPulsating2, bluePulsating2, redPulsating2, whitePulsating2;
    private Material yellowPack, greenPack, bluePack, redPack;

    private static Material Load(ref Material material, string name)
    {
        if (material == null)
        {
            material = (Material)Resources.Load("Materials/" + name, typeof(Material));
        }

        return material;
    }

    public Material GetYellowPulsatingMaterial()
    {
        return Load(ref yellowPulsating, "YellowPulsating");
    }

    public Material GetGreenPulsatingMaterial()
    {
        return Load(ref greenPulsating, "GreenPulsating");
    }

    public Material GetBluePulsatingMaterial()
    {
        return Load(ref bluePulsating, "BluePulsating");
    }

    public Material GetRedPulsatingMaterial()
    {
        return Load(ref redPulsating, "RedPulsating");
    }

    public Material GetWhitePulsatingMaterial()
    {
        return Load(ref whitePulsating, "WhitePulsating");
    }

    // A second set, so the slow base pulse (ContinuousPulsate2) and the white flash do not share a
    // value with the pulses above.
    public Material GetYellowPulsatingMaterial2()
    {
        return Load(ref yellowPulsating2, "YellowPulsating2");
    }

    public Material GetGreenPulsatingMaterial2()
    {
        return Load(ref greenPulsating2, "GreenPulsating2");
    }

    public Material GetBluePulsatingMaterial2()
    {
        return Load(ref bluePulsating2, "BluePulsating2");
    }

    public Material GetRedPulsatingMaterial2()
    {
        return Load(ref redPulsating2, "RedPulsating2");
    }

    public Material GetWhitePulsatingMaterial2()
    {
        return Load(ref whitePulsating2, "WhitePulsating2");
    }

    public Material GetYellowPackMaterial()
    {
        return Load(ref yellowPack, "YellowPack");
    }

    public Material GetGreenPackMaterial()
    {
        return Load(ref greenPack, "GreenPack");
    }

    public Material GetBluePackMaterial()
    {
        return Load(ref bluePack, "BluePack");
    }

    public Material GetRedPackMaterial()
    {
        return Load(ref redPack, "RedPack");
    }

    /// <summary>
    /// Puts every listed pawn back on its own material and empties the list.
    /// </summary>
    public void StopAllPulsatingObjects()
    {
        foreach (GameObject pulsatingObject in pulsatingObjects)
        {
            if (pulsatingObject != null)
            {
                pulsatingObject.GetComponent<GridPulsate>().StopContinuousPulsate();
            }
        }

        pulsatingObjects.Clear();
    }
}

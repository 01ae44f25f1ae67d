/*
 * Plays a wave effect in the current player's pack colour over rows of grid objects. Setting
 * start, or calling StartPulsate, picks the material by turn and launches PulsateGap, which fires
 * overlapping Pulsate waves. Each wave recolours one row at a time, holds it for speed seconds,
 * then restores that row's saved materials.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;

[System.Serializable]
public class PackFX : MonoBehaviour
{
    [System.Serializable]
    public class rows
    {
        public GameObject[] row;
    }

    public rows[] circles;
    /// <summary>
    /// Jagged array mirroring circles that holds each object's material while a wave overrides it;
    /// it is sized only in Start, so StartPulsate must not run before Start.
    /// </summary>
    public Material[][] circleMaterial;
    public Material packedColourMaterial;

    public bool start;
    public float speed;
    public int noOfTimes;
    private int times = 2;
    public int gap;
    public int noOfCircles;
    public float interval;

    void Start()
    {
        circleMaterial = new Material[circles.Length][];

        for (int a = 0; a < circles.Length; a++)
        {
            circleMaterial[a] = new Material[circles[a].row.Length];
        }
    }

    void Update()
    {
        // start works as a one-shot trigger and is cleared right after launching.
        if (start == true)
        {
            StartPulsate();
            start = false;
        }
    }

    public void StartPulsate()
    {

        // Player1 to Player4 map to yellow, green, blue and red; any other turn keeps the previous
        // material.
        switch (PlayersManager.Instance.playerTurn)
        {
            case PlayersManager.Turn.Player1:
                packedColourMaterial = (PulsatingColorManager.Instance.GetYellowPackMaterial());
                break;
            case PlayersManager.Turn.Player2:
                packedColourMaterial = (PulsatingColorManager.Instance.GetGreenPackMaterial());
                break;
            case PlayersManager.Turn.Player3:
                packedColourMaterial = (PulsatingColorManager.Instance.GetBluePackMaterial());
                break;
            case PlayersManager.Turn.Player4:
                packedColourMaterial = (PulsatingColorManager.Instance.GetRedPackMaterial());
                break;
        }

        StartCoroutine(PulsateGap());
    }
    IEnumerator PulsateGap()
    {
        for (int a = 0; a < noOfTimes; a++)
        {

            // Waves start speed*gap seconds apart and run concurrently: with speed 0.1, gap 2 and
            // noOfCircles 3, they begin at 0, 0.2 and 0.4 s, and the interval wait follows the
            // last wait.
            for (int b = 0; b < noOfCircles; b++)
            {
                StartCoroutine(Pulsate());
                yield return new WaitForSeconds(speed * gap);
            }
            yield return new WaitForSeconds(interval);
        }
    }

    IEnumerator Pulsate()
    {
        for (int a = 0; a < circles.Length; a++)
        {
            for (int b = 0; b < circles[a].row.Length; b++)
            {
                // Objects tagged Border save their renderer's shared material; the others save the
                // mat field of their GridPulsate component.
                if (circles[a].row[b].tag.Contains("Border"))
                {
                    circleMaterial[a][b] = (circles[a].row[b].GetComponent<Renderer>().sharedMaterial);
                }
                else
                {
                    circleMaterial[a][b] = (circles[a].row[b].GetComponent<GridPulsate>().mat);
                }

                circles[a].row[b].GetComponent<Renderer>().material = (packedColourMaterial);
            }

            yield return new WaitForSeconds(speed);

            for (int b = 0; b < circles[a].row.Length; b++)
            {
                circles[a].row[b].GetComponent<Renderer>().material = (circleMaterial[a][b]);
            }
        }
    }
}

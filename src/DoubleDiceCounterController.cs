/*
 * Shows a row of indicators for the double rolls left in the current game. On enable it rebuilds
 * the row from the prefab, sized by the stored per-game maximum. A coroutine then waits for the
 * versus intro to finish and lights the current game's allowance white, one every quarter second.
 * Until it completes, colorInit stays false and both public display calls do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections;

public class DoubleDiceCounterController : MonoBehaviour
{
    public GameObject indicatorPrefab;
    public GameObject indicatorHolder;

    List<GameObject> fullImageList = new List<GameObject>();
    List<GameObject> availableImageList = new List<GameObject>();

    private int maxDoubleRollCountPerGame;
    private bool colorInit = false;

    private void OnEnable()
    {
        colorInit = false;
        // Read fresh on each enable so the row follows the stored setting; a missing key gives 0
        // and an empty row.
        maxDoubleRollCountPerGame = PlayerPrefs.GetInt("MaximumDoubleRollCount.PerGame");

        // Children are copied into a list before Destroy runs, so indicators from a previous
        // enable are cleared without altering the transform being iterated.
        List<GameObject> childrenToDestroy = indicatorHolder.transform.OfType<Transform>().Select(child => child.gameObject).ToList();
        childrenToDestroy.ForEach(child => Destroy(child));
        fullImageList.Clear();

        for (int i = 0; i < maxDoubleRollCountPerGame; i++)
        {
            GameObject newGo = Instantiate(indicatorPrefab);
            newGo.transform.SetParent(indicatorHolder.transform);
            newGo.transform.localScale = indicatorPrefab.transform.localScale;
            newGo.transform.localRotation = indicatorPrefab.transform.localRotation;
            newGo.gameObject.SetActive(true);
            fullImageList.Add(newGo);
        }

        StartCoroutine(ShowRolls());
    }

    private IEnumerator ShowRolls()
    {
        while (UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().vsGameTextAnim.activeInHierarchy)
            yield return null;

        availableImageList.Clear();
        // Indicators beyond the current game's allowance keep the prefab colour and never join
        // availableImageList.
        for (int i = 0; i < UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().diceObject.GetMaximumDoubleRollCountForCurrentGame(); i++)
        {
            fullImageList[i].GetComponent<Image>().color = Color.white;
            availableImageList.Add(fullImageList[i]);
            yield return new WaitForSeconds(0.25f);
        }

        colorInit = true;
    }

    public void DoubleRollCountDisplay(int currentDoubleRollCountLeft)
    {
        if (!colorInit)
            return;

        if (availableImageList.Count > currentDoubleRollCountLeft)
        {
            // Example: 3 available and 1 left gives 2 removals, blackening the last two; a
            // negative count is clamped, so at most all are removed.
            int reduceCount = availableImageList.Count - Mathf.Max(currentDoubleRollCountLeft, 0);
            for (int i = 0; i < reduceCount; i++)
            {
                ReduceDoubleRollChance();
            }
        }

        else if (currentDoubleRollCountLeft > availableImageList.Count)
        {
            Debug.LogError("Inform Alex or Jordan :)");
        }
    }
    private void ReduceDoubleRollChance()
    {
        // Removes from the end, so the last-created indicators darken first.
        GameObject lastAvailableImage = availableImageList[availableImageList.Count - 1];
        lastAvailableImage.GetComponent<Image>().color = Color.black;
        availableImageList.Remove(lastAvailableImage);
    }

    public void ImageHighlight(bool state)
    {
        if (!colorInit)
            return;

        foreach (var image in availableImageList)
        {
            if (state)
                image.GetComponent<Image>().color = Color.white;
            else
                image.GetComponent<Image>().color = Color.grey;
        }
    }

    private void OnDisable()
    {
        // Cleared so display calls are ignored until the next enable's ShowRolls finishes.
        colorInit = false;
    }
}

/*
 * Drives a cell's pulsing highlight by swapping its renderer between a plain colour material and a
 * pulsating material, and animating that material's _PulsateValue float every frame. The colour
 * comes from the object's tag. Start loads the plain material from Resources. Each starter method
 * fetches the matching pulsating material from PulsatingColorManager, resets the shared time field
 * and sets a mode flag, and Update then advances whichever flags are set. The one-shot pulse and
 * the kill flash restore the plain material by themselves, while the two looping modes run until
 * StopContinuousPulsate; a cell with an arrow object shows the arrow instead of looping.
 */
using UnityEngine;

public class GridPulsate : MonoBehaviour
{
    /// <summary>
    /// Plain colour material, chosen from the tag in Start and put back whenever a pulse ends or is
    /// stopped.
    /// </summary>
    public Material mat;
    public Material pulsatingMaterial;
    /// <summary>
    /// Seconds elapsed in the current pulse cycle. All modes use this one field, and each starter
    /// method resets it to 0.
    /// </summary>
    public float time;
    public bool pulsate;
    public bool continuousPulsate;
    public bool continuousPulsate2;
    public float sinValue;
    public bool killPulsate;
    public GameObject arrow;
    void Start()
    {
        // Colour tags match by substring, so any tag containing "Green" counts, but White needs an
        // exact match; if nothing matches, mat keeps its inspector value.
        if (gameObject.tag.Contains("Green"))
        {
            mat = (Material)Resources.Load("Materials/Green", typeof(Material));
        }
        else if (gameObject.tag.Contains("Red"))
        {
            mat = (Material)Resources.Load("Materials/Red", typeof(Material));
        }
        else if (gameObject.tag.Contains("Yellow"))
        {
            mat = (Material)Resources.Load("Materials/Yellow", typeof(Material));
        }
        else if (gameObject.tag.Contains("Blue"))
        {
            mat = (Material)Resources.Load("Materials/Blue", typeof(Material));
        }
        else if (gameObject.tag == "White")
        {
            mat = (Material)Resources.Load("Materials/White", typeof(Material));
        }

        // Looping flags already set in the inspector make the cell start on the pulsating material
        // rather than the plain one.
        if (!continuousPulsate && !continuousPulsate2)
        {
            gameObject.GetComponent<Renderer>().material = mat;
        }
        else
        {
            gameObject.GetComponent<Renderer>().material = pulsatingMaterial;
        }
    }

    void OnEnable()
    {
        // On first activation Unity calls OnEnable before Start, so here mat still holds its
        // inspector value until Start loads it from Resources.
        if (!continuousPulsate && !continuousPulsate2)
        {
            gameObject.GetComponent<Renderer>().material = mat;
        }
        else
        {
            gameObject.GetComponent<Renderer>().material = pulsatingMaterial;
        }

        // Every re-enable hides the arrow, so EnableArrow has to be called again to show it.
        if (arrow != null)
        {
            DisableArrow();
        }
    }

    void Update()
    {
        if (pulsate)
        {
            // One-shot pulse: the value is (0.5 − time) × 2, falling from 1 to 0 over half a
            // second; at time 0.1 it is 0.8. At 0.5 the plain material comes back and the value is
            // zeroed.
            if (time < 0.5f)
            {
                time += Time.deltaTime;
                float x = 0.5f - time;
                pulsatingMaterial.SetFloat("_PulsateValue", x * 2f);
            }
            else
            {
                pulsate = false;
                time = 0;
                gameObject.GetComponent<Renderer>().material = mat;
                pulsatingMaterial.SetFloat("_PulsateValue", 0.0f);
            }
        }
        if (continuousPulsate2)
        {
            // The value is −sin(π·time)/4, running from 0 down to −0.25 at time 0.5 and back to 0
            // at 1; time then resets, so the cycle repeats.
            if (time < 1)
            {
                time += Time.deltaTime;
                sinValue = -Mathf.Sin(time * Mathf.PI);
                pulsatingMaterial.SetFloat("_PulsateValue", (sinValue / 4));
            }
            else
            {
                time = 0;
            }
        }
        if (continuousPulsate)
        {
            // Sawtooth: the value is 1 − time, so it drops from 1 to 0 each second (0.75 at time
            // 0.25) and then wraps.
            if (time < 1f)
            {
                time += Time.deltaTime;
                float x = 1f - time;
                pulsatingMaterial.SetFloat("_PulsateValue", x);
            }
            else
            {
                time = 0;
            }
        }
        if (killPulsate)
        {
            // Holds the value at 0.7 for about 0.07 s, then restores the plain material and clears
            // the flag.
            if (time < 0.07f)
            {
                time += Time.deltaTime;
                pulsatingMaterial.SetFloat("_PulsateValue", 0.7f);
            }
            else
            {
                time = 0;
                killPulsate = false;
                gameObject.GetComponent<Renderer>().material = mat;
                pulsatingMaterial.SetFloat("_PulsateValue", 0.0f);
            }
        }
    }

    public void Pulsate()
    {
        time = 0;
        pulsate = true;

        // If no tag branch matches, pulsatingMaterial keeps its previous value, and that value
        // must be non-null for the SetFloat below.
        if (gameObject.tag.Contains("Green"))
        {
            pulsatingMaterial = Core.Singleton<PulsatingColorManager>.Instance.GetGreenPulsatingMaterial();
        }
        else if (gameObject.tag.Contains("Red"))
        {
            pulsatingMaterial = Core.Singleton<PulsatingColorManager>.Instance.GetRedPulsatingMaterial();
        }
        else if (gameObject.tag.Contains("Yellow"))
        {
            pulsatingMaterial = Core.Singleton<PulsatingColorManager>.Instance.GetYellowPulsatingMaterial();
        }
        else if (gameObject.tag.Contains("Blue"))
        {
            pulsatingMaterial = Core.Singleton<PulsatingColorManager>.Instance.GetBluePulsatingMaterial();
        }
        else if (gameObject.tag == "White")
        {
            pulsatingMaterial = Core.Singleton<PulsatingColorManager>.Instance.GetWhitePulsatingMaterial();
        }

        // Zeroing first means the renderer never shows a value left on the material by an earlier
        // pulse.
        pulsatingMaterial.SetFloat("_PulsateValue", 0.0f);
        gameObject.GetComponent<Renderer>().material = pulsatingMaterial;
    }

    public void ContinuousPulsate()
    {
        // With an arrow, only the arrow is shown: continuousPulsate stays false and the material
        // is unchanged.
        if (arrow != null)
        {
            EnableArrow();
        }
        else
        {
            time = 0;
            continuousPulsate = true;
            if (gameObject.tag.Contains("Green"))
            {
                pulsatingMaterial = Core.Singleton<PulsatingColorManager>.Instance.GetGreenPulsatingMaterial();
            }
            else if (gameObject.tag.Contains("Red"))
            {
                pulsatingMaterial = Core.Singleton<PulsatingColorManager>.Instance.GetRedPulsatingMaterial();
            }
            else if (gameObject.tag.Contains("Yellow"))
            {
                pulsatingMaterial = Core.Singleton<PulsatingColorManager>.Instance.GetYellowPulsatingMaterial();
            }
            else if (gameObject.tag.Contains("Blue"))
            {
                pulsatingMaterial = Core.Singleton<PulsatingColorManager>.Instance.GetBluePulsatingMaterial();
            }
            else if (gameObject.tag == "White")
            {
                pulsatingMaterial = Core.Singleton<PulsatingColorManager>.Instance.GetWhitePulsatingMaterial();
            }

            pulsatingMaterial.SetFloat("_PulsateValue", 0.0f);
            gameObject.GetComponent<Renderer>().material = pulsatingMaterial;
        }
    }

    /// <summary>
    /// Clears the one-shot and both looping flags but not killPulsate, and puts back the plain
    /// material at once.
    /// </summary>
    public void StopContinuousPulsate()
    {
        continuousPulsate = false;
        continuousPulsate2 = false;
        pulsate = false;
        gameObject.GetComponent<Renderer>().material = mat;
        if (arrow != null)
        {
            DisableArrow();
        }
    }

    public void ContinuousPulsate2()
    {
        time = 0;
        continuousPulsate2 = true;

        // Uses the same tag matching as Pulsate, but with the manager's second set of materials.
        if (gameObject.tag.Contains("Green"))
        {
            pulsatingMaterial = Core.Singleton<PulsatingColorManager>.Instance.GetGreenPulsatingMaterial2();
        }
        else if (gameObject.tag.Contains("Red"))
        {
            pulsatingMaterial = Core.Singleton<PulsatingColorManager>.Instance.GetRedPulsatingMaterial2();
        }
        else if (gameObject.tag.Contains("Yellow"))
        {
            pulsatingMaterial = Core.Singleton<PulsatingColorManager>.Instance.GetYellowPulsatingMaterial2();
        }
        else if (gameObject.tag.Contains("Blue"))
        {
            pulsatingMaterial = Core.Singleton<PulsatingColorManager>.Instance.GetBluePulsatingMaterial2();
        }
        else if (gameObject.tag == "White")
        {
            pulsatingMaterial = Core.Singleton<PulsatingColorManager>.Instance.GetWhitePulsatingMaterial2();
        }

        pulsatingMaterial.SetFloat("_PulsateValue", 0.0f);
        gameObject.GetComponent<Renderer>().material = pulsatingMaterial;
    }

    public void KillPulsate()
    {
        time = 0;
        killPulsate = true;

        // Always the white second material, whatever the tag; Update sets its value on the next
        // frame.
        pulsatingMaterial = Core.Singleton<PulsatingColorManager>.Instance.GetWhitePulsatingMaterial2();

        gameObject.GetComponent<Renderer>().material = pulsatingMaterial;
    }
    public void EnableArrow()
    {
        // Outside local multiplayer the arrow appears only when the current turn, cast to int,
        // equals the selected colour's int value. In local multiplayer it always appears.
        if (Core.Singleton<GameStateManager>.Instance.CurrentGameMode != GameStateManager.GameMode.LocalMultiPlayer)
        {
            if ((int)Core.Singleton<PlayersManager>.Instance.playerTurn == (int)Core.Singleton<GamePlayManager>.Instance.playerSelectedColor)
            {
                arrow.SetActive(true);
            }
        }
        else
        {
            arrow.SetActive(true);
        }
    }

    public void DisableArrow()
    {
        arrow.SetActive(false);
    }
}

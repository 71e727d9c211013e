/*
 * Flashes red and blue UI overlays when a siren is within 50 units of the current camera,
 * switching between the two sets every 0.1 seconds through a chain of coroutines. Brightness grows
 * as the nearest siren gets closer, plus a shared extra amount set through additiveValue. With no
 * cops, or with the nearest siren 50 or more units away, every image is hidden and the chain is
 * stopped.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UISirens : MonoBehaviour {

    public Image[] Red;
    public Image[] Blue;

    Transform player;
    Transform closestCop;

    bool isRunning;

    static float m_additiveValue;
    /// <summary>
    /// Target brightness offset; the private m_additiveValue eases toward it at 1 per second
    /// instead of jumping.
    /// </summary>
    public static float additiveValue;
    void OnEnable()
    {
        for (int i = 0; i < Red.Length; i++)
        {
            Red[i].enabled = false;
        }

        for (int i = 0; i < Blue.Length; i++)
        {
            Blue[i].enabled = false;
        }

        // Cleared so that the first close frame after enabling starts a fresh flash chain.
        isRunning = false;
    }

    void Update()
    {
        if (ChaseAI.AllCops.Count > 0)
        {
            player = CameraManager.TransformCurrent;

            // Compares squared distances to avoid a square root per siren and takes one root after
            // the loop; index 0 is read, so a siren must exist whenever cops do.
            float dist = (SirenFlash.AllSirens[0].position - player.position).sqrMagnitude;
            closestCop = SirenFlash.AllSirens[0];

            for (int i = 0; i < SirenFlash.AllSirens.Count; i++)
            {
                float temp = (SirenFlash.AllSirens[i].position - player.position).sqrMagnitude;

                if (temp < dist)
                {
                    dist = temp;
                }
            }

            dist = Mathf.Sqrt(dist);

            if (m_additiveValue < additiveValue)
            {
                m_additiveValue += Time.deltaTime;

                if (m_additiveValue > additiveValue)
                    m_additiveValue = additiveValue;
            }
            else if (m_additiveValue > additiveValue)
            {
                m_additiveValue -= Time.deltaTime;

                if (m_additiveValue < additiveValue)
                    m_additiveValue = additiveValue;
            }

            if (dist < 50)
            {
                // isRunning keeps a second chain from starting while one is already cycling.
                if (!isRunning)
                {
                    StartCoroutine(red());
                }

                for (int i = 0; i < Red.Length; i++)
                {
                    // For example, at 25 units the base is 0.25 and at 0 units it is 0.5, before
                    // the offset is added.
                    Red[i].color = Color.red * (Mathf.Lerp(0.5f, 0, dist / 50) + m_additiveValue);
                }

                for (int i = 0; i < Blue.Length; i++)
                {
                    Blue[i].color = Color.blue * (Mathf.Lerp(0.5f, 0, dist / 50) + m_additiveValue);
                }
            }
            else
            {
                for (int i = 0; i < Red.Length; i++)
                {
                    Red[i].enabled = false;
                }

                for (int i = 0; i < Blue.Length; i++)
                {
                    Blue[i].enabled = false;
                }

                // Stopping the chain and clearing isRunning lets the next close approach start it
                // again.
                StopAllCoroutines();
                isRunning = false;
            }
        }
        else
        {
            for (int i = 0; i < Red.Length; i++)
            {
                Red[i].enabled = false;
            }

            for (int i = 0; i < Blue.Length; i++)
            {
                Blue[i].enabled = false;
            }

            StopAllCoroutines();
            isRunning = false;
        }
    }

    IEnumerator red()
    {
        isRunning = true;

        for (int i = 0; i < Red.Length; i++)
        {
            Red[i].enabled = true;
        }

        for (int i = 0; i < Blue.Length; i++)
        {
            Blue[i].enabled = false;
        }

        yield return new WaitForSeconds(0.1f);

        // Each step starts the next one before it ends, so red and blue keep alternating until
        // StopAllCoroutines.
        StartCoroutine(blue());
    }

    IEnumerator Between(bool b)
    {
        isRunning = true;

        for (int i = 0; i < Red.Length; i++)
        {
            Red[i].enabled = true;
        }

        for (int i = 0; i < Blue.Length; i++)
        {
            Blue[i].enabled = false;
        }

        yield return new WaitForSeconds(0.1f);

        if (b)
            StartCoroutine(blue());
        else
            StartCoroutine(red());
    }

    IEnumerator blue()
    {
        isRunning = true;

        for (int i = 0; i < Red.Length; i++)
        {
            Red[i].enabled = false;
        }

        for (int i = 0; i < Blue.Length; i++)
        {
            Blue[i].enabled = true;
        }

        yield return new WaitForSeconds(0.1f);

        StartCoroutine(red());
    }
}

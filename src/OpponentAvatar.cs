/*
 * Moves a UI marker for each opponent so it sits above its target on screen or, when the target is
 * behind the camera, at the panel edge in the target's direction. Every instance registers in a
 * shared static list, and the first entry re-sorts draw order once per frame. Each LateUpdate
 * fades the marker's graphics from their starting colors, hiding it past 250 units and briefly
 * while it switches between front and behind placement.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OpponentAvatar : MonoBehaviour
{
    /// <summary>
    /// Start adds each instance and OnDestroy removes it. List order decides which instance runs
    /// Sort.
    /// </summary>
    public static List<OpponentAvatar> Avatars = new List<OpponentAvatar>();
    private int counter = 0;

    public Transform target;
    public RectTransform CanvasRect;
    protected RectTransform m_transform;
    public Graphic[] images;

    Color[] defaultColors;

    float fade = 0f;
    float fadeTime = 0.25f;
    bool behind = false;

    bool animFade;
    bool permaFade;
    bool isFade;

    public static Vector3 offScreen
    {
        get
        {
            return new Vector3(-20000, 0, -20000);
        }
    }

    void Start()
    {
        Avatars.Add(this);

        m_transform = GetComponent<RectTransform>();
        m_transform.anchoredPosition = offScreen;

        images = GetComponentsInChildren<Graphic>(true);
        defaultColors = new Color[images.Length];
        for (int i = 0; i < images.Length; i++)
        {
            // The original colors are kept so fading changes only alpha and restores the authored
            // tint.
            defaultColors[i] = images[i].color;
        }
    }
    void OnDestroy()
    {
        Avatars.Remove(this);
    }

    /// <summary>
    /// Ranks each avatar by how many others are farther from the camera and uses that count as its
    /// sibling index, so nearer markers draw on top. For example, squared distances 4, 9 and 1 give
    /// indices 1, 0 and 2.
    /// </summary>
    public static void Sort()
    {
        float[] t = new float[Avatars.Count];
        Vector3 source = CameraManager.TransformCurrent.position;

        for (int j = 0; j < t.Length; j++)
        {
            t[j] = (Avatars[j].target.position - source).sqrMagnitude;
        }

        for (int j = 0; j < Avatars.Count; j++)
        {
            int index = 0;
            for (int k = 0; k < t.Length; k++)
            {
                if (k == j) { continue; }

                if (t[j] < t[k])
                {
                    index++;
                }
            }

            Avatars[j].m_transform.SetSiblingIndex(index);
        }
    }
    public void SetSprite(Sprite sprite)
    {
        transform.Find("AvatarImage").GetComponent<Image>().sprite = sprite;
    }
    public void SetName(string Name)
    {
        GetComponentInChildren<Text>(true).text = Name;
    }

    IEnumerator FadeAvatar()
    {
        animFade = true;
        yield return new WaitForSeconds(0.25f);
        animFade = false;
    }

    void LateUpdate()
    {
        if (!target)
        {
            Destroy(gameObject);
            return;
        }

        if (Avatars[0] == this)
        {
            Sort();
        }

        m_transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

        Transform current = CameraManager.TransformCurrent;

        float distanceSquared = (current.position - target.position).sqrMagnitude;

        // Comparing squared distance with 62500 avoids a square root, and markers fade out beyond
        // 250 units.
        permaFade = distanceSquared > 62500;// (250*250)

        // After a front/behind switch, animFade stays true for 0.25 seconds so the marker fades
        // out before it appears in its new place.
        if (isFade)
        {
            fadeTime -= Time.deltaTime;
            if (fadeTime < 0)
            {
                fadeTime = 0.25f;
                animFade = false;
                isFade = false;
            }
            else
            {
                animFade = true;
            }
        }
        else
        {
            fadeTime = 0.25f;
        }

        if (animFade || permaFade)
        {
            // Alpha moves by 4 per second and is clamped, so a full fade takes 0.25 seconds.
            fade -= Time.deltaTime * 4;
            fade = Mathf.Clamp01(fade);

            for (int i = 0; i < images.Length; i++)
            {
                Color color = defaultColors[i];
                color.a = fade;
                images[i].color = color;
            }
        }
        else
        {
            fade += Time.deltaTime * 4;
            fade = Mathf.Clamp01(fade);

            for (int i = 0; i < images.Length; i++)
            {
                Color color = defaultColors[i];
                color.a = fade;
                images[i].color = color;
            }

            Vector3 direction = target.position - current.position;
            // A negative dot product with the camera's forward means the target is behind the
            // camera.
            if (Vector3.Dot(direction, current.forward) < 0)
            {
                if (behind == false)
                {
                    // On the first frame behind, it only starts the switch fade and returns,
                    // skipping placement for this frame.
                    isFade = true;
                    behind = true;
                    return;
                }

                behind = true;

                RectTransform Parent = m_transform.parent as RectTransform;

                Vector2 min = Parent.rect.min;
                Vector2 max = Parent.rect.max;

                Vector3 vectorRelative = current.InverseTransformDirection(direction).normalized;

                // The camera-relative direction sets the edge position: sideways gives x, and the
                // forward component (negative here) gives y doubled. The clamp below keeps the
                // marker inside the parent rect.
                Vector2 newPosition = new Vector2(max.x * vectorRelative.x * 1, max.y * vectorRelative.z * 2);

                m_transform.anchoredPosition = newPosition;

                Vector2 resultPosition = m_transform.localPosition;
                resultPosition = new Vector2(Mathf.Clamp(resultPosition.x, min.x, max.x), Mathf.Clamp(resultPosition.y, min.y, max.y));
                m_transform.localPosition = resultPosition;
            }
            else
            {
                if (behind == true)
                {
                    isFade = true;
                    behind = false;
                    return;
                }
                behind = false;

                // The height above the target grows from 0.5 to 3 as squared distance rises from 0
                // to 400, that is, over the first 20 units.
                float offsetHeight = Mathf.Lerp(0.5f, 3f, distanceSquared/(20*20));
                
                Vector2 viewport = CameraManager.current.WorldToViewportPoint(target.position + current.up * offsetHeight);

                var customOffsetUP = new Vector2(0, CanvasRect.sizeDelta.y / 12f);

                // Maps viewport 0 to 1 onto canvas units centered on the middle. With a 1920 by
                // 1080 canvas, (0.75, 0.5) gives (480, 0), and then a twelfth of the height (90)
                // is added upward.
                Vector2 Viewport = new Vector2(viewport.x * CanvasRect.sizeDelta.x - CanvasRect.sizeDelta.x * 0.5f,
                    viewport.y * CanvasRect.sizeDelta.y - CanvasRect.sizeDelta.y * 0.5f);



                RectTransform Parent = m_transform.parent as RectTransform;

                Vector2 min = Parent.rect.min;
                Vector2 max = Parent.rect.max;

                Viewport += customOffsetUP;

                m_transform.anchoredPosition = Viewport;

                Vector2 resultPosition = m_transform.localPosition;
                resultPosition = new Vector2(Mathf.Clamp(resultPosition.x, min.x, max.x), Mathf.Clamp(resultPosition.y, min.y, max.y));
                m_transform.localPosition = resultPosition;
            }
        }
    }
}

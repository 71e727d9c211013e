/*
 * Renders a pannable, zoomable map into the RawImage named "Menu Map" by driving an orthographic
 * camera by hand. Each LateUpdate resizes the render texture to twice the image's size if needed,
 * then moves the view by touch, pinch or input axes. It then aligns the map icons and renders
 * once. When the image goes inactive, this object disables itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuMap : MonoBehaviour {

    private Camera camera;
    private RenderTexture rt;
    private RawImage image;


    public Vector2 maximumCorner;
    public Vector2 minimumCorner;

    public float minZoom;
    public float maxZoom;
    private Transform m_transform;


    void Awake () {
        camera = GetComponent<Camera>();
        // Disabled so the camera draws only through the explicit camera.Render call.
        camera.enabled = false;
        image = GameObjectExtension.Find("Menu Map").GetComponent<RawImage>();
        // The cast truncates the width before doubling, so a 400.7-pixel rect gives 800.
        lastWidth = (int)image.rectTransform.rect.width * 2;
        lastHeight = (int)image.rectTransform.rect.height * 2;
        rt = new RenderTexture((int)lastWidth, (int)lastHeight, 16);
        camera.targetTexture = rt;
        image.texture = rt;
	}

    public void Enable() {
        gameObject.SetActive(true);
    }

    public void Disable() {
        // Clears gesture state so the next touch starts a new drag or pinch instead of jumping
        // from an old position.
        touchLast = zoomLast = false;
        gameObject.SetActive(false);
    }

    void OnEnable() {
        m_transform = transform;
        Recenter();
        camera.orthographicSize = minZoom;
    }

    void OnDisable() {
    }

    public void Recenter() {
        // Centers the view over the player at a fixed height of 1100.
        m_transform.position = new Vector3(CarPhysics.PlayerTransform.position.x, 1100, CarPhysics.PlayerTransform.position.z);
    }

    Vector2 lastPosition;
    bool touchLast;
    float lastDistance;
    bool zoomLast;
    int lastWidth;
    int lastHeight;

	void LateUpdate () {
        if (!image.gameObject.activeInHierarchy) {
            Disable();
            return;
        }

        int width = (int)image.rectTransform.rect.width * 2;
        int height = (int)image.rectTransform.rect.height * 2;
        // The old texture is detached from the camera and the image before it is destroyed, then
        // replaced at the new size.
        if (width != lastWidth || height != lastHeight) {
            image.texture = null;
            camera.targetTexture = null;
            DestroyImmediate(rt);
            rt = new RenderTexture(width, height, 16);
            camera.targetTexture = rt;
            image.texture = rt;

            lastWidth = width;
            lastHeight = height;
        }

        if (Input.touchCount > 0) {
            if (Input.touchCount > 1) {
                // zoom
                float distance = (Input.GetTouch(0).position - Input.GetTouch(1).position).magnitude;
                // The first frame of a pinch only records the finger distance.
                if (zoomLast) {
                    float diff = distance - lastDistance;
                    diff = -diff;

                    float orthographicSize = camera.orthographicSize;
                    // Spreading the fingers by 4 pixels shrinks orthographicSize by 100, which
                    // zooms in; pinching zooms out, clamped to minZoom–maxZoom.
                    orthographicSize += diff * 25;

                    orthographicSize = Mathf.Clamp(orthographicSize, minZoom, maxZoom);
                    camera.orthographicSize = orthographicSize;
                }
                lastDistance = distance;
                zoomLast = true;
                touchLast = false;
            }
            else {
                if (touchLast) {
                    Vector2 change = Input.GetTouch(0).position - lastPosition;
                    change = -change * 5;
                    // Pan speed scales from minZoom/maxZoom at full zoom-in to 1 at full zoom-out.
                    // With zooms of 200 and 1000 at size 200, a 10-pixel drag moves 10 units (10 ×
                    // 5 × 0.2), opposite to the finger.
                    change *= Mathf.Lerp(minZoom / maxZoom, 1, Mathf.InverseLerp(minZoom, maxZoom, camera.orthographicSize) );
                    Vector3 newPos = m_transform.position;
                    newPos.x += change.x;
                    // maximumCorner.y and minimumCorner.y bound z.
                    if (newPos.x > maximumCorner.x) {
                        newPos.x = maximumCorner.x;
                    }
                    else if (newPos.x < minimumCorner.x) {
                        newPos.x = minimumCorner.x;
                    }

                    newPos.z += change.y;
                    if (newPos.z > maximumCorner.y) {
                        newPos.z = maximumCorner.y;
                    }
                    else if (newPos.z < minimumCorner.y) {
                        newPos.z = minimumCorner.y;
                    }

                    m_transform.position = newPos;
                }
                lastPosition = Input.GetTouch(0).position;
                zoomLast = false;
                touchLast = true;
            }
        }
        else {
            touchLast = zoomLast = false;

            Vector3 newPosition = m_transform.position;
            // Axis input pans at up to 4000 units per second, times the same zoom factor; unscaled
            // time keeps it working while the game is paused.
            newPosition.x += Input.GetAxisRaw("CameraRotateY") * Mathf.Lerp(minZoom / maxZoom, 1, Mathf.InverseLerp(minZoom, maxZoom, camera.orthographicSize)) * 4000 * Time.unscaledDeltaTime;
            newPosition.x = Mathf.Clamp(newPosition.x, minimumCorner.x, maximumCorner.x);

            newPosition.z += Input.GetAxisRaw("CameraRotateX") * Mathf.Lerp(minZoom / maxZoom, 1, Mathf.InverseLerp(minZoom, maxZoom, camera.orthographicSize)) * 4000 * Time.unscaledDeltaTime;
            newPosition.z = Mathf.Clamp(newPosition.z, minimumCorner.y, maximumCorner.y);

            m_transform.position = newPosition;


            float zoomAmt = Mathf.InverseLerp(minZoom, maxZoom, camera.orthographicSize);
            // Zoom works on the normalized 0–1 position, so holding the axis at 1 for a second
            // lowers it by 0.5; Lerp clamps the result back into range.
            zoomAmt += Input.GetAxisRaw("CameraZoomAndroid") * Time.unscaledDeltaTime * -0.5f;

            camera.orthographicSize = Mathf.Lerp(minZoom, maxZoom, zoomAmt);
        }

        // false selects each icon's far mesh.
        MiniMapIcons.AlignAll(m_transform, false);
        camera.Render();
	}

    void OnDestroy() {
        DestroyImmediate(rt);
    }
}

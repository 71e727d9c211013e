/*
 * Spawns one prefab per animation at start and makes each instance that animation's target. Each
 * frame, finished animations flagged for destruction have both their object and their animation
 * component destroyed. On teardown, any flagged objects that remain are destroyed too.
 */
using UnityEngine;

public class ObjectAnimator : MonoBehaviour {
    public ObjectAnimation[] Animations;
    public GameObject[] Prefabs;
    public bool[] DestroyWhenFinished;

    GameObject[] objects;

	// Use this for initialization
	void Start () {
        // The arrays match by index, so Prefabs and DestroyWhenFinished must be at least as long
        // as Animations.
        objects = new GameObject[Animations.Length];
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i] = Instantiate(Prefabs[i]);
            Animations[i].Target = objects[i].transform;
        }
    }
	
	// Update is called once per frame
	void Update () {
        for (int i = 0; i < Animations.Length; i++)
        {
            if (!Animations[i])
                continue;

            if (!Animations[i].isDone)
                continue;

            if (!DestroyWhenFinished[i])
                continue;

            if (!objects[i])
                continue;

            Destroy(objects[i]);
            Destroy(Animations[i]);
        }
    }

    private void OnDestroy()
    {
        for (int i = 0; i < objects.Length; i++)
        {
            if (!DestroyWhenFinished[i])
                continue;

            if (!objects[i])
                continue;

            Destroy(objects[i]);
        }
    }
}

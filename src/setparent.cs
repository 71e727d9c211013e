using UnityEngine;

public class setparent : MonoBehaviour
{
    public Transform parent;
    public  bool findtag;
    public string ObjectTag;
    private void OnEnable()
    {
        // With findtag set, only the parent field is filled in. The transform itself is not
        // re-parented on this pass.
        if (findtag == true)
        {
            this.parent = GameObject.FindWithTag(ObjectTag).transform;
        }
        else
        {
            this.transform.parent = this.parent;
        }
    }
}

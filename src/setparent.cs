using UnityEngine;

public class setparent : MonoBehaviour
{
    public Transform parent;
    public  bool findtag;
    public string ObjectTag;
    private void OnEnable()
    {
        // With findtag set, the parent is the object tagged ObjectTag.
        if (findtag == true)
        {
            this.parent = GameObject.FindWithTag(ObjectTag).transform;
            this.transform.parent = this.parent;
        }
        else
        {
            this.transform.parent = this.parent;
        }
    }
}

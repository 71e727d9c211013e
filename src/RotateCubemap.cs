/*
 * Publishes this object's rotation each frame as the global _SpecRot shader matrix.
 */
using UnityEngine;

public class RotateCubemap : MonoBehaviour
{
    void Update()
    {
        Matrix4x4 matrix = new Matrix4x4();
        matrix.SetTRS(Vector3.zero, transform.rotation, Vector3.one);

        Shader.SetGlobalMatrix("_SpecRot",matrix);
    }

}

/*
 * Each LateUpdate, builds a rotation from this object's Euler angles and publishes it as the
 * global shader matrix _SpecRot. The angles pass through optional per-axis negation, an added
 * offset, a second negation and per-axis scaling, in that order.
 */
using UnityEngine;

public class SpecularTest : MonoBehaviour
{
    private void LateUpdate()
    {
        var eulers = transform.eulerAngles;

        if (invertX)
        {
            eulers.x = -eulers.x;
        }
        if (invertY)
        {
            eulers.y = -eulers.y;
        }
        if (invertZ)
        {
            eulers.z = -eulers.z;
        }

        // For example, y 30 with invertY and Add.y 10 gives -30 + 10 = -20, and InvertY then makes
        // it 20.
        eulers += Add;

        if (InvertX)
        {
            eulers.x = -eulers.x;
        }
        if (InvertY)
        {
            eulers.y = -eulers.y;
        }
        if (InvertZ)
        {
            eulers.z = -eulers.z;
        }

        eulers.x *= Multiply.x;
        eulers.y *= Multiply.y;
        eulers.z *= Multiply.z;

        // Translation is zero and scale is one, so the matrix holds only the rotation.
        var mat = new Matrix4x4();
        mat.SetTRS(Vector3.zero, Quaternion.Euler(eulers), Vector3.one);

        Shader.SetGlobalMatrix("_SpecRot", mat);
    }

    public bool invertX;
    public bool invertY;
    public bool invertZ;

    public Vector3 Add;
    public bool InvertX;
    public bool InvertY;
    public bool InvertZ;
    public Vector3 Multiply = new Vector3(1, 1, 1);
}

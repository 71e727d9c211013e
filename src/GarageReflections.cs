/*
 * On start, publishes four cubemaps and a fixed rotation matrix as global shader properties, so
 * any shader reading these names sees them. In the scene named Menu, it also sets bloom intensity
 * and threshold first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GarageReflections : MonoBehaviour {
    public Cubemap Reflections;
    public Cubemap Specular;
    public Cubemap Metallic;
    public Cubemap Matte;

    void Start() {
        if (SceneManager.GetActiveScene().name.Equals("Menu")) {
            CameraManager.SetBloomIntensity(0.8f);
            CameraManager.SetBloomThreshold(0.8f);
        }
        Shader.SetGlobalTexture("_CarCube", Reflections);
        Shader.SetGlobalTexture("_SpecCube", Specular);
        Shader.SetGlobalTexture("_MetallicCube", Metallic);
        Shader.SetGlobalTexture("_MatteCube", Matte);
        Matrix4x4 specRotation = new Matrix4x4();
        // SetTRS overwrites every entry of the all-zero matrix, giving a pure 90 degree turn about
        // X with no offset and unit scale.
        specRotation.SetTRS(Vector3.zero, Quaternion.Euler(90, 0, 0), new Vector3(1, 1, 1));
        Shader.SetGlobalMatrix("_SpecRot", specRotation);
    }
}

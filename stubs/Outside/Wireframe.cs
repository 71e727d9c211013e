// Stand-in for a wireframe renderer script (Wireframe): keeps its settings; draws nothing.
using UnityEngine;

public class Wireframe : MonoBehaviour
{
    public Material lineMaterial;
    public float lineWidth = 1f;
    public int size;
    public bool render_mesh_normaly = true;
    public bool render_lines_1st;
    public bool render_lines_2nd;
    public bool render_lines_3rd;
}

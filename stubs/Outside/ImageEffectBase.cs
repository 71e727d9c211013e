// Stand-in for the standard image-effect base class (UnityStandardAssets.ImageEffects.ImageEffectBase):
// a camera script with a `shader` and a `material` made from it on first use.
using System;
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    [RequireComponent(typeof(Camera))]
    public class ImageEffectBase : MonoBehaviour
    {
        public Shader shader;
        [NonSerialized] Material m_Material;

        /// <summary>An effect without a shader turns itself off.</summary>
        protected virtual void Start()
        {
            if (shader == null) enabled = false;
        }

        protected Material material
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = new Material(shader);
                    m_Material.hideFlags = HideFlags.HideAndDontSave;
                }
                return m_Material;
            }
        }

        protected virtual void OnDisable()
        {
            if (m_Material) DestroyImmediate(m_Material);
        }
    }
}

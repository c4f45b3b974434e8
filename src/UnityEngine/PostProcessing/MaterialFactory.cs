/*
 * Creates post-processing materials from shader names and caches one per name until Dispose
 * destroys them all.
 */
using System.Collections.Generic;

namespace UnityEngine.PostProcessing 
{
    public sealed class MaterialFactory : System.IDisposable
    {
        Dictionary<string, Material> m_Materials;

        public MaterialFactory()
        {
            m_Materials = new Dictionary<string, Material>();
        }

        public Material Get(string shaderName)
        {
            Material material;

            // Example: "Hidden/Post FX/Bloom" becomes material "PostFX - Bloom". With no slash,
            // LastIndexOf gives -1, so the whole name is kept. An unknown shader throws instead of
            // caching.
            if (!m_Materials.TryGetValue(shaderName, out material))
            {
                var shader = Shader.Find(shaderName);

                if (shader == null)
                {
                    throw new System.ArgumentException(string.Format("Shader not found ({0})", shaderName));
                }

                material = new Material(shader)
                {
                    name = string.Format("PostFX - {0}", shaderName.Substring(shaderName.LastIndexOf("/") + 1)),
                    hideFlags = HideFlags.DontSave
                };

                m_Materials.Add(shaderName, material);
            }

            return material;
        }

        public void Dispose()
        {
            foreach (var mat in m_Materials.Values)
            {
                GraphicsUtils.Destroy(mat);
            }

            // After clearing, a later Get creates fresh materials.
            m_Materials.Clear();
        }
    }
}

/*
 * Creates post-processing materials on demand and caches them, one per shader name. Get looks up
 * or builds the material, and Dispose destroys every cached material and empties the cache. After
 * Dispose, a later Get builds fresh materials.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.PostProcessing
{
    public sealed class MaterialFactory : IDisposable
    {
        /// <summary>
        /// Keyed by the full shader name as passed to Get, so two spellings of the same shader give
        /// two materials.
        /// </summary>
        private Dictionary<string, Material> m_Materials;

        public MaterialFactory()
        {
            m_Materials = new Dictionary<string, Material>();
        }

        public Material Get(string shaderName)
        {
            Material material;

            // Cache hits return the same Material instance on every call, so callers share it and
            // should not destroy it themselves.
            if (!m_Materials.TryGetValue(shaderName, out material))
            {
                var shader = Shader.Find(shaderName);
                // A name that does not resolve throws, and nothing is cached, so the next call
                // with that name searches again.
                if (shader == null)
                    throw new ArgumentException(string.Format("Shader not found ({0})", shaderName));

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
            var enumerator = m_Materials.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var material = enumerator.Current.Value;
                GraphicsUtils.Destroy(material);
            }

            // Clearing after destruction stops Get from handing out destroyed materials.
            m_Materials.Clear();
        }
    }
}

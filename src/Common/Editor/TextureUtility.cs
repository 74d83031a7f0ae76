/*
 * Finds textures by name for editor use. Embedded icons are looked up first through
 * Resources.Load, then in a cache, and finally by scanning the manifest resources of the
 * assemblies listed by ReflectionHelpers. Built-in textures are found by scanning every loaded
 * Texture once per requested name and caching the hits.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

using System.Linq;

namespace EVLETEC.Wonderland
{
    public static class TextureUtility
    {

        private static readonly Dictionary<string, Texture2D> _embeddedTextures = new Dictionary<string, Texture2D>();
        private static List<string> _ignoredLibs = new string[]{"mscorlib","System"}.ToList();
        private static Dictionary<string, Texture> _builtInTextures = new Dictionary<string, Texture>();

        /// <summary>
        /// Gets the texture embedded on a resource file
        /// </summary>
        /// <returns>The texture.</returns>
        /// <param name="texturePath">Texture path.</param>
        public static Texture2D GetEmbeddedIcon(string texturePath)
        {
            // A Resources asset with this path takes priority even over a cached embedded texture.
            Texture2D texture = Resources.Load(texturePath) as Texture2D;
            if (texture != null) return texture;
            // The null and height checks make a destroyed or empty cached texture get reloaded
            // instead of returned.
            if (_embeddedTextures.ContainsKey(texturePath) && _embeddedTextures[texturePath] != null && _embeddedTextures[texturePath].height > 0)
            {
                return _embeddedTextures[texturePath];
            }

            //Load Texture
            texture = new Texture2D(128, 128);

            foreach (Assembly a in ReflectionHelpers.Assemblies)
            {
                if (a.IsDynamic || _ignoredLibs.Contains(a.GetName().Name)) continue;
                foreach (string name in a.GetManifestResourceNames())
                {
                    // Matches the second-to-last dot segment. For example,
                    // "Ns.Editor.Resources.icon.png" splits into five parts, and parts[3] "icon"
                    // matches texturePath "icon".
                    string[] parts = name.Split('.');
                    if (parts.Length > 1 && parts[parts.Length - 2] == texturePath)
                    {
                        using (Stream stream = a.GetManifestResourceStream(name))
                        {
                            if (stream != null)
                            {
                                // LoadImage resizes the texture to the decoded image's dimensions.
                                texture.LoadImage(stream.ReadAllBytes());
                                texture.name = Path.GetFileName(texturePath);
                                texture.filterMode = FilterMode.Trilinear;
                                _embeddedTextures[texturePath] = texture;
                            }
                        }
                        // Returns after the first resource whose name matches, even if no stream
                        // was available for it.
                        return texture;
                    }
                }
            }
            return texture;
        }

        /// <summary>
        /// Gets the built in texture.
        /// </summary>
        /// <returns>The built in texture.</returns>
        /// <param name="name">Texture name.</param>
        public static Texture GetBuiltInTexture(string name)
        {
            // Only names not yet cached trigger a scan of all loaded textures. A name that is
            // never found is not stored, so each later request for it scans again.
            if(!_builtInTextures.ContainsKey(name))
            {
                List<Object> builtInTextures = new List<Object>(Resources.FindObjectsOfTypeAll(typeof(Texture)));
                
                foreach (Object o in builtInTextures)
                {
                    Texture t = (Texture)o;
                    if (t.name == name)
                    {
                        // If several loaded textures share the name, the last one found is the one
                        // kept.
                        _builtInTextures[name] = t;
                    }
                }
                Texture found;
                return _builtInTextures.TryGetValue(name, out found) ? found : null;
            }
            else
            {
                return _builtInTextures[name];
            }
        }
    }
}

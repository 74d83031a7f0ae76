/*
 * An AssetField whose Load returns the referenced asset as a Texture, fetched through
 * AssetBundles.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EVLETEC.Wonderland
{
    [Serializable]
    public class TextureField : AssetField
    {
        public async Task<Texture> Load() => await AssetBundles.LoadAsset<Texture>(BundledAsset);
    }
}

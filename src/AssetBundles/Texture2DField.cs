/*
 * An AssetField whose Load returns the referenced asset as a Texture2D, fetched through
 * AssetBundles.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EVLETEC.Wonderland
{
    [Serializable]
    public class Texture2DField : AssetField
    {
        public async Task<Texture2D> Load() => await AssetBundles.LoadAsset<Texture2D>(BundledAsset);
    }
}

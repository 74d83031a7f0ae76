/*
 * An AssetField whose Load returns the referenced asset as a Material, fetched through
 * AssetBundles.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EVLETEC.Wonderland
{
    [Serializable]
    public class MaterialField : AssetField
    {
        public async Task<Material> Load() => await AssetBundles.LoadAsset<Material>(BundledAsset);
    }
}

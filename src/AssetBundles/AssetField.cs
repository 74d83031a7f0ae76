/*
 * A serializable reference to an asset by Path, Bundle and Asset name; Load builds a BundledAsset
 * from Bundle and Asset and hands it to AssetBundles.LoadAsset.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EVLETEC.Wonderland
{
    [Serializable]
    public class AssetField
    {
        [SerializeField]
        public string Path, Bundle, Asset;

        public BundledAsset BundledAsset => new BundledAsset(Bundle, Asset);

        public virtual async Task<T> Load<T>() where T : UnityEngine.Object => await AssetBundles.LoadAsset<T>(BundledAsset);
    }
}

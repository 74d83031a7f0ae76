/*
 * A scene reference that loads either by Path through SceneManager or from its bundle through
 * AssetBundles, as a single or an additive scene.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EVLETEC.Wonderland
{
    [Serializable]
    public class SceneField : AssetField
    {
        public async Task Load(bool additive = false)
        {
            // Path is used only when it is set and either bundles are not initialized or
            // Bundle/Asset are incomplete; with an empty Path, AssetBundles.LoadScene is called in
            // every case.
            if((!AssetBundles.Initialized || !BundledAsset.IsValid) && !string.IsNullOrEmpty(Path))
            {
                await SceneManager.LoadSceneAsync(Path, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            } else
            {
                await AssetBundles.LoadScene(BundledAsset, additive);
            }
        }
    }
}

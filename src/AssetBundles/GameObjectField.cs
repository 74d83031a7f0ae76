/*
 * An AssetField whose Load returns the referenced asset as a GameObject, fetched through
 * AssetBundles.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EVLETEC.Wonderland
{
    [Serializable]
    public class GameObjectField : AssetField
    {
        public async Task<GameObject> Load() => await AssetBundles.LoadAsset<GameObject>(BundledAsset);
    }
}

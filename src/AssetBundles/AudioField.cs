/*
 * An AssetField whose Load returns the referenced asset as an AudioClip, fetched through
 * AssetBundles.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EVLETEC.Wonderland
{
    [Serializable]
    public class AudioField : AssetField
    {
        public async Task<AudioClip> Load() => await AssetBundles.LoadAsset<AudioClip>(BundledAsset);
    }
}

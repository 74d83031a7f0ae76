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
            if((!AssetBundles.Initialized || !BundledAsset.IsValid) && !string.IsNullOrEmpty(Path))
            {
                await SceneManager.LoadSceneAsync(Path, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            } else
            {
                await AssetBundles.LoadScene(BundledAsset, additive);
            }
        }
    }

    [Serializable]
    public class AudioField : AssetField
    {
        public async Task<AudioClip> Load() => await AssetBundles.LoadAsset<AudioClip>(BundledAsset);
    }

    [Serializable]
    public class MaterialField : AssetField
    {
        public async Task<Material> Load() => await AssetBundles.LoadAsset<Material>(BundledAsset);
    }

    [Serializable]
    public class GameObjectField : AssetField
    {
        public async Task<GameObject> Load() => await AssetBundles.LoadAsset<GameObject>(BundledAsset);
    }

    [Serializable]
    public class TextureField : AssetField
    {
        public async Task<Texture> Load() => await AssetBundles.LoadAsset<Texture>(BundledAsset);
    }

    [Serializable]
    public class Texture2DField : AssetField
    {
        public async Task<Texture2D> Load() => await AssetBundles.LoadAsset<Texture2D>(BundledAsset);
    }

    [Serializable]
    public struct BundledAsset : IEquatable<BundledAsset>
    {
        public string Bundle, Asset;

        public BundledAsset(string bundle = "", string asset = "")
        {
            Bundle = bundle;
            Asset = asset;
        }

        public bool IsValid => !string.IsNullOrEmpty(Bundle) && !string.IsNullOrEmpty(Asset);
        
        public override string ToString()
        {
            return $"BundledAsset[Bundle: {Bundle} Asset: {Asset}]";
        }

        public bool Equals(BundledAsset other)
        {
            return Bundle == other.Bundle && Asset == other.Asset;
        }

        public override int GetHashCode()
        {
            var hash = (Bundle?.GetHashCode() ?? 0) ^ (Asset?.GetHashCode() ?? 0);
            if(hash == 0) return Asset?.GetHashCode() ?? 0;
            return hash;
        }
    }

    [Serializable]
    public class AssetField
    {
        [SerializeField]
        public string Path, Bundle, Asset;

        public BundledAsset BundledAsset => new BundledAsset(Bundle, Asset);

        public virtual async Task<T> Load<T>() where T : UnityEngine.Object => await AssetBundles.LoadAsset<T>(BundledAsset);
    }
}

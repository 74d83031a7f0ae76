/*
 * Identifies an asset by bundle name and asset name, with value equality on both names; IsValid
 * requires both to be non-empty.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EVLETEC.Wonderland
{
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
            // When both names hash alike, as with equal names, the XOR is zero, so the hash of
            // Asset alone is returned instead.
            if(hash == 0) return Asset?.GetHashCode() ?? 0;
            return hash;
        }
    }
}

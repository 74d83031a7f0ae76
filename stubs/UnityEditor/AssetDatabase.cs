// Stand-in for Unity's AssetDatabase. Plain: Refresh (the reimport of changed files is the editor's; the files on
// disk are already what the code reads).
namespace UnityEditor
{
    public static class AssetDatabase
    {
        public static void Refresh() { }
    }
}

// Stand-in for UnityEngine.Resources: assets come from Engine.RegisterResource.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            assets.TryGetValue(path ?? "", out var asset);
            return new ResourceRequest { asset = asset as T, isDone = true };
        }

        /// <summary>
        /// Does nothing here, where Unity frees the asset's loaded data.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }
}

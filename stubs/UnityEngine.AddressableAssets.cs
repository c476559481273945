// Stand-in for the engine's addressable assets: loads answer at once from an address table that the host's part fills.
using System;
using System.Collections.Generic;

namespace UnityEngine.AddressableAssets
{
    public struct AsyncOperationHandle<T>
    {
        internal T result;

        public T WaitForCompletion() => result;
    }

    [Serializable]
    public class AssetReference
    {
        public string key;

        public AssetReference(string guid)
        {
            key = guid;
        }

        public object RuntimeKey => key;
    }

    public static class Addressables
    {
        private static readonly Dictionary<object, Object> table = new Dictionary<object, Object>();

        /// <summary>
        /// Stand-in only: puts an asset at an address; a GameObject becomes a prefab asset.
        /// </summary>
        public static void Register(object key, Object asset)
        {
            if (asset is GameObject go)
                go.sceneHandle = Engine.AssetHandle;
            table[key] = asset;
        }

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
            => new AsyncOperationHandle<T> { result = table.TryGetValue(key, out Object o) ? o as T : null };
    }
}

// Stand-in for the game engine's asset bundles: a bundle file that exists answers from a table that the host's
// part fills for that file's name (assets by name, scene paths).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private static readonly Dictionary<string, Dictionary<string, Object>> assets = new Dictionary<string, Dictionary<string, Object>>();
        private static readonly Dictionary<string, List<string>> scenePaths = new Dictionary<string, List<string>>();
        private string file;

        /// <summary>
        /// Stand-in only: puts an asset into the table of the bundle file with that name; a GameObject becomes a prefab asset.
        /// </summary>
        public static void Register(string fileName, string assetName, Object asset)
        {
            if (asset is GameObject go)
                go.sceneHandle = Engine.AssetHandle;
            Table(assets, fileName)[assetName] = asset;
        }

        /// <summary>
        /// Stand-in only: lists a scene path in the bundle file with that name.
        /// </summary>
        public static void RegisterScene(string fileName, string scenePath) => Table(scenePaths, fileName).Add(scenePath);

        private static T Table<T>(Dictionary<string, T> tables, string fileName) where T : new()
        {
            if (!tables.TryGetValue(fileName, out T table))
                tables[fileName] = table = new T();
            return table;
        }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
                return null;
            return new AssetBundle { file = Path.GetFileName(path), name = Path.GetFileName(path) };
        }

        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(file, out var table) && table.TryGetValue(name, out Object o) ? o as T : null;

        public string[] GetAllScenePaths() => scenePaths.TryGetValue(file, out var paths) ? paths.ToArray() : new string[0];

        public void Unload(bool unloadAllLoadedObjects) => DestroyImmediate(this);
    }
}

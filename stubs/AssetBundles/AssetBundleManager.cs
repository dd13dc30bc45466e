/*
 * Stand-in for the asset-bundle manager the episodes use: only the members the project calls. The
 * manifest is a plain list of bundle names at the source URL; a bundle is fetched from
 * <source URL><name> into a cache folder under Application.persistentDataPath. Bundles are missing
 * art, so loading a level from one only loads the level by name through SceneManager.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
    public class AssetBundleManager : MonoBehaviour
    {
        public enum LogMode
        {
            All,
            JustErrors
        }

        private static readonly HashSet<string> LoadedBundles = new HashSet<string>();
        private static AssetBundleManager _host;

        public static LogMode logMode = LogMode.All;

        internal static string BaseDownloadingURL { get; private set; }

        /// <summary>The bundle names of the manifest; null until a manifest was read.</summary>
        public static string[] AssetBundleManifestObject { get; internal set; }

        internal static string CachePath(string assetBundleName)
        {
            var folder = Path.Combine(Application.persistentDataPath, "AssetBundles");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, assetBundleName);
        }

        internal static void Log(string message)
        {
            if (logMode == LogMode.All)
                Debug.Log("[AssetBundleManager] " + message);
        }

        public static void SetSourceAssetBundleURL(string absolutePath)
        {
            BaseDownloadingURL = absolutePath;
        }

        public static AssetBundleLoadManifestOperation Initialize(bool refresh)
        {
            return new AssetBundleLoadManifestOperation(refresh);
        }

        public static bool IsCached(string assetBundleName)
        {
            return File.Exists(CachePath(assetBundleName));
        }

        /// <summary>Null when the manifest is not read or does not list the bundle.</summary>
        public static AssetBundleDownloadOperation DownloadBundle(string assetBundleName)
        {
            if (AssetBundleManifestObject == null || !AssetBundleManifestObject.Contains(assetBundleName))
                return null;
            return new AssetBundleDownloadOperation(assetBundleName);
        }

        /// <summary>
        /// In this stub isAdditive and async are ignored and nothing is returned. A coroutine
        /// checks the cache file and, one frame later, replaces the active scene by name.
        /// </summary>
        public static void LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive, bool async)
        {
            if (_host == null)
                _host = new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
            _host.StartCoroutine(LoadLevel(assetBundleName, levelName));
        }

        private static IEnumerator LoadLevel(string assetBundleName, string levelName)
        {
            if (!IsCached(assetBundleName))
            {
                Debug.LogError("Asset bundle " + assetBundleName + " is not downloaded.");
                yield break;
            }
            LoadedBundles.Add(assetBundleName);
            Log("Loaded " + assetBundleName);
            yield return null;
            SceneManager.LoadScene(levelName);
        }

        /// <summary>
        /// In this stub unloadAll is ignored, and the name only leaves the set of loaded bundles.
        /// </summary>
        public static void UnloadAssetBundle(string assetBundleName, bool unloadAll)
        {
            if (LoadedBundles.Remove(assetBundleName))
                Log("Unloaded " + assetBundleName);
        }
    }

    /// <summary>An operation yielded from a coroutine; it starts its fetch when it first runs.</summary>
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        private WWW _www;

        public object Current { get { return null; } }

        public string Error { get; protected set; }

        public bool MoveNext()
        {
            if (_www == null)
            {
                if (Begin())
                    return false;
                _www = new WWW(AssetBundleManager.BaseDownloadingURL + Name);
            }
            if (!_www.isDone)
                return true;
            Error = _www.error;
            if (string.IsNullOrEmpty(Error))
                Finish(_www.bytes);
            else
                Debug.LogError("Fetching " + Name + " failed: " + Error);
            return false;
        }

        public void Reset() { }

        protected abstract string Name { get; }

        /// <summary>Returns true when the operation is done without a fetch.</summary>
        protected virtual bool Begin() { return false; }

        protected abstract void Finish(byte[] bytes);
    }

    public class AssetBundleLoadManifestOperation : AssetBundleLoadOperation
    {
        private readonly bool _refresh;

        public AssetBundleLoadManifestOperation(bool refresh) { _refresh = refresh; }

        protected override string Name { get { return "manifest"; } }

        protected override bool Begin()
        {
            var cached = AssetBundleManager.CachePath(Name);
            if (_refresh || !File.Exists(cached))
                return false;
            Read(File.ReadAllBytes(cached));
            return true;
        }

        protected override void Finish(byte[] bytes)
        {
            File.WriteAllBytes(AssetBundleManager.CachePath(Name), bytes);
            Read(bytes);
        }

        private static void Read(byte[] bytes)
        {
            // In this stub the manifest is plain text with one bundle name per line and blank
            // lines dropped. No AssetBundleManifest is built.
            AssetBundleManager.AssetBundleManifestObject = System.Text.Encoding.UTF8.GetString(bytes)
                .Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0).ToArray();
        }
    }

    public class AssetBundleDownloadOperation : AssetBundleLoadOperation
    {
        private readonly string _name;

        public AssetBundleDownloadOperation(string assetBundleName) { _name = assetBundleName; }

        protected override string Name { get { return _name; } }

        protected override void Finish(byte[] bytes)
        {
            File.WriteAllBytes(AssetBundleManager.CachePath(_name), bytes);
            AssetBundleManager.Log("Downloaded " + _name);
        }
    }
}

/*
 * Loads Addressables assets by address or reference and caches one entry per runtime key, so
 * repeated requests share a single load task. Each entry is created and stored before its
 * Addressables load starts, and a TaskCompletionSource turns that load's completion callback into
 * a Task. Load state is read from whether the stored task has completed. Instantiation awaits the
 * same shared task and then looks up a component on the new object. Unloading removes the entry
 * and releases the reference. Failures surface as AssetLoadException, with messages built from a
 * type hint and a location hint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Galnefen.AssetManagement
{
using TooltipAttribute = UnityEngine.TooltipAttribute;
using HeaderAttribute = UnityEngine.HeaderAttribute;
using SerializeField = UnityEngine.SerializeField;
using Range = UnityEngine.RangeAttribute;
using Multiline = UnityEngine.MultilineAttribute;
using TextArea = UnityEngine.TextAreaAttribute;
using Color = UnityEngine.Color;

    public class AssetManager
    {

        /// <summary>
        /// Keyed by the reference's RuntimeKey cast to string; each entry keeps the asset type it
        /// was first requested as.
        /// </summary>
        protected readonly Dictionary<string, AssetData> assets = new Dictionary<string, AssetData>();

        public int numLoadedOrLoadingAssets => assets.Count;

        public bool IsLoaded(string address)
        {
            // Wraps the string in an AssetReference so the lookup uses the same RuntimeKey-based
            // key as the reference overloads.
            return IsLoaded(new AssetReference(address));
        }

        public bool IsLoaded(AssetReference reference)
        {
            return GetLoadState(reference) == AssetLoadState.Loaded;
        }

        public bool IsLoading(string address)
        {
            return IsLoading(new AssetReference(address));
        }

        public bool IsLoading(AssetReference reference)
        {
            return GetLoadState(reference) == AssetLoadState.Loading;
        }

        public Task<AssetType> Load<AssetType>(string address, string assetTypeHint = null)
            where AssetType : UnityEngine.Object
        {
            // Passing the address keeps it for error messages; the reference overloads pass null,
            // so their messages fall back to the runtime key.
            var assetData = LoadAsset<AssetType>(new AssetReference(address), address, assetTypeHint);
            return assetData.loadAssetTask;
        }

        public Task<AssetType> Load<AssetType>(AssetReference reference, string assetTypeHint = null)
            where AssetType : UnityEngine.Object
        {
            var assetData = LoadAsset<AssetType>(reference, null, assetTypeHint);
            return assetData.loadAssetTask;
        }

        public Task<AssetType[]> Load<AssetType>(IEnumerable<string> addresses, string assetTypeHint = null)
            where AssetType : UnityEngine.Object
        {
            // All loads start together; WhenAll returns results in input order and faults if any
            // single load fails.
            return Task.WhenAll(addresses.Select(address => Load<AssetType>(address, assetTypeHint)));
        }

        public Task<AssetType[]> Load<AssetType>(IEnumerable<AssetReference> references, string assetTypeHint = null)
            where AssetType : UnityEngine.Object
        {
            return Task.WhenAll(references.Select(reference => Load<AssetType>(reference, assetTypeHint)));
        }

        public bool Unload(string address)
        {
            return UnloadAsset(new AssetReference(address));
        }

        public bool Unload(AssetReference reference)
        {
            return UnloadAsset(reference);
        }

        public int Unload(IEnumerable<string> addresses)
        {
            // Count with a predicate runs Unload on every item and returns how many were actually
            // tracked, so an untracked address adds 0.
            return addresses.Count(address => Unload(address));
        }

        public int Unload(IEnumerable<AssetReference> references)
        {
            return references.Count(reference => Unload(reference));
        }

        public int UnloadAll()
        {
            // The values are copied to a list first because each Unload removes from the
            // dictionary, which would otherwise break the enumeration.
            return assets.Values.ToList().Count(assetData => Unload(assetData.reference));
        }

        public Task<AssetType> Instantiate<AssetType>(string address, string assetTypeHint = null)
            where AssetType : MonoBehaviour
        {
            // Prefabs are always loaded as GameObject, so an address first loaded under another
            // type fails the cast in LoadAsset.
            return InstantiateAsset<AssetType>(
                LoadAsset<GameObject>(new AssetReference(address), address, assetTypeHint));
        }

        public Task<AssetType> Instantiate<AssetType>(AssetReferenceGameObject reference, string assetTypeHint = null)
            where AssetType : MonoBehaviour
        {
            return InstantiateAsset<AssetType>(LoadAsset<GameObject>(reference, null, assetTypeHint));
        }

        public Task<AssetType[]> Instantiate<AssetType>(IEnumerable<string> addresses, string assetTypeHint = null)
            where AssetType : MonoBehaviour
        {
            return Task.WhenAll(addresses.Select(address => Instantiate<AssetType>(address, assetTypeHint)));
        }

        public Task<AssetType[]> Instantiate<AssetType>(IEnumerable<AssetReferenceGameObject> references, string assetTypeHint = null)
            where AssetType : MonoBehaviour
        {
            return Task.WhenAll(
                references.Select(reference => Instantiate<AssetType>(reference, assetTypeHint)));
        }

        private AssetLoadState GetLoadState(AssetReference reference)
        {
            var runtimeKey = (string)reference.RuntimeKey;

            if (!assets.ContainsKey(runtimeKey)) return AssetLoadState.Unloaded;
            // A stored entry reports Loading until its task completes; a faulted task also counts
            // as completed, so a failed load reports Loaded.
            return assets[runtimeKey].loadProgressTask.IsCompleted
                ? AssetLoadState.Loaded
                : AssetLoadState.Loading;
        }

        protected virtual AssetData<AssetType> LoadAsset<AssetType>(AssetReference reference, string address, string assetTypeHint = null)
            where AssetType : UnityEngine.Object
        {
            // A null hint becomes "asset", which gives messages such as "Could not load asset with
            // address ...".
            if (assetTypeHint == null) assetTypeHint = "asset";

            if (reference == null)
                throw new AssetLoadException($"Could not load {assetTypeHint} with null asset reference");
            var runtimeKey = (string)reference.RuntimeKey;

            AssetData<AssetType> assetData;
            if (assets.ContainsKey(runtimeKey))
            {
                try
                {
                    // The first request fixes the entry's type: an entry created as
                    // AssetData<GameObject> and later requested as Texture2D fails this cast, and
                    // the error names both types.
                    assetData = (AssetData<AssetType>)assets[runtimeKey];
                }
                catch (InvalidCastException e)
                {
                    throw new AssetLoadException(
                        $"Could not cast {assetTypeHint} with {GetLocationHint(address, runtimeKey)} from \"{assets[runtimeKey].type}\" (which it was first loaded with) to \"{typeof(AssetType)}\": {e.Message}");
                }
            }
            else
            {
                assetData = new AssetData<AssetType>
                {
                    reference = reference,
                    address = address,
                    typeHint = assetTypeHint,
                    loadAssetTask = null
                };
                // The entry is stored before the load starts, so a request made during loading
                // finds it and shares the pending task instead of starting a second load.
                assets.Add(runtimeKey, assetData);

                // Initialize the asset load task. A load that fails to start takes its entry
                // with it, so a later request finds no entry without a task.
                try
                {
                    assetData.loadAssetTask = LoadAssetUsingAddressables(assetData);
                }
                catch
                {
                    assets.Remove(runtimeKey);
                    throw;
                }
            }
            return assetData;
        }

        protected virtual bool UnloadAsset(AssetReference reference)
        {
            var runtimeKey = (string)reference.RuntimeKey;
            if (assets.ContainsKey(runtimeKey))
            {
                var assetData = assets[runtimeKey];
                assets.Remove(runtimeKey);
                // Releasing during a load only produces a warning; the entry is already gone, so a
                // later Load starts a fresh load.
                if (!assetData.loadProgressTask.IsCompleted) Debug.LogWarning(
                    $"Asset {assetData.typeHint} with {assetData.locationHint} was unloaded before it finished loading, this may or may not cause issues...");
                assetData.reference.ReleaseAsset();
                return true;
            }
            else return false;
        }

        private Task<AssetType> LoadAssetUsingAddressables<AssetType>(AssetData<AssetType> assetData)
            where AssetType : UnityEngine.Object
        {
            // The TaskCompletionSource turns the handle's Completed callback into a Task; the
            // handler removes itself, so it runs once per handle.
            var source = new TaskCompletionSource<AssetType>();
            var handle = assetData.reference.LoadAssetAsync<AssetType>();
            void onLoadCompleted(AsyncOperationHandle<AssetType> completedHandle)
            {
                handle.Completed -= onLoadCompleted;
                // A null Result counts as a failure even without an exception, so a task that
                // succeeds never yields a null asset to awaiting callers.
                if (completedHandle.OperationException != null || completedHandle.Result == null)
                {
                    string errorDetails = completedHandle.OperationException?.Message ?? "load asset task returned a null result";
                    string errorMessage = $"Could not load {assetData.typeHint} with {assetData.locationHint} as {assetData.type}: {errorDetails}";
                    source.SetException(new AssetLoadException(errorMessage));
                }
                else
                {
                    source.SetResult(completedHandle.Result);
                }
            }
            // This check runs before subscribing and throws synchronously, so the exception leaves
            // LoadAsset directly rather than through the task.
            if (!handle.IsValid())
            {
                string errorMessage = $"Could not load {assetData.typeHint} with {assetData.locationHint} as \"{assetData.type}\": invalid async operation handle (possibly due to trying to load the same asset twice)";
                throw new AssetLoadException(errorMessage);
            }

            handle.Completed += onLoadCompleted;
            return source.Task;
        }

        protected async Task<AssetType> InstantiateAsset<AssetType>(AssetData<GameObject> assetData)
            where AssetType : UnityEngine.Object
        {
            // Awaiting the shared load task means several instantiations of one address need only
            // one load, and a failed load rethrows here.
            var prefab = await assetData.loadAssetTask;
            var instantiated = UnityEngine.Object.Instantiate(prefab);

            if (instantiated == null)
            {
                throw new AssetLoadException($"Could not instantiate {assetData.typeHint} with {assetData.locationHint}: instantiated GameObject was null");
            }

            // Only the root object's components are searched.
            var component = instantiated.GetComponent<AssetType>();

            if (component == null)
            {
                throw new AssetLoadException($"Could not instantiate {assetData.typeHint} with {assetData.locationHint}: GameObject did not have a component of type \"{typeof(AssetType)}\"");
            }

            return component;
        }

        private static string GetLocationHint(string address, string runtimeKey)
        {
            // address?.Trim().Length is null for a null address, and that comparison is false, so
            // null or whitespace-only addresses fall through to the runtime key and then to the
            // fixed text.
            if (address?.Trim().Length > 0) return $"address \"{address}\"";
            if (runtimeKey?.Trim().Length > 0) return $"runtime key \"{runtimeKey}\"";
            return $"null or empty runtime key";
        }

        /// <summary>
        /// A non-generic base lets entries of different asset types share one dictionary;
        /// loadProgressTask exposes the typed task without its result type for state checks.
        /// </summary>
        protected abstract class AssetData
        {
            public AssetReference reference;
            public abstract Type type { get; }
            public string runtimeKey => (string)reference.RuntimeKey;

            public string address;

            public string typeHint;

            public string locationHint => AssetManager.GetLocationHint(address, runtimeKey);

            public abstract Task loadProgressTask { get; }
        }

        protected class AssetData<AssetType> : AssetData
        {
            public Task<AssetType> loadAssetTask;
            public override Type type => typeof(AssetType);
            public override Task loadProgressTask => loadAssetTask;
        }

        public class AssetLoadException : Exception
        {
            public AssetLoadException() : base() { }

            public AssetLoadException(string message) : base(message) { }

            public AssetLoadException(string message, Exception inner) : base(message, inner) { }
        }

        private enum AssetLoadState
        {
            Unloaded = 1,
            Loading = 2,
            Loaded = 3
        }
    }
}

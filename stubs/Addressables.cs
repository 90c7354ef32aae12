// Stand-in for Unity's Addressables and ResourceManager packages (not their code). Addressables.catalog
// plays the content build's catalog, mapping runtime keys to assets; loads complete on the next frame,
// fail with InvalidKeyException for a key the catalog lacks, and an AssetReference refuses a second
// load until its asset is released.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    internal class Operation<T>
    {
        internal T result;
        internal Exception exception;
        internal bool done;
        internal bool released;
        internal Action<AsyncOperationHandle<T>> completed;
        readonly TaskCompletionSource<T> source = new TaskCompletionSource<T>();

        internal Task<T> task => source.Task;

        internal void Complete(T value, Exception error)
        {
            result = value;
            exception = error;
            done = true;
            if (error != null) Debug.LogException(error);
            completed?.Invoke(new AsyncOperationHandle<T>(this));
            source.SetResult(value);
        }
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal readonly Operation<TObject> operation;

        internal AsyncOperationHandle(Operation<TObject> operation) { this.operation = operation; }

        public TObject Result => operation.result;
        public Exception OperationException => operation.exception;
        public bool IsDone => operation.done;
        public AsyncOperationStatus Status => !operation.done ? AsyncOperationStatus.None : operation.exception == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
        public Task<TObject> Task => operation.task;

        public bool IsValid() => operation != null && !operation.released;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => operation.completed += value;
            remove => operation.completed -= value;
        }

        internal void Release() => operation.released = true;
    }
}

namespace UnityEngine.ResourceManagement
{
    public class ResourceManager
    {
        /// <summary>Completes with the result of the operation that callback starts once dependentOp is done.</summary>
        public AsyncOperationHandle<TObject> CreateChainOperation<TObject, TObjectDependency>(AsyncOperationHandle<TObjectDependency> dependentOp, Func<AsyncOperationHandle<TObjectDependency>, AsyncOperationHandle<TObject>> callback)
        {
            var chain = new Operation<TObject>();
            void Start(AsyncOperationHandle<TObjectDependency> dependency)
            {
                if (dependency.OperationException != null)
                {
                    chain.Complete(default, dependency.OperationException);
                    return;
                }
                var next = callback(dependency);
                if (next.IsDone) chain.Complete(next.Result, next.OperationException);
                else next.Completed += h => chain.Complete(h.Result, h.OperationException);
            }
            if (dependentOp.IsDone) Start(dependentOp);
            else dependentOp.Completed += Start;
            return new AsyncOperationHandle<TObject>(chain);
        }

        public AsyncOperationHandle<TObject> CreateCompletedOperation<TObject>(TObject result, string errorMsg)
        {
            var operation = new Operation<TObject>();
            operation.Complete(result, string.IsNullOrEmpty(errorMsg) ? null : new Exception(errorMsg));
            return new AsyncOperationHandle<TObject>(operation);
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key) : base($"No asset found for key '{key}'") { }
    }

    public static class Addressables
    {
        public static readonly Dictionary<object, Object> catalog = new Dictionary<object, Object>();

        public static ResourceManager ResourceManager { get; } = new ResourceManager();

        internal static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            var operation = new Operation<T>();
            PlayerLoop.nextFrame.Add(() =>
            {
                if (!catalog.TryGetValue(key, out var asset)) operation.Complete(default, new InvalidKeyException(key));
                else if (asset is T typed) operation.Complete(typed, null);
                else operation.Complete(default, new InvalidCastException($"Asset '{key}' is a {asset.GetType().Name}, not a {typeof(T).Name}"));
            });
            return new AsyncOperationHandle<T>(operation);
        }

        public static bool ReleaseInstance(GameObject instance)
        {
            // This stub destroys any GameObject it is given and always returns true. Unity's
            // Addressables.ReleaseInstance returns false for an object that Addressables did not
            // instantiate.
            Object.Destroy(instance);
            return true;
        }

        /// <summary>
        /// This stub only marks the handle as no longer valid. The asset stays in the catalog and
        /// nothing is unloaded, whereas Unity lowers the asset's reference count and unloads it
        /// when the count reaches zero.
        /// </summary>
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => handle.Release();
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID;
        Func<bool> isLoaded = () => false;
        Action release = () => { };

        public AssetReference(string guid) { m_AssetGUID = guid; }

        public virtual object RuntimeKey => m_AssetGUID;

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            if (isLoaded())
            {
                Debug.LogError($"Attempting to load AssetReference that has already been loaded. Handle is exposed through getter OperationHandle");
                return default;
            }
            var handle = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            isLoaded = handle.IsValid;
            release = handle.Release;
            return handle;
        }

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
        {
            return Addressables.ResourceManager.CreateChainOperation(Addressables.LoadAssetAsync<GameObject>(RuntimeKey), loaded =>
            {
                // The rotation argument is not used in this stub, unlike Unity, which applies it
                // to the new instance.
                var instance = Object.Instantiate(loaded.Result, parent);
                instance.transform.position = position;
                return Addressables.ResourceManager.CreateCompletedOperation(instance, null);
            });
        }

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
        {
            // This stub ignores instantiateInWorldSpace and places the instance at the world
            // origin. Unity keeps the prefab's own position and rotation, relative to the parent
            // unless instantiateInWorldSpace is set.
            return InstantiateAsync(Vector3.zero, Quaternion.identity, parent);
        }

        public virtual void ReleaseAsset()
        {
            if (!isLoaded())
            {
                Debug.LogWarning("Cannot release a null or unloaded asset.");
                return;
            }
            release();
        }

        public virtual bool ValidateAsset(Object obj) => true;

        public virtual bool ValidateAsset(string path) => true;
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReference
    {
        public AssetReferenceGameObject(string guid) : base(guid) { }
    }
}

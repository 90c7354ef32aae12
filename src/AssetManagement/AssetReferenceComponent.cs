/*
 * Extends AssetReference so that loading and instantiating yield a component of type T instead of
 * a GameObject. Each operation chains the base GameObject operation into a completed operation
 * holding the component found on the result. ReleaseInstance releases both the instance and the
 * handle.
 */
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

    public class AssetReferenceComponent<T> : AssetReference
    {
        public AssetReferenceComponent(string guid) : base(guid) { }

        /// <summary>
        /// These methods are declared with new, so they hide rather than override the base methods
        /// and run only when called through this type.
        /// </summary>
        public new AsyncOperationHandle<T> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
        {
            return Addressables.ResourceManager.CreateChainOperation
                (base.InstantiateAsync(position, rotation, parent), GameObjectReady);
        }

        public new AsyncOperationHandle<T> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
        {
            return Addressables.ResourceManager.CreateChainOperation
                (base.InstantiateAsync(parent, instantiateInWorldSpace), GameObjectReady);
        }

        public new AsyncOperationHandle<T> LoadAssetAsync()
        {
             return Addressables.ResourceManager.CreateChainOperation
                (base.LoadAssetAsync<GameObject>(), GameObjectReady);
        }

        private AsyncOperationHandle<T> GameObjectReady(AsyncOperationHandle<GameObject> arg)
        {
            // When the GameObject has no T, the chained operation still completes, holding a null
            // result.
            var comp = arg.Result.GetComponent<T>();
            return Addressables.ResourceManager.CreateCompletedOperation(comp, string.Empty);
        }

        public override bool ValidateAsset(UnityEngine.Object obj)
        {
            GameObject go = obj as GameObject;
            // Accepts only GameObjects that carry a T component.
            return go != null && go.GetComponent<T>() != null;
        }

        public override bool ValidateAsset(string path)
        {
            return false;
        }

        public void ReleaseInstance(AsyncOperationHandle<T> op)
        {
            // Results that are not Components skip the instance release, but the handle is
            // released either way.
            Component c = op.Result as Component;

            if (c != null)
            {
                Addressables.ReleaseInstance(c.gameObject);
            }
            Addressables.Release(op);
        }
    }
}

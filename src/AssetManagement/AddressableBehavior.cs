/*
 * Gives MonoBehaviours and ScriptableObjects a serialized address string behind a read-write
 * property, so either kind can implement IAddressable by inheritance.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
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

    public class AddressableMonoBehaviour : MonoBehaviour, IAddressable
    {
        [DisableInInspector]
        [SerializeField]
        private string _address;
        /// <summary>
        /// Reads and writes go straight to the serialized field, so an address assigned in code is
        /// saved when the object is serialized.
        /// </summary>
        public string address { get => _address; set { _address = value; } }
    }

    public abstract class AddressableScriptableObject : ScriptableObject, IAddressable
    {
        [DisableInInspector]
        [SerializeField]
        private string _address;
        public string address { get => _address; set { _address = value; } }
    }
}

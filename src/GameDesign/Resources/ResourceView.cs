/*
 * Base contract for components that display a resource: subclasses must bind and unbind one, Flash
 * does nothing by default, and DisplayUnknown only logs a warning by default.
 */
using UnityEngine;

namespace Galnefen.GameDesign.Resources
{
using TooltipAttribute = UnityEngine.TooltipAttribute;
using HeaderAttribute = UnityEngine.HeaderAttribute;
using SerializeField = UnityEngine.SerializeField;
using Range = UnityEngine.RangeAttribute;
using Multiline = UnityEngine.MultilineAttribute;
using TextArea = UnityEngine.TextAreaAttribute;
using Color = UnityEngine.Color;

    public abstract class ResourceView : MonoBehaviour
    {
        public abstract void SetResource(Resource resource);

        public abstract void ClearResource();

        public virtual void Flash() { }

        public virtual void DisplayUnknown() { Debug.LogWarning("DisplayUnknown() is unimplemented."); }
    }
}

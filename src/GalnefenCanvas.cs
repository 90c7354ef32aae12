/*
 * Scales each enabled canvas by screen height times a shared global factor, and reports whether a
 * screen point hits any pointer-blocking canvas. Enabled canvases join a static list and rescale
 * whenever the screen size or the global factor changes. The hit test reuses one static pointer
 * event and one result list across calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Galnefen
{
	[RequireComponent(typeof(Canvas))]
	[RequireComponent(typeof(GraphicRaycaster))]
	[RequireComponent(typeof(CanvasScaler))]
	public class GalnefenCanvas : MonoBehaviour
	{
		public static Action onScaleFactorChange;

		/// <summary>
		/// Any assignment, even of the same value, fires onScaleFactorChange, so every enabled
		/// canvas recomputes its scale.
		/// </summary>
		public static float scaleFactor { get { return _scaleFactor; } set { _scaleFactor = value; onScaleFactorChange?.Invoke(); } }
		static float _scaleFactor = 1;
		public static List<GalnefenCanvas> allCanvases = new List<GalnefenCanvas>();

		public bool blockPointers = true;
		public bool scaleRelatively = true;

		[ShowIfBool("scaleRelatively")]
		public float maxHeight = 2160f;
		[ShowIfBool("scaleRelatively")]
		public float minHeight = 720f;

		[ShowIfBool("scaleRelatively")]
		public float maxHeightScale = 1.3f;
		[ShowIfBool("scaleRelatively")]
		public float minHeightScale = 0.625f;

		static PointerEventData pointerData;
		static EventSystem pointerEventSystem;
		static List<RaycastResult> raycastResults = new List<RaycastResult>();
		GraphicRaycaster _raycaster;
		protected GraphicRaycaster raycaster
		{
			get
			{
				if (_raycaster == null)
				{
					_raycaster = GetComponent<GraphicRaycaster>();
				}

				return _raycaster;
			}
		}

		public CanvasScaler canvasScaler { get; private set; }

		void Awake()
		{
			canvasScaler = GetComponent<CanvasScaler>();
		}

		void OnEnable()
		{
			allCanvases.Add(this);
			PlatformState.onChangeScreenSize += UpdateScale;
			onScaleFactorChange += UpdateScale;

			UpdateScale();
		}

		void OnDisable()
		{
			allCanvases.Remove(this);
			PlatformState.onChangeScreenSize -= UpdateScale;
			onScaleFactorChange -= UpdateScale;
		}

		void UpdateScale()
		{
			if (!scaleRelatively)
			{
				return;
			}
			var heightLerp = Mathf.Clamp01(VoHelp.Delerp(minHeight, maxHeight, Screen.height));

			// The clamped height fraction picks a multiplier between minHeightScale and
			// maxHeightScale, scaled by the global factor; for example a fraction of 0.5 with the
			// defaults gives Lerp(0.625, 1.3, 0.5) = 0.9625, times scaleFactor.
			canvasScaler.scaleFactor = scaleFactor * Mathf.Lerp(minHeightScale, maxHeightScale, heightLerp);

			VoLayoutGroup.SetDirtyGlobal();
		}

		public static bool RaycastScreenPos(Vector2 screenPos)
		{
			// Raycast appends to this shared list, so a leftover hit from an earlier call would
			// count as a block.
			raycastResults.Clear();

			if (allCanvases.Count > 0)
			{
				var eventSystem = EventSystem.current;

				if (pointerData == null || pointerEventSystem != eventSystem)
				{
					pointerEventSystem = eventSystem;
					pointerData = new PointerEventData(eventSystem);
				}

				pointerData.position = screenPos;

				foreach (var canvas in allCanvases)
				{
					if (!canvas.blockPointers)
						continue;

					canvas.raycaster.Raycast(pointerData, raycastResults);

					// Every canvas appends to the same list, so the first canvas that adds a hit
					// ends the search.
					if (raycastResults.Count > 0)
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}

/*
 * Names the neighbouring button group that directional navigation moves to in each of the four
 * directions: up, down, left and right.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Galnefen
{
	[Serializable]
	public class ToggleButtonGroupNavigation
	{
		public ToggleButtonGroup selectOnUp;
		public ToggleButtonGroup selectOnDown;
		public ToggleButtonGroup selectOnLeft;
		public ToggleButtonGroup selectOnRight;
	}
}

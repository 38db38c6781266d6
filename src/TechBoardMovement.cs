/*
 * Pans and zooms the tech board: the mouse wheel scales origin within minZoom and maxZoom, while
 * mouse drag and the movement keys translate every child of origin.
 */
using UnityEngine;
namespace Brinetor
{
	public class TechBoardMovement : MonoBehaviour
	{
		public RectTransform rectTransform;
		public Transform origin;
		public float zoomStep;
		public float minZoom;
		public float maxZoom;
		private Vector3 lastMouse;
		public Vector3[] moveDirs;
		private void Update()
		{
			if (Utils.MouseIsInRect(rectTransform))
			{
				if (Input.mouseScrollDelta.y != 0f)
				{
					float t = origin.localScale.x;
					// For example, scale 0.4 with zoomStep 0.1 and one scroll notch up gives 0.5,
					// which is then clamped to the limits.
					t = Mathf.Clamp(t + Input.mouseScrollDelta.y * zoomStep, minZoom, maxZoom);
					origin.localScale = new Vector3(t, t, t);
					// Items are refreshed after the scale changes.
					Tech.instance.Show();
				}
				if (Settings.MouseMoveKeyPressed())
				{
					for (int i = 0; i < origin.childCount; i++)
					{
						// Moves each child by the pointer's screen delta since the last frame.
						origin.GetChild(i).Translate(Input.mousePosition - lastMouse);
					}
				}
			}
			// This updates on every frame, even outside the rect, so a drag starting inside the
			// board does not jump by stale movement.
			lastMouse = Input.mousePosition;
			Vector3 direction = Vector3.zero;
			// moveDirs is read in the order up, down, left, right, and the summed direction is
			// scaled by deltaTime, giving units per second.
			if (Input.GetKey(Settings.instance.gameSettings.keyUp))
			{
				direction += moveDirs[0];
			}
			if (Input.GetKey(Settings.instance.gameSettings.keyDown))
			{
				direction += moveDirs[1];
			}
			if (Input.GetKey(Settings.instance.gameSettings.keyLeft))
			{
				direction += moveDirs[2];
			}
			if (Input.GetKey(Settings.instance.gameSettings.keyRight))
			{
				direction += moveDirs[3];
			}
			if (direction != Vector3.zero)
			{
				Vector3 step = direction * Time.deltaTime;
				for (int j = 0; j < origin.childCount; j++)
				{
					origin.GetChild(j).Translate(step);
				}
			}
		}
	}
}

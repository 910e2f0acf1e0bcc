/*
 * Lets the user drag and wheel-zoom a map image inside a fixed container. Each frame, Update polls
 * the left and right mouse buttons: a press inside the container starts a drag, holding moves
 * mapRect by the mouse delta, and release ends it. Both dragging and zooming clamp mapRect's local
 * position so that, when the map is larger than the container, the container never shows past the
 * map's edges. ChangeImageTexture swaps the picture and resets the size, position and zoom that
 * the other methods build on.
 */
using NetTopologySuite.Geometries;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.Mode2d.GeoLocation
{
	public class GeoMapUiController : MonoBehaviour
	{
		[SerializeField]
		private float zoomSpeed = 0.5f;
		[SerializeField]
		private float minZoom = 0.5f;
		[SerializeField]
		private float maxZoom = 2f;
		/// <summary>
		/// Unscaled map size that zoom multiplies; replaced by the pixel size of each new texture.
		/// </summary>
		private Vector2 defaultImageSize = new Vector2(2191f, 2375f);
		private float currentScaleValue = 1f;

		[SerializeField]
		private RectTransform mapContainer;
		[SerializeField]
		private RectTransform mapRect;
		[SerializeField]
		private RawImage rawImage;
		[SerializeField]
		private Canvas parentCanvas;
		[Space, SerializeField]
		private bool zoomEnabled;

		private bool _isMouseDown;
		private Vector2 _lastMousePosition;

		#region Methods
		// Start is called before the first frame update
		private void Start()
		{
			if (parentCanvas == null)
			{
				parentCanvas = GetComponentInParent<Canvas>();
			}
		}

		// Update is called once per frame
		private void Update()
		{
			// Press, hold and release are checked in this order, so on the frame of a press
			// MouseDown also runs but moves nothing, because the delta is still zero.
			if (Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(0))
			{
				MousePressed();
			}

			if (Input.GetMouseButton(1) || Input.GetMouseButton(0))
			{
				MouseDown();
			}

			if (Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(0))
			{
				MouseUp();
			}

			if (zoomEnabled)
			{
				HandleZoom();
			}
		}

		public Texture GetImageTexture()
		{
			return rawImage.texture;
		}

		public RectTransform GetImageRect()
		{
			return rawImage.rectTransform;
		}

		public void SetImageAnchorPosition(Vector2 position)
		{
			rawImage.rectTransform.anchoredPosition = position;
		}

		public Vector2 GetImageAnchorPosition()
		{
			return rawImage.rectTransform.anchoredPosition;
		}

		public void ChangeImageTexture(Texture2D texture2D)
		{
			rawImage.texture = texture2D;
			// A null texture clears the image but keeps the previous size, position and zoom.
			if (texture2D == null)
			{
				return;
			}
			defaultImageSize = new Vector2(texture2D.width, texture2D.height);
			mapRect.sizeDelta = new Vector2(texture2D.width, texture2D.height);
			mapRect.anchoredPosition = Vector2.zero;
			currentScaleValue = 1f;
		}

		private void MousePressed()
		{
			// A drag only starts when the press lands inside the container; otherwise _isMouseDown
			// stays false and holding does nothing.
			if (RectTransformUtility.RectangleContainsScreenPoint(mapContainer, Input.mousePosition, parentCanvas.worldCamera))
			{
				_isMouseDown = true;
				_lastMousePosition = Input.mousePosition;
			}
			else
			{
				Debug.Log("Out of bounds");
			}
		}

		private void MouseDown()
		{
			if (_isMouseDown)
			{
				Vector2 currentMousePosition = Input.mousePosition;
				Vector2 diff = currentMousePosition - _lastMousePosition;

				_lastMousePosition = currentMousePosition;

				Vector3 position = mapRect.localPosition;
				position.x += diff.x;
				position.y += diff.y;

				// Example: a container spanning -500..500 and a map spanning -1000..1000 give
				// maxPosition.x = 500 and minPosition.x = -500, so the map may slide 500 units
				// either way.
				Vector3 maxPosition = mapContainer.rect.min - mapRect.rect.min;
				Vector3 minPosition = mapContainer.rect.max - mapRect.rect.max;

				position.x = Mathf.Clamp(position.x, minPosition.x, maxPosition.x);
				position.y = Mathf.Clamp(position.y, minPosition.y, maxPosition.y);

				mapRect.localPosition = position;
			}
		}

		private void MouseUp()
		{
			_isMouseDown = false;
		}

		private void HandleZoom()
		{
			if (RectTransformUtility.RectangleContainsScreenPoint(mapContainer, Input.mousePosition, parentCanvas.worldCamera))
			{
				float scroll = Input.GetAxis("Mouse ScrollWheel");
				if (scroll != 0)
				{
					// The step is the wheel value times zoomSpeed, e.g. scroll 0.1 × zoomSpeed 0.5
					// adds 0.05 to the scale before it is clamped to minZoom..maxZoom.
					currentScaleValue = Mathf.Clamp(currentScaleValue + (scroll * zoomSpeed), minZoom, maxZoom);
					mapRect.sizeDelta = defaultImageSize * currentScaleValue;

					//Centralisation
					Vector3 position = mapRect.localPosition;

					// Resizing can leave the old position outside the new limits, so it is clamped
					// again even though the mouse did not move.
					Vector3 maxPosition = mapContainer.rect.min - mapRect.rect.min;
					Vector3 minPosition = mapContainer.rect.max - mapRect.rect.max;
					position.x = Mathf.Clamp(position.x, minPosition.x, maxPosition.x);
					position.y = Mathf.Clamp(position.y, minPosition.y, maxPosition.y);

					mapRect.localPosition = position;
				}
			}
		}
		#endregion Methods
	}

}

/*
 * Lets the user draw a free polygon on a UI canvas by clicking points, then turns it into a
 * filled, tinted shape that can be moved. While the shape is open, each left click inside the
 * parent rect adds a vertex, and a handle follows the mouse; a click near the first vertex closes
 * the shape. Closing rasterizes the handles into a Texture2D shown by a RawImage, while the line
 * renderer draws the outline. It also wires each handle's move events so that edits redraw the
 * line and rebuild the texture. Once closed and selected, the whole shape can be dragged. OnEnable
 * rescales it when the scale value from GeoLocationView and Tab_DP2 changes, and SetSavedData
 * rebuilds a closed shape from stored data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KWS;
using RentaRa.Mode2d.GeoLocation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RentaRa.Mode2d
{
    public class FreeFormShape : ShapeDP
    {
        /// <summary>
        /// Distance, in this object's local units, between a new click and the first position below
        /// which the click closes the shape instead of adding a vertex. It is only checked once
        /// more than two positions exist.
        /// </summary>
        [SerializeField] private float endPointThresHold = 4f;

        [Space]
        [SerializeField] private float dragThreshold = 5f;

        [SerializeField] private float rotationSpeedValue = 10;
        [Space]
        [SerializeField] private Button deleteButton;
        [SerializeField] private RectTransform rectTransform;

        [Space]
        [SerializeField] private FreeFormShapePoint pointPrefab;
        [SerializeField] private Transform pointsHolder;

        [Space]
        [SerializeField] private RawImage shapeImage;
        [SerializeField] private Camera modeCamera;

        [Space]
        [SerializeField] private LineRenderer lineRenderer;
        [SerializeField] public LineRendererUIMaskClipper lineRendererUIMaskClipper;

        /// <summary>
        /// Positions fed to the line renderer while drawing. Each click appends the clicked point
        /// and then the trailing handle's spawn point, which is the same position, so every vertex
        /// appears twice until RemoveDuplicatePoints runs. GetShapePoints later overwrites this
        /// list with the handles' local positions.
        /// </summary>
        private List<Vector3> _points = new List<Vector3>();
        /// <summary>
        /// Handle objects, one per click plus the trailing handle. Once the shape is closed, these
        /// handles, not _points, are the source for the texture, bounds, resize and save.
        /// </summary>
        private List<FreeFormShapePoint> _freeFormShapePoints = new List<FreeFormShapePoint>();

        private bool _isShapeClosed;
        private GraphicRaycaster _graphicRaycaster;
        private EventSystem _eventSystem;
        private Camera _canvasCamera;
        private RectTransform _parentRect;
        /// <summary>
        /// Depth passed to ScreenToWorldPoint so that screen clicks land at this object's distance
        /// from the canvas camera.
        /// </summary>
        private float _cameraDistance;
        private Texture2D _texture;
        private int _textureHeight;
        private int _textureWidth;
        private bool _canDrag;
        private Vector3 _originalMouseDragPosition;
        private Vector2 _originalOffset;
        /// <summary>
        /// Handle that follows the mouse while the shape is open. Its line slot is always the last
        /// index of _points.
        /// </summary>
        private Transform _lastPoint;
        private bool _isRightClicked;
        /// <summary>
        /// Set by a handle's start-move event and cleared by its end-move event, so dragging a
        /// handle does not also drag the whole shape.
        /// </summary>
        private bool _isMovingPoint;
        private Vector3 _mouseLastRightClickPos;
        private bool _isSaved;
        
        /// <summary>
        /// Caches the canvas camera, the camera distance and the parent rect. The null check skips
        /// this when AddPointToMousePos has already set them.
        /// </summary>
        private void Awake()
        {
            if (_canvasCamera == null)
            {
                _canvasCamera = GetComponentInParent<Canvas>().worldCamera;
                _cameraDistance = Vector3.Distance(_canvasCamera.transform.position, transform.position);
                _parentRect = transform.parent.GetComponent<RectTransform>();
            }
        }

        private float _lastScale;
        /// <summary>
        /// Example: HundredValue 100 and a dropdown value of 50 give 100 / 0.5 = 200. The first
        /// enable only records the value, because _lastScale is 0. Later enables with a different
        /// value rescale by new/old before _lastScale is updated, and ResizeObjectToNewScale
        /// depends on that order.
        /// </summary>
        private void OnEnable()
        {
            var multiPipelineSoloShadow = GeoLocationView.Instance.GetDp2DropDownValue();
            var scaleValue = Tab_DP2.Instance.HundredValue / (multiPipelineSoloShadow / 100f);
            if (_lastScale != 0 && _lastScale != scaleValue)
            {
                ResizeObjectToNewScale(scaleValue);
            }

            _lastScale = scaleValue;
        }

        private void Start()
        {
            // Escape in Update invokes this same click event, so one listener handles both the
            // button and the key.
            deleteButton.onClick.AddListener(() => { OnDeleteButtonPressed(); });
            if (modeCamera == null)
            {
                modeCamera = GetComponentInParent<Canvas>().worldCamera;
            }

            _graphicRaycaster = GetComponentInParent<GraphicRaycaster>();
            _eventSystem = EventSystem.current;
        }

        private void Update()
        {
            // An unfinished shape is discarded with Escape by firing the delete button's click
            // listeners. A closed shape ignores the key.
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                if (!_isShapeClosed)
                {
                    deleteButton.onClick?.Invoke();
                }
            }

            // Left Click
            if (Input.GetMouseButtonDown(0))
            {
                // Clicks outside the parent rect are ignored while drawing. AddPoint may close the
                // shape, which is why the closed flag is checked again before a new trailing
                // handle is spawned.
                if (!_isShapeClosed && IsPointInSideParentrect(Input.mousePosition))
                {
                    AddPoint(_canvasCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, _cameraDistance)));
                    if (!_isShapeClosed)
                    {
                        SpawnPointToMousePos(); // spawning at mouse position until closed
                    }
                }
                else if (_isShapeClosed)
                {
                    // Dragging is armed only for a selected shape whose image rect contains the
                    // press point.
                    _canDrag = _isSelected && RectTransformUtility.RectangleContainsScreenPoint(shapeImage.rectTransform, Input.mousePosition, modeCamera);
                    _originalMouseDragPosition = Input.mousePosition;

                    RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform.parent as RectTransform, Input.mousePosition, modeCamera, out var localPoint);
                    // The offset between the press point and the shape's local position, both in
                    // parent space, is kept so the shape moves with the cursor instead of snapping
                    // its pivot to it. The field is a Vector2, so the z part is dropped.
                    _originalOffset = new Vector3(localPoint.x, localPoint.y, transform.localPosition.z) - transform.localPosition;

                    // Check if clicked on shape - if not turn off canDrag (Bug with RectangleContainsScreenPoint as it return true for transparent square image)
                    if (_canDrag && GetPixelColorFromMousePosition().a == 0)
                    {
                        _canDrag = false;
                    }
                }
            }

            // Move Shape
            if (Input.GetMouseButton(0))
            {
                if (_canDrag && _isSelected && !_isMovingPoint)
                {
                    // Movement pauses while the cursor is outside the parent rect and resumes when
                    // it returns, as long as the button is held.
                    if (RectTransformUtility.RectangleContainsScreenPoint(_parentRect, Input.mousePosition, modeCamera))
                    {
                        // Example: with dragThreshold 5, a press at (100,100) moved to (103,103)
                        // is about 4.24 px away and does nothing. At (104,104), about 5.66 px
                        // away, the shape moves.
                        if ((Input.mousePosition - _originalMouseDragPosition).magnitude > dragThreshold)
                        {
                            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform.parent as RectTransform, Input.mousePosition, modeCamera, out var localPoint);
                            rectTransform.localPosition = localPoint - _originalOffset;
                        }
                    }
                }
            }

            // Stop Moving Shape
            if (Input.GetMouseButtonUp(0))
            {
                // Releasing the button always disarms dragging; the next press evaluates it again.
                _canDrag = false;
            }

            // Drag New Shape
            if (!_isShapeClosed && _lastPoint != null)
            {
                // The trailing handle follows the mouse each frame while inside the parent rect,
                // and only its line slot is updated. Its entry in _points keeps the spawn
                // position, and that value is written back to the line the next time SetPositions
                // runs from _points.
                if (IsPointInSideParentrect(Input.mousePosition))
                {
                    var pos = _canvasCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, _cameraDistance));
                    pos = transform.InverseTransformPoint(pos);
                    pos.z = 0;
                    _lastPoint.transform.localPosition = pos;
                    lineRenderer.SetPosition(_points.Count - 1, _lastPoint.transform.localPosition);
                }
            }
        }

        /// <summary>
        /// The handles holder is shown or hidden with the selection only after closing; while
        /// drawing, it stays visible regardless.
        /// </summary>
        public override void SetSelectedState(bool isSelected)
        {
            _isSelected = isSelected;
            deleteButton.gameObject.SetActive(_isSelected);
            if (_isShapeClosed)
            {
                pointsHolder.gameObject.SetActive(_isSelected);
            }
        }

        /// <summary>
        /// The image gets the color with its own alpha, while the outline uses an opaque copy: pure
        /// white maps to a black outline, and any other color to alpha 0.7. Example: (1,0,0,0.3)
        /// tints the image at alpha 0.3 and draws a (1,0,0,0.7) outline, and that outline color is
        /// stored in _selectedColor.
        /// </summary>
        public override void SetColor(Color color)
        {
            shapeImage.color = color;
            color.a = 1;
            if (color == Color.white)
            {
                lineRenderer.startColor = Color.black;
                lineRenderer.endColor = Color.black;
            }
            else
            {
                color.a = 0.7f;
                lineRenderer.startColor = color;
                lineRenderer.endColor = color;
            }

            _selectedColor = color;
        }

        /// <summary>
        /// Scales the shape about the parent rect's world position by newScale/_lastScale. It needs
        /// at least one handle, because Average throws on an empty sequence. Example: factor 0.5,
        /// parent at the origin, centroid at (10,0) and a handle at (12,0). The handle first goes
        /// to (11,0) around the centroid, the centroid then moves to (5,0), and the handle ends at
        /// (6,0), exactly half of its starting position.
        /// </summary>
        private void ResizeObjectToNewScale(float newScale)
        {
            if (_lastScale == 0)
            {
                return;
            }

            var scaleFactor = newScale / _lastScale;

            // Calculate the center position of the object
            var averagePosition = new Vector3(
                _freeFormShapePoints.Average(t => t.transform.position.x),
                _freeFormShapePoints.Average(t => t.transform.position.y),
                _freeFormShapePoints.Average(t => t.transform.position.z));

            // The first pass scales each handle's x,y offset from the centroid. Uniform scaling
            // about the centroid leaves the centroid in place, so averagePosition stays valid for
            // the second pass.
            var positionPoints = new List<Vector3>();
            // Calculate vertex positions and scale based on distance from the center
            foreach (var point in _freeFormShapePoints)
            {
                var center = (Vector2)averagePosition;
                var pointVector2Position = new Vector2(point.transform.position.x, point.transform.position.y);

                var distanceFromCenter = Vector3.Distance(pointVector2Position, center) * scaleFactor;

                var directionFromCenter = (pointVector2Position - center).normalized;

                var newPosition = center + directionFromCenter * distanceFromCenter;

                point.transform.position = new Vector3(newPosition.x, newPosition.y, point.transform.position.z);
                var newPointLocalPosition = lineRenderer.transform.InverseTransformPoint(point.transform.position);
                newPointLocalPosition.z = 0;
                positionPoints.Add(newPointLocalPosition);
            }

            // Records each handle's already-scaled offset from the centroid as a direction and a
            // length, so it can be re-applied after the centroid itself moves.
            var directions = new List<Tuple<Vector2, float>>();

            foreach (var item in _freeFormShapePoints)
            {
                var point = item.transform;
                var distance = Vector3.Distance(point.position, averagePosition);
                var direction = ((Vector2)point.position - (Vector2)averagePosition).normalized;
                directions.Add(Tuple.Create(direction, distance));
            }

            // Calculate parentRect vertex position 
            var parentRectCenter = (Vector2)_parentRect.position;
            // The centroid's offset from the parent rect is scaled by the same factor, so the
            // shape both resizes and shifts relative to the parent.
            var parentRectDistance = Vector3.Distance(averagePosition, parentRectCenter) * scaleFactor;
            var parentRectDirection = ((Vector2)averagePosition - parentRectCenter).normalized;

            averagePosition = parentRectCenter + parentRectDirection * parentRectDistance;

            // Calculate vertex positions and scale based on distance from the parentRect center
            for (var i = 0; i < _freeFormShapePoints.Count; i++)
            {
                var point = _freeFormShapePoints[i];
                var newPosition = (Vector2)averagePosition + (directions[i].Item1 * directions[i].Item2);
                point.transform.position = new Vector3(newPosition.x, newPosition.y, point.transform.position.z);
                var newPointLocalPosition = lineRenderer.transform.InverseTransformPoint(point.transform.position);
                newPointLocalPosition.z = 0;
                positionPoints[i] = newPointLocalPosition;
            }

            // Line positions are in the line renderer's local space with z forced to 0, matching
            // how they are built everywhere else.
            lineRenderer.positionCount = positionPoints.Count;
            lineRenderer.SetPositions(positionPoints.ToArray());
            PrepareTextureToDrawImage();
            // Passing false repositions the delete button without turning it on, so an unselected
            // shape keeps it hidden.
            CalculateDeleteButtonPosition(false);
        }

        /// <summary>
        /// Maps the mouse into the image's local rect, then into texel coordinates. rect.x and
        /// rect.y are the rect's left and bottom edges. Example: width 100 with rect.x -50 and
        /// local x 0 gives (0+50) * texW / 100, the middle column.
        /// </summary>
        private Color GetPixelColorFromMousePosition()
        {
            var mousePosition = Input.mousePosition;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(shapeImage.rectTransform, mousePosition, _canvasCamera, out var localPoint);
            var graphicRect = shapeImage.rectTransform.rect;

            var textureX = (localPoint.x - graphicRect.x) * _texture.width / graphicRect.width;
            var textureY = (localPoint.y - graphicRect.y) * _texture.height / graphicRect.height;

            return _texture.GetPixel((int)textureX, (int)textureY);
        }

        /// <summary>
        /// Tests a screen point against the parent rect using the canvas camera; every point
        /// placement and every trailing-handle update goes through this check.
        /// </summary>
        private bool IsPointInSideParentrect(Vector3 point)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(_parentRect, point, _canvasCamera);
        }

        /// <summary>
        /// Raycasts the UI at the mouse and reports whether any hit is this shape's rect or one of
        /// its descendants, since IsChildOf also counts the transform itself.
        /// </summary>
        private bool IsMouseOverChild()
        {
            var pointerEventData = new PointerEventData(_eventSystem)
            {
                position = Input.mousePosition
            };

            var raycastResults = new List<RaycastResult>();
            _graphicRaycaster.Raycast(pointerEventData, raycastResults);

            foreach (var result in raycastResults)
            {
                if (result.gameObject.transform.IsChildOf(rectTransform))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a handle at the mouse and appends it to both lists. It becomes the trailing
        /// handle that Update moves until the next click or until the shape closes.
        /// </summary>
        private void SpawnPointToMousePos()
        {
            var pos = _canvasCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, _cameraDistance));
            pos = transform.InverseTransformPoint(pos);
            pos.z = 0;
            var point = Instantiate(pointPrefab, pointsHolder);
            point.transform.localPosition = pos;
            _points.Add(pos);
            _freeFormShapePoints.Add(point);
            lineRenderer.positionCount = _points.Count;
            lineRenderer.SetPositions(_points.ToArray());
            _lastPoint = point.transform;
        }

        /// <summary>
        /// Places a point from a given screen position. If the camera fields are still unset, it
        /// sets them here and empties the line first. Unlike Update, it skips the parent-rect check
        /// and always spawns a trailing handle, and that handle is placed at Input.mousePosition
        /// rather than at mousePos.
        /// </summary>
        public void AddPointToMousePos(Vector3 mousePos)
        {
            if (_canvasCamera == null)
            {
                lineRenderer.positionCount = 0;

                _canvasCamera = GetComponentInParent<Canvas>().worldCamera;
                _cameraDistance = Vector3.Distance(_canvasCamera.transform.position, transform.position);
                _parentRect = transform.parent.GetComponent<RectTransform>();
            }
            AddPoint(_canvasCamera.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, _cameraDistance)));
            SpawnPointToMousePos();
        }
        
        /// <summary>
        /// Converts the point to local space with z 0. A click within endPointThresHold of the
        /// first position closes the shape once more than two positions exist, and then nothing is
        /// added. Otherwise, the very first click gets its own handle, while later clicks only
        /// append a line position, because the trailing handle already sits at the clicked spot.
        /// </summary>
        private void AddPoint(Vector3 point)
        {
            // Convert the world point to local space
            point = transform.InverseTransformPoint(point);
            point.z = 0;

            // Example: with a threshold of 4 and the first position at (0,0), a click at (3,2) is
            // about 3.6 away and closes the shape.
            if (_points.Count > 2 && Vector3.Distance(_points[0], point) < endPointThresHold)
            {
                CloseShape();
            }
            else
            {
                if (_lastPoint == null)
                {
                    var p = Instantiate(pointPrefab, pointsHolder);
                    p.transform.localPosition = point;
                    _points.Add(point);
                    _freeFormShapePoints.Add(p);
                    lineRenderer.positionCount = _points.Count;
                    lineRenderer.SetPositions(_points.ToArray());
                }
                else
                {
                    _points.Add(point);
                    lineRenderer.positionCount = _points.Count;
                    lineRenderer.SetPositions(_points.ToArray());
                }
            }
        }

        /// <summary>
        /// Marks the shape as closed and looping before validating it, so with fewer than 3
        /// positions it stays closed but gets no texture or handle events. The texture and delete
        /// button are computed from the handles first; then the holder is hidden and the duplicate
        /// line entries are removed. selectShape false lets SetSavedData close the shape without
        /// notifying Tab_DP2.
        /// </summary>
        private void CloseShape(bool selectShape = true)
        {
            _isShapeClosed = true;
            lineRenderer.loop = true;

            Debug.Log("Shape Completed");

            if (_points.Count < 3)
            {
                Debug.LogError("Error: Points less than 3");
                return;
            }

            PrepareTextureToDrawImage();
            CalculateDeleteButtonPosition();

            pointsHolder.gameObject.SetActive(false);

            RemoveDuplicatePoints();

            // Tab_DP2.Instance is tested with Unity's object truthiness, so a missing or destroyed
            // instance skips selection.
            if (Tab_DP2.Instance && selectShape)
            {
                Tab_DP2.Instance.SelectShapeUi(ShapeType.FreeForm, this, false);
            }

            foreach (var freeFormShapePoint in _freeFormShapePoints)
            {
                freeFormShapePoint.SetupCanMove(_canvasCamera, _parentRect);
                
                // Each handle gets three handlers. Start blocks whole-shape dragging. Move
                // rebuilds every line position from the handles' world positions, converted into
                // the line's local space. End clears the flag and rebuilds the texture and the
                // delete button position.
                freeFormShapePoint.OnPointStartMove += () => { _isMovingPoint = true; };
                freeFormShapePoint.OnPointMoved += () =>
                {
                    var points = new List<Vector3>();
                    foreach (var point in _freeFormShapePoints)
                    {
                        var localPosition = lineRenderer.transform.InverseTransformPoint(point.transform.position);
                        localPosition.z = 0;
                        points.Add(localPosition);
                    }

                    lineRenderer.positionCount = points.Count;
                    lineRenderer.SetPositions(points.ToArray());
                };
                freeFormShapePoint.OnPointEndMove += () =>
                {
                    _isMovingPoint = false;
                    PrepareTextureToDrawImage();
                    CalculateDeleteButtonPosition();
                };
            }
        }

        /// <summary>
        /// Rasterizes the handles into a fresh texture sized to their local bounding box, one texel
        /// per local unit. Example: handles spanning x 10 to 130.4 give a width of ceil(120.4) =
        /// 121. The previous texture is destroyed before it is replaced.
        /// </summary>
        private void PrepareTextureToDrawImage(bool changePosition = true)
        {
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            var vertices = new List<Vector3>();
            var bakedPoints = new List<Vector3>();

            foreach (var point in _freeFormShapePoints)
            {
                vertices.Add(point.transform.localPosition);
                bakedPoints.Add(point.transform.localPosition);
            }

            foreach (var vertex in vertices)
            {
                if (vertex.x < minX) minX = vertex.x;
                if (vertex.y < minY) minY = vertex.y;
                if (vertex.x > maxX) maxX = vertex.x;
                if (vertex.y > maxY) maxY = vertex.y;
            }

            _textureWidth = Mathf.CeilToInt(maxX - minX);
            _textureHeight = Mathf.CeilToInt(maxY - minY);

            if (_texture != null)
            {
                Destroy(_texture);
            }

            _texture = new Texture2D(_textureWidth, _textureHeight);
            ClearTexture(Color.clear);

            shapeImage.gameObject.SetActive(true);
            shapeImage.rectTransform.sizeDelta = new Vector2(_textureWidth, _textureHeight);

            // Example: with bounds x 10 to 130.4 and width 121, a handle at x 70.2 maps to
            // InverseLerp 0.5 times 121 = 60.5, which is truncated to column 60.
            var vertexPositions = new Vector2Int[(_freeFormShapePoints.Count)];
            var bounds = GetBounds(vertices);
            // The image is centered on the world bounds of every handle except the last.
            // bakedPoints must keep at least one entry for GetBounds, so at least two handles are
            // needed here.
            bakedPoints.RemoveAt(bakedPoints.Count - 1);
            var worldBounds = GetBounds(bakedPoints, pointsHolder);
            for (var i = 0; i < vertexPositions.Length; i++)
            {
                var texturePosition = WorldToTexture(_freeFormShapePoints[i].transform.localPosition, bounds);
                vertexPositions[i] = new Vector2Int((int)texturePosition.x, (int)texturePosition.y);
            }

            if (changePosition)
            {
                shapeImage.transform.position = worldBounds.center;
            }
            else
            {
                // Keeps pointsHolder and lineRenderer at their world positions while the image
                // moves, so that only the image shifts even if they sit under it.
                var pointsHolderPosition = pointsHolder.transform.position;
                var lineRendererPosition = lineRenderer.transform.position;
                shapeImage.transform.localPosition = new Vector3(bounds.center.x, bounds.center.y, 0);
                pointsHolder.transform.position = pointsHolderPosition;
                lineRenderer.transform.position = lineRendererPosition;
            }

            // The fill is white so that the RawImage color alone sets the visible tint.
            DrawPolygon(vertexPositions, Color.white);
        }

        private Vector3 CalculateCenterPoint(List<Vector3> points)
        {
            if (points == null || points.Count == 0) return Vector3.zero;
            var center = Vector3.zero;
            foreach (var point in points)
            {
                center += point;
            }

            return center / points.Count;
        }

        /// <summary>
        /// Reads the line's current positions, keeps the first occurrence of each exact value, then
        /// drops the last unique one. After drawing, that last value is the trailing handle's slot
        /// near the first vertex. Example: c1,c1,c2,c2,c3,m becomes c1,c2,c3. With one or zero
        /// positions, nothing changes.
        /// </summary>
        private void RemoveDuplicatePoints()
        {
            var pointCount = lineRenderer.positionCount;
            if (pointCount <= 1) return;
            var positions = new Vector3[pointCount];
            lineRenderer.GetPositions(positions);
            var uniquePositions = new List<Vector3>();
            for (var i = 0; i < pointCount; i++)
            {
                if (!uniquePositions.Contains(positions[i]))
                {
                    uniquePositions.Add(positions[i]);
                }
            }

            uniquePositions.RemoveAt(uniquePositions.Count - 1);
            lineRenderer.positionCount = uniquePositions.Count;
            lineRenderer.SetPositions(uniquePositions.ToArray());
        }

        /// <summary>
        /// Places the button at the highest handle and resets its rotation so it stays upright even
        /// when the shape carries a rotation. It then lifts the button 32 units in anchored space.
        /// </summary>
        private void CalculateDeleteButtonPosition(bool enableDeleteButton = true)
        {
            deleteButton.transform.rotation = Quaternion.identity; // Force no-rotation for delete button
            deleteButton.transform.position = GetHighestPointPosition();
            if (enableDeleteButton)
            {
                deleteButton.gameObject.SetActive(true);
            }

            deleteButton.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, 32);
        }

        /// <summary>
        /// Returns the world position of the handle with the greatest y, the first one on ties
        /// because the comparison is strict, or Vector3.zero when there are no handles.
        /// </summary>
        private Vector3 GetHighestPointPosition()
        {
            var position = Vector3.zero;
            var y = float.MinValue;

            foreach (var point in _freeFormShapePoints)
            {
                if (point.transform.position.y > y)
                {
                    y = point.transform.position.y;
                    position = point.transform.position;
                }
            }

            return position;
        }

        /// <summary>
        /// Starts from a zero-size box at the first point, so the list must not be empty. The first
        /// point is encapsulated twice, which does not change the box.
        /// </summary>
        private Bounds GetBounds(List<Vector3> points)
        {
            var bounds = new Bounds(points[0], Vector3.zero);
            foreach (var point in points)
            {
                bounds.Encapsulate(point);
            }

            return bounds;
        }

        /// <summary>
        /// Converts each local point to world space through parentTransform before growing the box,
        /// so the result is in world space.
        /// </summary>
        private Bounds GetBounds(List<Vector3> points, Transform parentTransform)
        {
            var bounds = new Bounds(parentTransform.TransformPoint(points[0]), Vector3.zero);

            for (var i = 1; i < points.Count; i++)
            {
                bounds.Encapsulate(parentTransform.TransformPoint(points[i]));
            }

            return bounds;
        }

        /// <summary>
        /// Average of the points after converting each one to world space through the given
        /// transform; the parameter hides the component's own transform.
        /// </summary>
        private Vector3 CalculateWorldCenter(Transform transform, List<Vector3> points)
        {
            var worldCenter = Vector3.zero;
            foreach (var point in points)
            {
                worldCenter += transform.TransformPoint(point);
            }

            return worldCenter / points.Count;
        }

        /// <summary>
        /// Receives pointsHolder-local positions with bounds in the same space. InverseLerp clamps
        /// to 0..1, so the result spans from 0 to the texture size inclusive.
        /// </summary>
        private Vector2 WorldToTexture(Vector3 worldPos, Bounds bounds)
        {
            var x = Mathf.InverseLerp(bounds.min.x, bounds.max.x, worldPos.x) * _textureWidth;
            var y = Mathf.InverseLerp(bounds.min.y, bounds.max.y, worldPos.y) * _textureHeight;
            return new Vector2(x, y);
        }

        /// <summary>
        /// The loop variable named y walks columns up to the width, and x walks rows up to the
        /// height. SetPixel(y, x) takes the column first, so every texel is cleared.
        /// </summary>
        private void ClearTexture(Color color)
        {
            for (var y = 0; y < _textureWidth; y++)
            {
                for (var x = 0; x < _textureHeight; x++)
                {
                    _texture.SetPixel(y, x, color);
                }
            }
        }

        /// <summary>
        /// Edges are drawn first in black, then the scanline fill paints the interior, then every
        /// edge pixel is set transparent, leaving the outline to the line renderer; Apply then
        /// uploads the result. The three-argument DrawLine call binds to the Bresenham overload,
        /// because C# prefers the candidate that needs no default parameter.
        /// </summary>
        private void DrawPolygon(Vector2Int[] points, Color fillColor)
        {
            var linePixels = new List<Vector2>();
            for (var i = 0; i < points.Length; i++)
            {
                var start = points[i];
                // The modulo wraps the last vertex back to the first, which closes the polygon.
                var end = points[(i + 1) % points.Length];
                linePixels.AddRange(DrawLine(start, end, Color.black));
            }

            FillShape(points, fillColor);

            foreach (var pixel in linePixels)
            {
                _texture.SetPixel((int)pixel.x, (int)pixel.y, Color.clear); 
            }

            _texture.Apply();
            shapeImage.texture = _texture;
        }

        /// <summary>
        /// Every pixel with alpha above 0.9 becomes replacementColor; matching uses alpha alone.
        /// Nothing is uploaded until Apply is called.
        /// </summary>
        private void ReplaceColorInTexture(Color targetColor, Color replacementColor)
        {
            var pixels = _texture.GetPixels();
            for (var i = 0; i < pixels.Length; i++)
            {
                if (pixels[i].a > .9f)
                {
                    pixels[i] = replacementColor;
                }
            }

            _texture.SetPixels(pixels);
        }

        /// <summary>
        /// Builds a quad of width lineWidth around the segment by offsetting both ends along the
        /// perpendicular, then fills it. Example: (0,0) to (10,0) with width 2 gives the corners
        /// (0,1), (0,-1), (10,-1) and (10,1). A zero-length segment normalizes to zero and yields a
        /// degenerate quad.
        /// </summary>
        private List<Vector2> DrawLine(Vector2Int start, Vector2Int end, Color color, int lineWidth = 2)
        {
            var linePixels = new List<Vector2>();
            var direction = ((Vector2)end - (Vector2)start).normalized;
            var offset = new Vector2(-direction.y, direction.x) * (lineWidth / 2f);

            Vector2Int[] points = new Vector2Int[4];
            points[0] = Vector2Int.RoundToInt((Vector2)start + offset);
            points[1] = Vector2Int.RoundToInt((Vector2)start - offset);
            points[2] = Vector2Int.RoundToInt((Vector2)end - offset);
            points[3] = Vector2Int.RoundToInt((Vector2)end + offset);

            FillPolygon(points, color, linePixels);

            return linePixels;
        }


        /// <summary>
        /// Tests every pixel in the vertices' bounding box with IsPointInPolygon, and paints and
        /// records only the pixels that fall inside both the polygon and the texture.
        /// </summary>
        private void FillPolygon(Vector2Int[] vertices, Color color, List<Vector2> linePixels)
        {
            var minX = vertices.Min(v => v.x);
            var maxX = vertices.Max(v => v.x);
            var minY = vertices.Min(v => v.y);
            var maxY = vertices.Max(v => v.y);

            for (var y = minY; y <= maxY; y++)
            {
                for (var x = minX; x <= maxX; x++)
                {
                    Vector2Int point = new Vector2Int(x, y);
                    if (IsPointInPolygon(point, vertices))
                    {
                        if (x >= 0 && x < _textureWidth && y >= 0 && y < _textureHeight)
                        {
                            _texture.SetPixel(x, y, color);
                            linePixels.Add(point);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Even-odd ray cast toward +x. The half-open test, with one endpoint strictly above the
        /// row and the other not, counts a vertex shared by two edges once and skips horizontal
        /// edges, which also avoids dividing by zero. Example: for the square
        /// (0,0),(4,0),(4,4),(0,4) and the point (2,2), only the edge at x 4 lies to the right, so
        /// there is one crossing and the point is inside.
        /// </summary>
        private bool IsPointInPolygon(Vector2Int point, Vector2Int[] vertices)
        {
            int intersections = 0;
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector2Int current = vertices[i];
                Vector2Int next = vertices[(i + 1) % vertices.Length];

                if ((current.y > point.y) != (next.y > point.y))
                {
                    float slope = (float)(point.y - current.y) / (next.y - current.y);
                    float x = current.x + slope * (next.x - current.x);

                    if (point.x < x)
                    {
                        intersections++;
                    }
                }
            }

            return (intersections % 2) == 1;
        }

        /// <summary>
        /// Integer Bresenham walk from start to end inclusive, painting each step and returning the
        /// pixels. Example: (0,0) to (3,1) with dx 3, dy 1 and err 2 yields (0,0), (1,0), (2,1),
        /// (3,1).
        /// </summary>
        private List<Vector2> DrawLine(Vector2Int start, Vector2Int end, Color color)
        {
            var linePixels = new List<Vector2>();

            int dx = Mathf.Abs(end.x - start.x);
            int dy = Mathf.Abs(end.y - start.y);
            int sx = start.x < end.x ? 1 : -1;
            int sy = start.y < end.y ? 1 : -1;
            int err = dx - dy;

            int x = start.x;
            int y = start.y;

            while (true)
            {
                linePixels.Add(new Vector2(x, y));
                _texture.SetPixel(x, y, color);

                if (x == end.x && y == end.y)
                    break;

                int e2 = err * 2;
                if (e2 > -dy)
                {
                    err -= dy;
                    x += sx;
                }

                if (e2 < dx)
                {
                    err += dx;
                    y += sy;
                }
            }

            return linePixels;
        }

        /// <summary>
        /// Scanline fill between the lowest and highest vertex rows. For each row it collects the x
        /// values where edges cross, using the same half-open rule so the crossings pair up, sorts
        /// them and fills each pair inclusive. Example: for the triangle (0,0),(10,0),(5,10) at row
        /// 5, the crossings are 8 and 3, with the -2.5 offsets truncated toward zero, so x 3 to 8
        /// is filled.
        /// </summary>
        private void FillShape(Vector2Int[] points, Color fillColor)
        {
            int minY = _textureHeight;
            var maxY = 0;

            foreach (var point in points)
            {
                if (point.y < minY) minY = point.y;
                if (point.y > maxY) maxY = point.y;
            }

            for (var y = minY; y <= maxY; y++)
            {
                // Each edge adds at most one crossing per row, so an array sized to the vertex
                // count is enough.
                var nodes = new int[points.Length];
                var nodeCount = 0;

                for (var i = 0; i < points.Length; i++)
                {
                    var point1 = points[i];
                    var point2 = points[(i + 1) % points.Length];

                    if ((point1.y <= y && point2.y > y) || (point2.y <= y && point1.y > y))
                    {
                        var intersectX = point1.x + (int)((float)(y - point1.y) / (point2.y - point1.y) * (point2.x - point1.x));
                        nodes[nodeCount++] = intersectX;
                    }
                }

                Array.Sort(nodes, 0, nodeCount);

                for (var i = 0; i < nodeCount; i += 2)
                {
                    for (var x = nodes[i]; x <= nodes[i + 1]; x++)
                    {
                        _texture.SetPixel(x, y, fillColor);
                    }
                }
            }
        }

        /// <summary>
        /// Average world position of the handles, or Vector3.zero if there are none.
        /// </summary>
        private Vector3 GetCenterPoint()
        {
            if (_freeFormShapePoints == null || _freeFormShapePoints.Count == 0) return Vector3.zero;
            var center = Vector3.zero;
            foreach (var point in _freeFormShapePoints)
            {
                center += point.transform.position;
            }

            return center / _freeFormShapePoints.Count;
        }

        /// <summary>
        /// Rewrites _points from the handles' local positions and returns that same list instance,
        /// so callers share the list rather than receiving a copy.
        /// </summary>
        public List<Vector3> GetShapePoints()
        {
            UpdatePointsList();
            return _points;
        }

        private void UpdatePointsList()
        {
            _points.Clear();
            foreach (var point in _freeFormShapePoints)
            {
                _points.Add(point.transform.localPosition);
            }
        }

        /// <summary>
        /// Restores a closed shape. The color is applied with alpha 0.7, followed by the world
        /// position, local rotation and size. The stored local points then feed the line and
        /// replace all existing handles. The handles must be rebuilt before CloseShape, because it
        /// draws the texture from them.
        /// </summary>
        public void SetSavedData(DataContainer.FreeFormShapeData freeFormShape)
        {
            var formatBytesToVector3Static = DataContainer.FormatBytesToVector3Static(freeFormShape.color);
            SetColor(new Color(formatBytesToVector3Static.x, formatBytesToVector3Static.y, formatBytesToVector3Static.z, 0.7f));
            rectTransform.position = DataContainer.FormatBytesToVector3Static(freeFormShape.transformData.position);
            rectTransform.localRotation = Quaternion.Euler(DataContainer.FormatBytesToVector3Static(freeFormShape.transformData.rotation));
            rectTransform.sizeDelta = DataContainer.FormatBytesToVector3Static(freeFormShape.transformData.sizeDelta);
            _points.Clear();
            for (var i = 0; i < freeFormShape.points.Length; i++)
            {
                _points.Add(DataContainer.FormatBytesToVector3Static(freeFormShape.points[i]));
            }

            lineRenderer.positionCount = _points.Count;
            lineRenderer.SetPositions(_points.ToArray());

            foreach (var point in _freeFormShapePoints)
            {
                Destroy(point.gameObject);
            }

            _freeFormShapePoints.Clear();

            foreach (var pos in _points)
            {
                var reference = Instantiate(pointPrefab, pointsHolder);
                reference.transform.localPosition = pos;
                _freeFormShapePoints.Add(reference);
            }

            _isSaved = true;
            // Inside CloseShape, RemoveDuplicatePoints also drops the last stored point from the
            // line while its handle stays. Deselecting afterwards hides the delete button that
            // CloseShape turns on.
            CloseShape(false);
            SetSelectedState(false);
        }
    }
}

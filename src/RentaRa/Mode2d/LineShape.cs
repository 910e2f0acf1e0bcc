/*
 * A polyline shape drawn by clicking. Each left click inside the parent rect fixes a vertex, and a
 * trailing handle follows the pointer until a right click or Escape completes the line. Vertices
 * are kept in two lists: _points holds the positions fed to the LineRenderer, and
 * _freeFormShapePoints holds the draggable handle objects. A PolygonCollider2D built around the
 * rendered positions lets a completed, selected line be dragged as a whole. After completion,
 * handle events redraw the line during a drag and rebuild the collider and delete-button placement
 * on release. OnEnable rescales the line when the derived scale has changed, and SetSavedData
 * restores a saved line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace RentaRa.Mode2d
{
    public class LineShape : ShapeDP
    {
        [Header("Settings")]
        [SerializeField] private float colliderThickness = 5;
        /// <summary>
        /// Screen pixels the pointer must move away from the press position before a whole-shape
        /// drag moves the shape.
        /// </summary>
        [SerializeField] private float dragThreshold = 5f;
        [SerializeField] private float rotationSpeedValue = 15f;
        /// <summary>
        /// Base width factor. The renderer's widthMultiplier is the user factor _lineThickness
        /// multiplied by this value.
        /// </summary>
        [SerializeField] private float lineThickness = 1f;
        
        [Space]

        [SerializeField] private Button deleteButton;
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] public LineRendererUIMaskClipper lineRendererUIMaskClipper;

        [Space]
        [SerializeField] private FreeFormShapePoint pointPrefab;
        [SerializeField] private Transform pointsHolder;
        [SerializeField] private LineRenderer lineRenderer;
        [SerializeField] private PolygonCollider2D polygonCollider;
        
        /// <summary>
        /// False while drawing. Once true, clicks no longer add vertices and whole-shape dragging
        /// is handled instead.
        /// </summary>
        private bool _isLineCompleted;
        /// <summary>
        /// The handle that follows the pointer while drawing. CompleteLine removes it and sets this
        /// back to null.
        /// </summary>
        private Transform _lastPoint;
        private Camera _canvasCamera;
        private RectTransform _parentRect;
        private float _cameraDistance;
        private GraphicRaycaster _graphicRaycaster;
        private EventSystem _eventSystem;
        private bool _isPointMoving;
        private bool _canDrag;
        private Vector3 _originalMouseDragPosition;
        private Vector2 _originalOffset;
        private bool _isRightClicked;
        private Vector3 _mouseLastRightClickPos;

        /// <summary>
        /// Renderer positions in this transform's local space. While drawing they can repeat. For
        /// example, a first click at A adds A twice: the fixed vertex plus the trailing handle's
        /// entry. A click at B then appends B and spawns a new trailing entry, giving A,A,B,B
        /// against handles at A, B and the trailing one. Completion drops the last entry and
        /// RemoveDuplicatePoints reduces A,A,B to A,B, one per remaining handle.
        /// </summary>
        private List<Vector3> _points = new List<Vector3>();
        /// <summary>
        /// Handle objects in click order. After completion they are the source the renderer
        /// positions are rebuilt from.
        /// </summary>
        private List<FreeFormShapePoint> _freeFormShapePoints = new List<FreeFormShapePoint>();
        private float _lineThickness = 1f;

        public float GetLineThickness()
        {
            // The same product that SetLineThickness and SetSavedData write to widthMultiplier.
            return _lineThickness * lineThickness;
        }

        void Start()
        {
            // AddPointToMousePos may already have done this setup before Start ran; a set camera
            // skips it here.
            if (_canvasCamera == null)
            {
                if (lineRenderer == null)
                {
                    lineRenderer = GetComponent<LineRenderer>();
                }
                
                lineRenderer.positionCount = 0;
                
                
                _canvasCamera = GetComponentInParent<Canvas>().worldCamera;
                // This distance is used as the depth for ScreenToWorldPoint, so pointer positions
                // are mapped onto the shape's plane.
                _cameraDistance = Vector3.Distance(_canvasCamera.transform.position, transform.position);
                _parentRect = transform.parent.GetComponent<RectTransform>();
            }
            
            _graphicRaycaster = GetComponentInParent<GraphicRaycaster>();
            _eventSystem = EventSystem.current;
            deleteButton.onClick.AddListener(() =>
            {
                OnDeleteButtonPressed();
            });
        }

        /// <summary>
        /// The scale seen at the previous OnEnable. Zero means none has been recorded, so the first
        /// enable only stores it.
        /// </summary>
        private float _lastScale;
        /// <summary>
        /// Set by SetSavedData so that LineCompleted leaves a restored line deselected.
        /// </summary>
        private bool _isSaved = false;
        private void OnEnable()
        {
            int a = GeoLocation.GeoLocationView.Instance.GetDp2DropDownValue();
            // For example, HundredValue 50 with a dropdown value of 200 gives 50 / 2 = 25.
            float newScale = Tab_DP2.Instance.HundredValue / (a / 100f);
            // The line is only rescaled when the scale actually changed since the last enable.
            if (_lastScale != 0 && _lastScale != newScale)
            {
                ResizeObjectToNewScale(newScale);
            }

            _lastScale = newScale;
        }

        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                // While drawing, a click inside the parent rect fixes a vertex and spawns a new
                // trailing handle. Outside the rect, the click is ignored.
                if (!_isLineCompleted && IsPointInSideParentrect(Input.mousePosition))
                {
                    AddPoint(_canvasCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, _cameraDistance)));

                    if (!_isLineCompleted)
                    {
                        SpawnPointToMousePos();
                    }
                }
                else if (_isLineCompleted && _isSelected && !_isPointMoving)
                {
                    // On a completed, selected line, a click arms a whole-shape drag only if a 2D
                    // ray hits this object's own polygon collider. A handle drag in progress
                    // (_isPointMoving) blocks this.
                    Ray ray = _canvasCamera.ScreenPointToRay(Input.mousePosition);
                    RaycastHit2D hit = Physics2D.GetRayIntersection(ray);

                    if (hit.collider != null && hit.collider.gameObject == gameObject) 
                    {
                        _canDrag = true;
                        _originalMouseDragPosition = Input.mousePosition;
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform.parent as RectTransform, Input.mousePosition, _canvasCamera, out Vector2 localMouse);
                        // The offset is the pointer position minus the shape position, in
                        // parent-local space. Later frames place the shape at pointer minus
                        // offset, so it keeps the grab point instead of jumping to it.
                        _originalOffset = new Vector3(localMouse.x, localMouse.y, transform.localPosition.z) - transform.localPosition;
                    }
                    else
                    {
                        _canDrag = false;
                    }
                }
            }

            if (Input.GetMouseButton(0) && _canDrag && _isSelected && !_isPointMoving)
            {
                if (RectTransformUtility.RectangleContainsScreenPoint(_parentRect, Input.mousePosition, _canvasCamera))
                {
                    // The distance is measured from the press position, not from the last frame.
                    // With a threshold of 5, a move of (3,4) has length exactly 5 and does not
                    // count, while (4,4) does. Returning within 5 pixels stops updates again.
                    bool stop = ((Vector2)(Input.mousePosition - _originalMouseDragPosition)).magnitude > dragThreshold;
                    if (stop)
                    {
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform.parent as RectTransform, Input.mousePosition, _canvasCamera, out Vector2 localMouse);
                        Vector3 newPosition = localMouse - _originalOffset;
                        newPosition.z = -1;
                        rectTransform.localPosition = newPosition;
                    }
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                // Any left release ends a whole-shape drag, whether or not the pointer is over the
                // shape.
                _canDrag = false;
            }
            
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                if (!_isLineCompleted)
                {
                    // Escape completes the line one frame later through the coroutine, while a
                    // right click below completes it at once.
                    StartCoroutine(WaitFrameToCompleteLine());
                }
            }
            
            if (Input.GetMouseButtonDown(1))
            {
                if (!_isLineCompleted)
                {
                    CompleteLine();
                }
            }

            // While drawing, the trailing handle and the last renderer position follow the pointer
            // each frame. Outside the parent rect both stay put.
            if (!_isLineCompleted && _lastPoint != null)
            {
                if (IsPointInSideParentrect(Input.mousePosition))
                {
                    var point = _canvasCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, _cameraDistance));
                    point = transform.InverseTransformPoint(point);
                    point.z = 0;
                    _lastPoint.transform.localPosition = point;
                    // The index comes from _points, which can hold more entries than there are
                    // handles. Its last entry always belongs to the trailing handle.
                    lineRenderer.SetPosition(_points.Count - 1, _lastPoint.transform.localPosition);
                }
            }
        }

        public bool IsLineCompleted()
        {
            return _isLineCompleted;
        }

        public override void SetColor(Color color)
        {
            lineRenderer.startColor = color;
            lineRenderer.endColor = color;
            _selectedColor = color;
        }

        /// <summary>
        /// Shows or hides the delete button and all vertex handles together. Handles under an
        /// inactive holder get no Update calls and so cannot be dragged.
        /// </summary>
        public override void SetSelectedState(bool isSelected)
        {
            _isSelected = isSelected;
            deleteButton.gameObject.SetActive(isSelected);
            pointsHolder.gameObject.SetActive(isSelected);
        }

        /// <summary>
        /// For example, a value of 2 with a serialized lineThickness of 1.5 gives a widthMultiplier
        /// of 3.
        /// </summary>
        public void SetLineThickness(float value)
        {
            Debug.Log($"Set line renderer thickness {value}");
            _lineThickness = value;
            lineRenderer.widthMultiplier = value * lineThickness;
        }

        /// <summary>
        /// Works in two passes. The first pass multiplies each handle's distance from the handles'
        /// centroid by relativeScale. The centroid is then moved so that its distance from the
        /// parent rect's position is also multiplied, and each handle is placed at the new centroid
        /// plus its scaled offset. For example, going from 2 to 4 gives relativeScale 2: a handle 1
        /// unit from a centroid 3 units from the parent ends up 2 units from a centroid 6 units
        /// away.
        /// </summary>
        private void ResizeObjectToNewScale(float newScale)
        {
            // A zero _lastScale would also make relativeScale a division by zero.
            if (_lastScale == 0 || _freeFormShapePoints.Count == 0)
                return;
            
            float relativeScale = newScale / _lastScale;

            // This list needs one entry per handle, because the second loop overwrites
            // linePoints[i] by index.
            List<Vector3> linePoints = new List<Vector3>();
            List<Vector2> pointsCalc = new List<Vector2>();

            Vector3 gravityCenter = new Vector3(_freeFormShapePoints.Average(t => t.transform.position.x),
                _freeFormShapePoints.Average(t => t.transform.position.y));
            
            foreach (var point in _freeFormShapePoints)
            {
                Vector2 point1 = gravityCenter;
                Vector2 point2 = new Vector2(point.transform.position.x, point.transform.position.y);

                float distance = Vector3.Distance(point2, point1);
                distance = distance * relativeScale;

                Vector2 directionVector = (point2 - point1).normalized;

                Vector2 newPoint = point1 + directionVector * distance;
                
                point.transform.position = new Vector3(newPoint.x, newPoint.y, point.transform.position.z);
                
                pointsCalc.Add(newPoint);
                
                var localPosition = lineRenderer.transform.InverseTransformPoint(point.transform.position);
                localPosition.z = 0;
                linePoints.Add(localPosition);
            }
            
            // Offsets are measured after the first pass, so they already include the scaled size.
            List<Tuple<Vector2, float>> pointsCalcRelative = new List<Tuple<Vector2, float>>();
            foreach (var VARIABLE in _freeFormShapePoints)
            {
                Vector2 point1 = VARIABLE.transform.position;

                float distance = Vector3.Distance(point1, gravityCenter);
                Vector2 directionVector = (point1 - (Vector2)gravityCenter).normalized;
                pointsCalcRelative.Add(Tuple.Create(directionVector, distance));
            }
            

            Vector2 parentRectPoint = _parentRect.position;
            float distance1 = Vector3.Distance(gravityCenter, parentRectPoint);
            distance1 = distance1 * relativeScale;
            
            
            Vector2 directionVector1 = ((Vector2)gravityCenter - parentRectPoint).normalized;
            gravityCenter = parentRectPoint + directionVector1 * distance1;
            
            for (int i = 0; i < _freeFormShapePoints.Count; i++)
            {
                FreeFormShapePoint point = _freeFormShapePoints[i];

                Vector2 newPoint = (Vector2)gravityCenter + pointsCalcRelative[i].Item1 * pointsCalcRelative[i].Item2;
                
                point.transform.position = new Vector3(newPoint.x, newPoint.y, point.transform.position.z);
                
                var localPosition = lineRenderer.transform.InverseTransformPoint(point.transform.position);
                localPosition.z = 0;
                linePoints[i] = localPosition;
            }

            // Renderer positions are rebuilt from the handles, so their count then equals the
            // handle count.
            lineRenderer.positionCount = linePoints.Count;
            lineRenderer.SetPositions(linePoints.ToArray());
            UpdateCollider();
            CalculateDeleteButtonPosition();
        }

        IEnumerator WaitFrameToCompleteLine()
        {
            yield return null;
            CompleteLine();
        }
        
        /// <summary>
        /// Ends drawing by discarding the trailing handle and its final _points entry, then pushing
        /// the rest to the renderer. With no handles at all, it returns early and drawing
        /// continues.
        /// </summary>
        private void CompleteLine()
        {
            if (_freeFormShapePoints.Count == 0)
                return;
            if (_lastPoint != null)
            {
                _freeFormShapePoints.RemoveAt(_freeFormShapePoints.Count - 1);
                _points.RemoveAt(_points.Count - 1);
                
                lineRenderer.positionCount = _points.Count;
                lineRenderer.SetPositions(_points.ToArray());
                
                Destroy(_lastPoint.gameObject);
                _lastPoint = null;
            }
            LineCompleted();
        }
        
        /// <summary>
        /// Raycasts the pointer through the canvas raycaster and through the raycasters on the
        /// delete button and the points holder. Returns true if any hit object is this shape's rect
        /// or lies beneath it.
        /// </summary>
        private bool IsMouseOverChild()
        {
            var pointerEventData = new PointerEventData(_eventSystem) { position = Input.mousePosition };
            var results = new List<RaycastResult>();
            
            _graphicRaycaster.Raycast(pointerEventData, results);
            
            var results1 = new List<RaycastResult>();
            deleteButton.GetComponent<GraphicRaycaster>().Raycast(pointerEventData, results1);
            results.AddRange(results1);
            
            
            var results2 = new List<RaycastResult>();
            pointsHolder.GetComponent<GraphicRaycaster>().Raycast(pointerEventData, results2);
            results.AddRange(results2);

            foreach (RaycastResult result in results)
            {
                if (result.gameObject.transform.IsChildOf(rectTransform))
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Keeps the first occurrence of each position under exact equality and drops every later
        /// repeat, even a non-adjacent one. With zero or one position nothing changes.
        /// </summary>
        private void RemoveDuplicatePoints()
        {
            int numPositions = lineRenderer.positionCount;

            if (numPositions <= 1)
            {
                return;
            }

            Vector3[] pointPositions = new Vector3[numPositions];
            lineRenderer.GetPositions(pointPositions);

            List<Vector3> uniquePoints = new List<Vector3>();

            for (int i = 0; i < numPositions; i++)
            {
                if (!uniquePoints.Contains(pointPositions[i]))
                {
                    uniquePoints.Add(pointPositions[i]);
                }
            }

            lineRenderer.positionCount = uniquePoints.Count;
            lineRenderer.SetPositions(uniquePoints.ToArray());
        }

        /// <summary>
        /// Marks the line finished and selected. Unless callSelectShape is false, as on the restore
        /// path, it asks Tab_DP2 to select the line a frame later. It then places the delete button
        /// and makes every handle draggable.
        /// </summary>
        private void LineCompleted(bool callSelectShape = true)
        {
            _isLineCompleted = true;
            _isSelected = true;
            if (Tab_DP2.Instance && callSelectShape)
            {
                Tab_DP2.Instance.WaitFrameToSelectShape(ShapeType.Line, this, true);
            }
            
            CalculateDeleteButtonPosition();
            deleteButton.gameObject.SetActive(true);
            
            foreach (var VARIABLE in _freeFormShapePoints)
            {
                VARIABLE.SetupCanMove(_canvasCamera, _parentRect);
                VARIABLE.OnPointStartMove += () =>
                {
                    // While this is set, Update ignores clicks that would start a whole-shape
                    // drag.
                    _isPointMoving = true;
                };
                VARIABLE.OnPointMoved += () =>
                {
                    List<Vector3> linePoints = new List<Vector3>();
                    foreach (var point in _freeFormShapePoints)
                    {
                        // Handle world positions are converted to this transform's local space
                        // with z set to 0, matching how the other paths write renderer positions.
                        var localPosition = transform.InverseTransformPoint(point.transform.position);
                        localPosition.z = 0;
                        linePoints.Add(localPosition);
                    }
                
                    lineRenderer.positionCount = linePoints.Count;
                    lineRenderer.SetPositions(linePoints.ToArray());
                };
                VARIABLE.OnPointEndMove += () =>
                {
                    // The collider and button are only rebuilt on release, not on every move.
                    UpdateCollider();
                    CalculateDeleteButtonPosition();
                    _isPointMoving = false;
                };
            }
            
            RemoveDuplicatePoints();
            
            // For a restored line, SetSelectedState immediately hides the button and handles that
            // were just shown.
            if (_isSaved)
            {
                SetSelectedState(false);
                _isSaved = false;
            }
        }

        /// <summary>
        /// Places the button horizontally at the handles' average x and vertically at the highest
        /// handle. It then raises it 26 anchored units and resets its world rotation.
        /// </summary>
        private void CalculateDeleteButtonPosition()
        {
            var (highestPointPosition, centroid) = GetHighestPointPosition();
            deleteButton.transform.position = new Vector3(centroid.x, highestPointPosition.y,
                deleteButton.transform.position.z);

            RectTransform buttonRectTransform = deleteButton.GetComponent<RectTransform>();
            buttonRectTransform.anchoredPosition = new Vector2(buttonRectTransform.anchoredPosition.x,
                buttonRectTransform.anchoredPosition.y + 26);
            buttonRectTransform.transform.rotation = Quaternion.identity;
        }

        /// <summary>
        /// On equal y values, the first handle in the list wins because the test uses strict
        /// greater-than. The centroid is the plain mean of all handle world positions.
        /// </summary>
        private (Vector3 highestPointPosition, Vector3 centroid) GetHighestPointPosition()
        {
            Vector3 highestPointPosition = Vector3.zero;
            float highestYValue = float.MinValue;
            
            foreach (var child in _freeFormShapePoints)
            {
                if (child.transform.position.y > highestYValue)
                {
                    highestYValue = child.transform.position.y;
                    highestPointPosition = child.transform.position;
                }
            }
            
            Vector3 centroid = _freeFormShapePoints.Aggregate(Vector3.zero, (acc, point) => acc + point.transform.position) / _freeFormShapePoints.Count;
            return (highestPointPosition, centroid);
        }

        private bool IsPointInSideParentrect(Vector3 point)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(_parentRect, Input.mousePosition, _canvasCamera);
        }

        /// <summary>
        /// Creates the trailing handle at the pointer, adds it to both lists and makes it
        /// _lastPoint, so that Update moves it and the last renderer position.
        /// </summary>
        private void SpawnPointToMousePos()
        {
            var point = _canvasCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, _cameraDistance));
            point = transform.InverseTransformPoint(point);
            point.z = 0;
            FreeFormShapePoint newPoint = Instantiate(pointPrefab, pointsHolder);
            newPoint.transform.localPosition = point;
            _points.Add(point);
            _freeFormShapePoints.Add(newPoint);
            lineRenderer.positionCount = _points.Count;
            lineRenderer.SetPositions(_points.ToArray());
            _lastPoint = newPoint.transform;
        }

        /// <summary>
        /// Repeats Start's camera setup so this works even before Start has run. Start then skips
        /// that setup because _canvasCamera is already set.
        /// </summary>
        public void AddPointToMousePos(Vector3 mousePos)
        {
            if (_canvasCamera == null)
            {
                if (lineRenderer == null)
                {
                    lineRenderer = GetComponent<LineRenderer>();
                }

                lineRenderer.positionCount = 0;


                _canvasCamera = GetComponentInParent<Canvas>().worldCamera;
                _cameraDistance = Vector3.Distance(_canvasCamera.transform.position, transform.position);
                _parentRect = transform.parent.GetComponent<RectTransform>();
            }

            AddPoint(_canvasCamera.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, _cameraDistance)));
            SpawnPointToMousePos();
        }
        
        /// <summary>
        /// Converts a world point to local space with z set to 0. Only the first vertex gets a new
        /// handle here. Later vertices only extend _points, and the current trailing handle stays
        /// behind as that vertex's handle.
        /// </summary>
        private void AddPoint(Vector3 point)
        {
            point = transform.InverseTransformPoint(point);
            point.z = 0;
            if (_lastPoint == null)
            {
                FreeFormShapePoint newPoint = Instantiate(pointPrefab, pointsHolder);
                newPoint.transform.localPosition = point;
                _points.Add(point); 
                _freeFormShapePoints.Add(newPoint);
                lineRenderer.positionCount = _points.Count;
                lineRenderer.SetPositions(_points.ToArray());
            }
            else
            {
                _points.Add(point);
                lineRenderer.positionCount = _points.Count;
                lineRenderer.SetPositions(_points.ToArray());
            }

            UpdateCollider();
        }

        /// <summary>
        /// Builds one closed outline around the rendered polyline. One side fills pathPoints
        /// forwards and the opposite side fills it from the end backwards, so the path runs out
        /// along one side and back along the other. For example, positions (0,0),(10,0) with
        /// thickness 5 give (0,-5),(10,-5),(10,5),(0,5).
        /// </summary>
        private void UpdateCollider()
        {
            Vector3[] linePositions = new Vector3[lineRenderer.positionCount];
            // With fewer than two positions, the previous collider path is left unchanged.
            if (linePositions.Length < 2) return;

            lineRenderer.GetPositions(linePositions);

            Vector2[] pathPoints = new Vector2[linePositions.Length * 2];

            for (int i = 0; i < linePositions.Length; i++)
            {
                Vector3 perpendicular = GetPerpendicular(linePositions, i) * colliderThickness;

                pathPoints[i] = linePositions[i] + perpendicular;
                pathPoints[pathPoints.Length - 1 - i] = linePositions[i] - perpendicular;
            }

            polygonCollider.pathCount = 1;
            polygonCollider.SetPath(0, pathPoints);
        }
        
        /// <summary>
        /// Returns the unit direction turned by -90 degrees. Endpoints use their single segment,
        /// while interior points use the average of the two unit segment directions, so corners are
        /// offset along the bisector normal. An endpoint on a zero-length segment normalizes to
        /// zero and gets no offset.
        /// </summary>
        private Vector2 GetPerpendicular(Vector3[] points, int index)
        {
            if (index == 0)
            {
                Vector2 direction = (Vector2)points[1] - (Vector2)points[0];
                Vector2 normalizedDirection = direction.normalized;
                return Rotate(normalizedDirection, -90);
            }
            else if (index == points.Length - 1)
            {
                Vector2 direction = (Vector2)points[index] - (Vector2)points[index - 1];
                Vector2 normalizedDirection = direction.normalized;
                return Rotate(normalizedDirection, -90);
            }
            else
            {
                Vector2 direction1 = (Vector2)points[index] - (Vector2)points[index - 1];
                Vector2 direction2 = (Vector2)points[index + 1] - (Vector2)points[index];
                Vector2 averageDirection = (direction1.normalized + direction2.normalized)/2;
                Vector2 normalizedDirection = averageDirection.normalized;
                return Rotate(normalizedDirection, -90);
            }
        }

        /// <summary>
        /// A 2D rotation matrix. At -90 degrees it maps (x, y) to (y, -x), so (1,0) becomes (0,-1).
        /// </summary>
        private Vector2 Rotate(Vector2 v, float degrees)
        {
            float radians = degrees * Mathf.Deg2Rad;
            float sin = Mathf.Sin(radians);
            float cos = Mathf.Cos(radians);

            return new Vector2(
                cos * v.x - sin * v.y,
                sin * v.x + cos * v.y
            );
        }

        /// <summary>
        /// Rebuilds _points from the handles' local positions and returns that internal list
        /// itself, not a copy.
        /// </summary>
        public List<Vector3> GetLinePoints()
        {
            _points.Clear();
            foreach (var VARIABLE in _freeFormShapePoints)
            {
                _points.Add(VARIABLE.transform.localPosition);
            }

            return _points;
        }

        public Vector3 GetLocalPosition()
        {
            return rectTransform.localPosition;
        }

        /// <summary>
        /// Restores a line from saved data. It decodes points, colour and thickness, sets the
        /// renderer and local position, destroys the old handles and creates one handle per saved
        /// point. It then completes the line without asking Tab_DP2 to select it.
        /// </summary>
        public void SetSavedData(DataContainer.LineShapeData lineShapeData)
        {
            _points.Clear();
            for (int i = 0; i < lineShapeData.points.Length; i++)
            {
                _points.Add(DataContainer.FormatBytesToVector3Static(lineShapeData.points[i]));
            }

            Vector3 colorVector = DataContainer.FormatBytesToVector3Static(lineShapeData.color);
            SetColor(new Color(colorVector.x, colorVector.y, colorVector.z));
            
            _lineThickness = lineShapeData.thickness;
            
            lineRenderer.widthMultiplier = _lineThickness * lineThickness;
            lineRenderer.positionCount = _points.Count;
            lineRenderer.SetPositions(_points.ToArray());
            
            Vector3 rectTransformPosition = DataContainer.FormatBytesToVector3Static(lineShapeData.transformData.position);
            rectTransform.localPosition = rectTransformPosition;
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, rectTransform.anchoredPosition.y);
            

            // Clear existing points
            foreach (var point in _freeFormShapePoints)
            {
                Destroy(point.gameObject);
            }
            _freeFormShapePoints.Clear();


            foreach (var point in _points)
            {
                var newPoint = Instantiate(pointPrefab, pointsHolder);
                newPoint.transform.localPosition = point;
                _freeFormShapePoints.Add(newPoint);
            }
            
            // Read by LineCompleted, which then deselects the line and resets this flag.
            _isSaved = true;
            
            UpdateCollider();
            LineCompleted(false);
        }
    }

}

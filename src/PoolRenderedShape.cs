/*
 * Shows the pool as a blinking square image on the map that, while selected, can be dragged with
 * the left button and rotated with the right. Its size comes from the exported pool length and
 * width times a scale made from the Tab_DP2 value and the dropdown percentage. Its sprite is the
 * exported top-view PNG from persistent storage, turned white wherever it is mostly opaque. When
 * that scale changes between enables, the pool is moved towards or away from its parent's pivot by
 * the same ratio. Blinking starts in Start and on selection, and stops on deselection or disable.
 */
using System;
using System.Collections;
using System.IO;
using RentaRa.Mode2d;
using RentaRa.Mode2d.GeoLocation;
using RentaRa.Mode2d.CustomAssets;
using UnityEngine;
using UnityEngine.UI;
using static RentaRa.Mode2d.CustomAssets.CustomAssetListenersHandler;

public class PoolRenderedShape : ShapeDP
{
    [Header("REFERENCE OBJECTS")]
    [Space]
    [SerializeField] private Image poolImage;
    [SerializeField] private RectTransform rectTransform;

    [Header("Interaction settings")]
    [Space]
    [SerializeField] private float dragThreshold = 5f;
    [SerializeField] private float rotationSpeedValue = 1f;

    /// <summary>
    /// Scale from the last MakePool call; zero means there was no earlier call, which skips
    /// repositioning.
    /// </summary>
    private float _lastScale = 0f;
    private float _length;
    private float _depth;
    private float _width;

    private bool _isRightClicked;
    private bool _canDrag;
    private Vector3 _mouseLastRightClickPos;
    
    private Vector2 _originalOffset;
    private Vector3 _originalMouseDragPosition;

    private Camera _canvasCamera;
    private float _cameraDistance;
    private RectTransform _parentRect;
    
    /// <summary>
    /// Set only after the first OnEnable has called MakePool, so the first MakePool never
    /// repositions the pool.
    /// </summary>
    private bool _isEnabledBefore;
    private Coroutine _blinkCoroutine;
    /// <summary>
    /// Set when selection happens while the object is inactive, because Unity cannot start a
    /// coroutine on an inactive object; OnEnable consumes it and starts blinking then.
    /// </summary>
    private bool _blinkOnEnable;
    private Texture2D _topTexture;
    private Sprite _topSprite;

    /// <summary>
    /// The blink alternates between these two colours; Item2 is the resting colour restored
    /// whenever blinking stops.
    /// </summary>
    private (Color,Color) buttonColor = (Color.green, new Color(153f/255f, 194f/255f, 216f/255f));
    
    void OnEnable()
    {
        this.MakePool();
        this._isEnabledBefore = true;
        
        if (_blinkOnEnable)
        {
            _blinkOnEnable = false;
            if (_blinkCoroutine != null)
            {
                StopCoroutine(_blinkCoroutine);
            }
            // Any running blink is stopped first so only one loop toggles the colour.
            this._blinkCoroutine = StartCoroutine(BlinkPool());
        }
    }

    private void OnDisable()
    {
        if (_blinkCoroutine != null)
        {
            StopCoroutine(_blinkCoroutine);
        }
        this.poolImage.color = buttonColor.Item2;
    }

    private void Start()
    {
        this._canvasCamera = GetComponentInParent<Canvas>().worldCamera;
        this._cameraDistance = Vector3.Distance(this._canvasCamera.transform.position, transform.position);
        
        this._parentRect = transform.parent.GetComponent<RectTransform>();

        if (_blinkCoroutine != null)
        {
            StopCoroutine(_blinkCoroutine);
        }
        // Blinking begins here whether or not the shape is selected.
        _blinkCoroutine = StartCoroutine(BlinkPool());
    }


    private void Update()
    {
        // Drag
        if (Input.GetMouseButtonDown(0))
        {
            // A left press anywhere arms dragging while selected, not only a press on the pool;
            // each held frame still requires the cursor to be inside the parent before the pool
            // moves.
            this._canDrag = this._isSelected;
            this._originalMouseDragPosition = Input.mousePosition;
            
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTransform.parent as RectTransform, Input.mousePosition, this._canvasCamera, out Vector2 currentMousePosition);
            // The offset keeps the grab point under the cursor: pressing at (120, 40) with the
            // pool at (100, 30) stores (20, 10), so a cursor at (220, 40) puts the pool at (200,
            // 30).
            this._originalOffset = (Vector2) new Vector3(currentMousePosition.x, currentMousePosition.y, this.transform.localPosition.z) - (Vector2) this.transform.localPosition;
        }

        if (Input.GetMouseButton(0))
        {
            if (_isSelected && this._canDrag && RectTransformUtility.RectangleContainsScreenPoint(this._parentRect, Input.mousePosition, this._canvasCamera))
            {
                if (((Vector2) (Input.mousePosition - this._originalMouseDragPosition)).magnitude > dragThreshold)
                {
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTransform.parent as RectTransform, Input.mousePosition, this._canvasCamera, out Vector2 currentMousePosition);
                    
                    this.rectTransform.localPosition = currentMousePosition - this._originalOffset;
                }
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            this._canDrag = false;
        }

        // Rotation
        if (Input.GetMouseButtonDown(1))
        {
            // Rotation is armed only when the right press is on the pool itself while it is
            // selected.
            this._isRightClicked = this._isSelected &&RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition, this._canvasCamera) ;
            this._mouseLastRightClickPos = Input.mousePosition;
            
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTransform.parent as RectTransform, Input.mousePosition, this._canvasCamera, out Vector2 currentMousePosition);
            this._originalOffset = (Vector2) new Vector3(currentMousePosition.x, currentMousePosition.y, this.transform.localPosition.z) - (Vector2) this.transform.localPosition;
        }

        if (Input.GetMouseButtonUp(1))
        {
            this._isRightClicked = false;
        }

        if (this._isRightClicked && this._mouseLastRightClickPos != Input.mousePosition)
        {
            // Angle grows with the cursor distance moved since the last frame, and its sign
            // depends only on horizontal direction; purely vertical motion counts as leftward.
            // Moving 10 pixels right at 60 fps with speed 1 turns about 0.17 degrees about z.
            var distance = Vector3.Distance(Input.mousePosition, _mouseLastRightClickPos);
            var dir = Input.mousePosition.x > _mouseLastRightClickPos.x ? 1 : -1;
            
            transform.localRotation *= Quaternion.Euler(Vector3.forward * distance * dir * rotationSpeedValue / Application.targetFrameRate);
            this._mouseLastRightClickPos = Input.mousePosition;
        }
    }

    public override void SetSelectedState(bool isSelected)
    {
        base.SetSelectedState(isSelected);
        
        if (isSelected)
        {
            if (_blinkCoroutine != null)
            {
                StopCoroutine(_blinkCoroutine);
            }

            // Starting a coroutine on an inactive object fails, so the start is deferred to
            // OnEnable through the flag.
            if (!this.gameObject.activeInHierarchy)
            {
                _blinkOnEnable = true;
                return;
            }
            
            this._blinkCoroutine = StartCoroutine(BlinkPool());
        }
        else
        {
            _blinkOnEnable = false;
            if (_blinkCoroutine != null)
            {
                StopCoroutine(_blinkCoroutine);
            }
            this.poolImage.color = buttonColor.Item2;
        }
    }
    
    
    private IEnumerator BlinkPool()
    {
        while (true)
        {
            // Toggles by comparing with Item1; if the colour is neither of the pair, the first
            // step sets Item1.
            this.poolImage.color = this.poolImage.color == buttonColor.Item1 ? buttonColor.Item2 : buttonColor.Item1;
            yield return new WaitForSeconds(0.6f);
        }
    }

    public void MakePool()
    {
        int dp2DropDownValue = GeoLocationView.Instance.GetDp2DropDownValue();
        // The scale is the Tab_DP2 value divided by the dropdown value read as a fraction: a value
        // of 50 with a dropdown of 200 gives 50 / 2 = 25.
        float customScaleValue = Tab_DP2.Instance.HundredValue / (dp2DropDownValue / 100f);
        
        // Repositioning needs an earlier scale that differs from the new one and an earlier
        // enable; it must run before _lastScale is overwritten, because ResizeObjectToNewScale
        // divides by the old value.
        if ((this._lastScale != 0 && this._lastScale != customScaleValue) && this._isEnabledBefore)
        {
            try
            {
                ResizeObjectToNewScale(customScaleValue);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error setting pool scale: {e.Message}");
            }
        }
        
        this._lastScale = customScaleValue;
        
        try
        {
            var exportDPManagerPoolData = ExportDPManager.Instance.GetPoolInfoData();
            if (exportDPManagerPoolData == null)
            {
                Debug.LogError("Pool data is null from ExportDPManager");
                return;
            }
            
            this._length = exportDPManagerPoolData.Length;
            this._depth = exportDPManagerPoolData.Depth;
            this._width = exportDPManagerPoolData.Width;
            
            
            // Width and length are multiplied by the scale and divided by 0.99, and the larger
            // result is used for both sides, giving a square image; width 4, length 8 and scale 25
            // give about 202 by 202.
            float cWidth = this._width * this._lastScale / 0.99f;
            float cDepth = this._length * this._lastScale / 0.99f;
            
            float cSize = Mathf.Max(cWidth, cDepth);
            this.poolImage.rectTransform.sizeDelta = new Vector2(cSize, cSize);

            // The sprite is read from disk again on every MakePool call, which includes every
            // enable.
            LoadExportedImages();
        }
        catch (Exception e)
        {
            Debug.LogError($"Error setting scale: {e.Message}");
        }
    }
    
    void ResizeObjectToNewScale(float newScale)
    {
        // Calculate the scale factor
        if (this._lastScale == 0)
        {
            return;
        }

        // Distance from the parent's pivot is scaled by new over old scale along the same
        // direction: 100 units away with the scale going from 25 to 50 ends 200 units away. At the
        // pivot itself the normalised direction is zero and the pool stays put.
        float scaleFactor = newScale / this._lastScale;

        // Calculate the center point of the radius
        if (_parentRect == null)
        {
            _parentRect = transform.parent.GetComponent<RectTransform>();
        }

        Vector2 centerPoint = _parentRect.position;

        // Calculate the new distance from the center point
        Vector2 currentPos = new Vector2(transform.position.x, transform.position.y);

        float currentDistance = Vector3.Distance(currentPos, centerPoint) * scaleFactor;
        Vector2 dir = (currentPos - centerPoint).normalized;
        Vector2 newPos = centerPoint + dir * currentDistance;
        transform.position = new Vector3(newPos.x, newPos.y, transform.position.z);
    }

    void LoadExportedImages()
    {
        string folderName = "mode2d";
        // Retrieve the directory path for persistent data storage
        string dataDirectory = Application.persistentDataPath;

        if (!Directory.Exists(dataDirectory))
        {
            Debug.LogError("Exported mode2d images doesn't exist");
            return;
        }

        string mode2dFolderPath = $"{dataDirectory}/{folderName}";

        if (!Directory.Exists(mode2dFolderPath))
        {
            Debug.LogError("Mode2d images folder is null");
            return;
        }

        // Load the Top image
        string topImagePath = Path.Combine(mode2dFolderPath, "Top.png");
        LoadTopImage(topImagePath);
    }

    void LoadTopImage(string imagePath)
    {
        Debug.Log("Loading top image: " + imagePath);
        try
        {
            byte[] imageData = File.ReadAllBytes(imagePath);
            // LoadImage replaces this 2 by 2 size with the PNG's own dimensions.
            Texture2D topTexture = new Texture2D(2, 2);
            if (topTexture.LoadImage(imageData))
            {
                // Loop through each pixel and replace mostly opaque pixels with white
                Color[] pixels = topTexture.GetPixels();
                for (int i = 0; i < pixels.Length; i++)
                {
                    // Pixels more than half opaque become pure white and lose their colour;
                    // fainter ones keep theirs. The result is a white shape that takes on
                    // poolImage.color as its tint, which is the colour the blink alternates.
                    if (pixels[i].a > 0.5f) // Check if alpha is above half
                    {
                        // Replace pixel with white
                        pixels[i] = Color.white;
                    }
                }

                // Set the modified pixels back to the texture
                topTexture.SetPixels(pixels);
                topTexture.Apply();
                
                // A centred pivot places the sprite in the middle of the square image.
                Sprite topSprite = Sprite.Create(topTexture, new Rect(0, 0, topTexture.width, topTexture.height), new Vector2(0.5f, 0.5f));
                this.poolImage.sprite = topSprite;
                if (_topSprite != null)
                {
                    Destroy(_topSprite);
                }
                if (_topTexture != null)
                {
                    Destroy(_topTexture);
                }
                _topSprite = topSprite;
                _topTexture = topTexture;
            }
            else
            {
                Destroy(topTexture);
                Debug.LogError("Failed to load image data from path: " + imagePath);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error loading image from path: " + imagePath + ". Exception: " + e.Message);
        }
    }
}

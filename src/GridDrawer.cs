/*
 * Draws a grid over the canvas as one continuous LineRenderer polyline. Start must run first
 * because it creates the LineRenderer. RecountCellsSize takes cell counts, derives the spacing and
 * a starting corner, then calls DrawGrid. DrawGrid zigzags first leftward, drawing vertical lines,
 * then upward, drawing horizontal lines. DrawGrid moves xPos and yPos as it walks, so a fresh
 * drawing relies on RecountCellsSize resetting them first.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Rect = UnityEngine.Rect;
using Screen = UnityEngine.Screen;

public class GridDrawer : MonoBehaviour
{
   
   
   
   [SerializeField] private GameObject _canvas;
   [SerializeField] private Material _material;
   private LineRenderer _lineRenderer;
   
   private float _width, _height;
   private float xPos,yPos, zPos;
   private float step = 10f;

   public void RecountCellsSize(float _w, float _h)
   {
      if (_lineRenderer.positionCount > 1)
      {
         _lineRenderer.positionCount = 1;
      }
      float k;
      if (_w > _h)
      {
         k = _w;
      }
      else
      {
         k = _h;
      }

      // The larger count is doubled. For 5×3 cells, k=10 and step=_width/10.
      k *= 2;

      _width = ((RectTransform)_canvas.GetComponent<RectTransform>()).localScale.x * Screen.width;
      _height = ((RectTransform)_canvas.GetComponent<RectTransform>()).localScale.y * Screen.height;

      // The start point is offset by half the canvas size from the canvas position; z sits one
      // unit below the canvas z.
      xPos = _canvas.transform.position.x + _width/2;
      yPos = _canvas.transform.position.y + _height/2;
      zPos = _canvas.transform.position.z - 1;

      step = (_width / k);
      
      DrawGrid();
   }

   private void Start()
   {
      _lineRenderer = gameObject.AddComponent<LineRenderer>();
      _width = ((RectTransform)_canvas.GetComponent<RectTransform>()).localScale.x * Screen.width;
      _height = ((RectTransform)_canvas.GetComponent<RectTransform>()).localScale.y * Screen.height;
   }

   public void DrawGrid()
   {
      _lineRenderer.material = _material;
      _lineRenderer.widthMultiplier = .5f;
      
      Vector3 start = new Vector3(xPos,yPos,zPos);
      Vector3 w = start;
      bool leftToRight = false;
      bool breakCycle = false;
      int direction = 1;
      // Because step is _width/k, this is 4k-1 points; for k=10 that gives 39 points.
      int counter = (int) (_width / step) * 4-1;
      Vector3[] positions = new Vector3[counter];
      _lineRenderer.positionCount =counter;

      for (int i = 0; i < positions.Length; i++)
      {
         if (!breakCycle)
         {
            if (!leftToRight)
            {
               xPos -= step;
               w = new Vector3(xPos, yPos, zPos);
            }
            else
            {
               // direction flips after each vertical sweep, so the line goes down the full height
               // and then back up.
               yPos -= _height * direction;
               w = new Vector3(xPos, yPos, zPos);
               direction *= -1;
            }

            leftToRight = !leftToRight;
            // Once x has passed the left edge and y is below 0, the walk switches to the
            // horizontal phase.
            if (w.x <= start.x - _width && w.y < 0)
            {
               breakCycle = true;
               leftToRight = false;
               direction = 1;
            }
         }
         else
         {
            if (!leftToRight)
            {
               yPos += step;
               w = new Vector3(xPos,yPos,zPos);
            }
            else
            {
               // Horizontal sweeps span _width+step and alternate right and left, while yPos
               // climbs by step between them.
               xPos += (_width + step) * direction;
               w = new Vector3(xPos, yPos, zPos);
               direction *= -1;
            }
            leftToRight = !leftToRight;
         }

         positions[i] = w;
      }
      _lineRenderer.SetPositions(positions);
   }
}

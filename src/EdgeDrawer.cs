/*
 * Draws an edge as a textured strip in Unity's immediate-mode GUI. Both endpoints are offset and
 * mapped through the plan matrix. The GUI matrix is then rotated about the start point so that one
 * horizontal rect covers the edge, and the matrix is restored afterwards.
 */
using UnityEngine;

public class EdgeDrawer
{
	public static void Draw(Edge2 edge, Matrix4x4 planMatrix, int thickness = 10, float offsetWidth = 0f, float offsetHeight = 0f)
	{
		Matrix4x4 savedMatrix = GUI.matrix;
		Vector2 endPoint = (Vector2)edge.GetNextPoint2();
		endPoint.Set(endPoint.x + offsetWidth, endPoint.y + offsetHeight);
		endPoint = planMatrix.MultiplyPoint(endPoint);
		Vector2 startPoint = (Vector2)edge.GetPrevPoint2();
		startPoint.Set(startPoint.x + offsetWidth, startPoint.y + offsetHeight);
		startPoint = planMatrix.MultiplyPoint(startPoint);
		float angle = Vector2.Angle(endPoint - startPoint, Vector2.right);
		// Vector2.Angle is unsigned (0 to 180), so the sign comes from the y order; GUI y grows
		// downward.
		if (startPoint.y > endPoint.y)
		{
			angle = -angle;
		}
		GUIUtility.RotateAroundPivot(angle, startPoint);
		// thickness / 2 is integer division, so thickness 9 shifts the rect up by 4.
		GUI.DrawTexture(new Rect(startPoint.x, startPoint.y - (float)(thickness / 2), (endPoint - startPoint).magnitude, (float)thickness), EdgeDrawer.SOLID_EDGE_TEXTURE);
		// Later GUI calls would otherwise inherit the rotation.
		GUI.matrix = savedMatrix;
	}

	public static Texture2D SOLID_EDGE_TEXTURE;
}

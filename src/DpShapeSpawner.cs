/*
 * Base class whose virtual members for spawning, selecting, recolouring and deleting shapes do
 * nothing. GetSelectedShape returns null unless a subclass overrides it.
 */
using RentaRa.Mode2d;
using UnityEngine;

public class DpShapeSpawner : MonoBehaviour
{
    public virtual void SpawnShape(ShapeType shapeType, Color shapeColor) { }

    public virtual void DeleteSelectedShape() { }

    public virtual void WaitFrameToSelectShape(ShapeType shapeType, ShapeDP shapeDP, bool addShapeProperties = false) { }

    public virtual void UpdatePointDeVueUiData(string text) { }

    public virtual ShapeDP GetSelectedShape() => null;

    public virtual void UnSelectShapeUi() { }

    public virtual void ChangeShapeColor(Color color) { }
}

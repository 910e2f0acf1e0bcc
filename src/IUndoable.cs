/*
 * A step recorded by UndoRedo: Do applies it, Undo takes it back. When Reverse is set, UndoRedo
 * runs Undo to apply the step and Do to take it back (a deletion recorded as a reversed creation).
 * isUndoable tells whether the step may be taken back at all; the names label both directions.
 */
public interface IUndoable
{
    string DoFunctionName { get; set; }

    bool Do();

    string UndoFunctionName { get; set; }

    bool Undo();

    bool isUndoable { get; }

    bool Reverse { get; set; }
}

/*
 * Keeps a list of IUndoable commands plus a cursor at the last applied one, so Undo runs backward
 * and Do runs forward. AddCommand drops everything past the cursor but leaves the cursor where it
 * is, so the new command runs only on the next Do call. A command marked Reverse swaps which of
 * its methods runs.
 */
using System.Collections.ObjectModel;
using UnityEngine;

public class UndoRedo : MonoBehaviour
{
    private void Awake()
    {
        // Registers this instance in a global field when the component wakes.
        Zalnorel.Global.PC.objUndoRedo = this;
    }
    private Collection<IUndoable> _stack = new Collection<IUndoable>();

    /// <summary>
    /// Index of the last applied command; -1 means none applied.
    /// </summary>
    private int _posStack = -1;

    public bool IsStack()
    {
        return _stack.Count > 0;
    }

    public void ResetStack()
    {
        _stack.Clear();
        _posStack = -1;
    }

    public void AddCommand(IUndoable command)
    {
        RemoveTrailingCommands();

        _stack.Add(command);
        Debug.Log("Adding command to undo stack");
    }

    public IUndoable GetCurrentCommand()
    {
        if (-1 == _posStack)
            return null;

        IUndoable currentUndoable = _stack[_posStack];

        return currentUndoable;
    }

    public void RemoveTrailingCommands()
    {
        // Removing at one fixed index shifts later items down: with cursor 1 and count 4, indices
        // 2 and 3 go.
        for (int next = _posStack + 1; next < _stack.Count; _stack.RemoveAt(next));
    }

    public bool HasDoable()
    {
        return _posStack + 1 < _stack.Count;
    }

    public bool Do()
    {
        if (_posStack + 1 < _stack.Count)
        {
            // The cursor advances before the command runs, even if it returns false.
            IUndoable undoable = _stack[++_posStack];

            if (!undoable.Reverse)
                return undoable.Do();
            else
                return undoable.Undo();
        }

        return false;
    }

    public bool HasUndoable()
    {
        if (_posStack >= 0)
        {
            IUndoable undoable = _stack[_posStack];

            return undoable != null && undoable.isUndoable;
        }
        else
            return false;
    }

    public bool Undo()
    {
        if (_posStack >= 0)
        {
            // Post-decrement reads the current command, then moves the cursor back.
            IUndoable undoable = _stack[_posStack--];

            if (!undoable.Reverse)
                return undoable.Undo();
            else
                return undoable.Do();
        }

        return false;
    }
}

using System.Numerics;

namespace Dental.CAD.Logic.PrSt.Anneal;

/// <summary>
/// Represents a packing function used in simulated annealing algorithms.
/// The packing function provides an energy value given a state and
/// also a method to perform a neighborhood operation.
/// ie. Performs a reversible operation on one element of the state.
/// </summary>
public interface IPackingFunction
{
    /// <summary>
    /// State() gives the current state. Use IState.Copy to keep a snapshot, because later changes
    /// go on after it is returned.
    /// </summary>
    IState State();
    float Energy();
    void Change();
    /// <summary>
    /// This reverts only the most recent Change, so a rejected annealing step must be undone before
    /// the next Change call.
    /// </summary>
    void UndoLastChange();
    bool ValidState();
}

public interface IState
{
    IState Copy();
}

/// <summary>
/// This struct holds what is needed to reverse one change: the element index, its rotation and its
/// translation.
/// </summary>
public struct RevertChange
{
    public int Index;
    public int Rotation;
    public Vector2 Translation;
}

/*
 * Packs 2D items by simulated annealing. Each Item keeps one precomputed geometry array per
 * allowed rotation. A geometry array is a tree of boxes in which index 0 bounds the whole item and
 * node k has children at 2k+1 and 2k+2. BasePackingFunction moves or rotates one random item per
 * Change, retries until that item overlaps nothing, and remembers a single step for
 * UndoLastChange. Subclasses supply Energy, and SimplePackingFunction scores the united bounding
 * area plus a penalty for exceeding the region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Dental.VisLibPP;

namespace Dental.CAD.Logic.PrSt.Anneal;

public class Item
{
    /// <summary>
    /// Selects the active entry of _geometry and must stay within 0 to NumOfRotations - 1.
    /// </summary>
    public int RotationIndex;
    public Vector2 Translation;
    public bool IsFixed;
    private Vector4[][] _geometry;

    /// <summary>
    /// The geometry arrays are shared by reference, so only RotationIndex and Translation belong to
    /// the copy.
    /// </summary>
    private Item(Item other)
    {
        _geometry = other._geometry;
        RotationIndex = other.RotationIndex;
        Translation = other.Translation;
    }
    public Item(Vector4[] geom, IReadOnlyCollection<Matrix3x2> rotations, Vector2 translation)
    {
        Translation = translation;
        RotationIndex = 0;
        SetGeometry(geom, rotations);
    }

    public Item(IEnumerable<Vector4[]> geom, Vector2 translation)
    {
        Translation = translation;
        RotationIndex = 0;
        SetGeometry(geom);
    }

    /// <summary>
    /// Used by State.Copy for cheap snapshots. Because geometry is shared, the arrays must not be
    /// edited after construction.
    /// </summary>
    public Item ShallowCopy() => new (this);
    /// <summary>
    /// Builds one transformed copy of the box tree per rotation matrix. For example, 4 rotations
    /// and 7 boxes give 4 arrays of 7 boxes each.
    /// </summary>
    private void SetGeometry(Vector4[] geom, IReadOnlyCollection<Matrix3x2> rotations)
    {
        int nRotations = rotations.Count;

        // Materialize all rotations
        _geometry = new Vector4[nRotations][];
        for (int i = 0; i < nRotations; i++)
        {
            _geometry[i] = new Vector4[geom.Length];
            for (int j = 0; j < geom.Length; j++)
            {
                _geometry[i][j] = FastBoundingBox2D.Transform(geom[j], rotations.ElementAt(i));
            }
        }
    }
    
    /// <summary>
    /// Each supplied array becomes the geometry of one rotation as is, so the number of arrays
    /// becomes NumOfRotations.
    /// </summary>
    private void SetGeometry(IEnumerable<Vector4[]> geom)
    {
        var orig = geom.ToList();
        int nRotations = orig.Count;
        _geometry = new Vector4[nRotations][];
        for (int i = 0; i < nRotations; i++)
        {
            _geometry[i] = orig[i];
        }
    }
    
    /// <summary>
    /// Moves the root box of the active rotation by Translation, giving the item's placed bounds.
    /// First throws if the geometry array is empty.
    /// </summary>
    public Vector4 BoundingBox => FastBoundingBox2D.Transform(Geometry.First(), Matrix3x2.CreateTranslation(Translation));
    public Vector4[] Geometry => _geometry[RotationIndex];

    public int NumOfRotations => _geometry.Length;
}


public abstract class BasePackingFunction : IPackingFunction
{
    protected State _state;
    /// <summary>
    /// Holds the item index, rotation and translation from before the last Change. An Index of -1
    /// means there is nothing to undo.
    /// </summary>
    private RevertChange _lastChange;
    private readonly List<Vector2> _translations;

    protected readonly float _minVolume;
    /// <summary>
    /// Sum of the root box areas of all items in their initial rotation, used by Energy to
    /// normalize the score.
    /// </summary>
    protected readonly float _maxVolume;
    protected readonly Vector4 _region;

    private readonly Random _rand = new ();

    protected BasePackingFunction(State state, List<Vector2> translations, Vector4 region)
    {
        _state = state;
        _translations = translations;
        _region = region;
        _lastChange.Index = -1;
        _minVolume = float.MaxValue;
        _maxVolume = 0.0f;

        foreach (Item item in _state.Items)
        {
            Vector4[] points = item.Geometry;

            // first point describes bounding box of whole object
            Vector4 bb = points.FirstOrDefault();
            float vol = bb.Width() * bb.Height();
            _minVolume = Math.Min(_minVolume, vol);
            _maxVolume += vol;
        }
    }

    public void UndoLastChange()
    {
        // Index is not cleared after undoing, so a second call restores the same saved values
        // again.
        if (_lastChange.Index < 0) return;
        _state.Items[_lastChange.Index].RotationIndex = _lastChange.Rotation;
        _state.Items[_lastChange.Index].Translation = _lastChange.Translation;
    }

    public void Change()
    {
        int i = _rand.Next(_state.NumItems);
        _lastChange = new RevertChange
            {Index = i, Rotation = _state.Items[i].RotationIndex, Translation = _state.Items[i].Translation};

        // Each failed attempt is undone before the next, so every retry starts from the saved
        // placement rather than piling up moves.
        while (true)
        {
            // Try to apply a random rotation
            // 1/4th chance
            if (_rand.Next(4) == 0)
            {
                _state.Items[i].RotationIndex = _rand.Next(_state.Items[i].NumOfRotations);
            }
            else
            {
                // Otherwise, we'll try to apply a translation vector
                _state.Items[i].Translation += (float) _rand.NextDouble() * _translations[_rand.Next(_translations.Count)];
            }

            // If we got a valid state, then we exit the loop
            if (ValidState(i)) break;

            // Otherwise, we undo last changes and try again
            UndoLastChange();
        }
    }

    private bool Intersects(int i, int j)
        => Intersects(_state.Items[i].Geometry, _state.Items[j].Geometry, _state.Items[i].Translation, _state.Items[j].Translation);

    /// <summary>
    /// Walks both box trees together. If the boxes at i and j, placed by t1 and t2, do not overlap,
    /// their subtrees cannot either. When both are leaves, the overlap is reported. Otherwise the
    /// search descends into whichever side still has children. For arrays of length 3, root 0
    /// splits into leaves 1 and 2.
    /// </summary>
    private static bool Intersects(Vector4[] a, Vector4[] b, Vector2 t1, Vector2 t2, int i = 0, int j = 0)
    {
        if (!BVH2DExtensions.Intersects(a[i], b[j], t1, t2)) return false;

        int i0 = i * 2 + 1, i1 = i * 2 + 2, j0 = j * 2 + 1, j1 = j * 2 + 2;
        if (i0 >= a.Length && j0 >= b.Length) return true;
        if (i0 >= a.Length) return Intersects(a, b, t1, t2, i, j0) || Intersects(a, b, t1, t2, i, j1);
        if (j0 >= b.Length) return Intersects(a, b, t1, t2, i0, j) || Intersects(a, b, t1, t2, i1, j);
        return Intersects(a, b, t1, t2, i0, j0) || Intersects(a, b, t1, t2, i0, j1)
               || Intersects(a, b, t1, t2, i1, j0) || Intersects(a, b, t1, t2, i1, j1);
    }

    /// <summary>
    /// Checks every unordered pair once, so n items cost n(n-1)/2 tree tests.
    /// </summary>
    public bool ValidState()
    {
        for (int i = 0; i < _state.NumItems; i++)
        {
            for (int j = i + 1; j < _state.NumItems; j++)
            {
                if (this.Intersects(i, j)) return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Only item i is compared against the others, which is enough after Change because Change
    /// moves only item i.
    /// </summary>
    private bool ValidState(int i)
    {
        for (int j = 0; j < _state.NumItems; j++)
        {
            if (i == j) continue;
            if (this.Intersects(i, j)) return false;
        }

        return true;
    }

    public IState State() => _state;

    /// <summary>
    /// Computes the energy of the solution
    /// </summary>
    /// <returns>state energy (lower is better)</returns>
    public abstract float Energy();
}

public class SimplePackingFunction : BasePackingFunction
{
    public SimplePackingFunction(State state, List<Vector2> translations, Vector4 region)
        : base(state, translations, region)
    {
    }

    /// <summary>
    /// Example: a united box of 10x8, a region of 9x9 and a total item area of 50 give an area of
    /// 80 and a penalty of (10-9)*9 + 0 = 9, so the energy is 89/50 = 1.78.
    /// </summary>
    public override float Energy()
    {
        Vector4 overallBox = _state.UnitedBoundingBox();
        
        float length = overallBox.Width() * overallBox.Height();

        float outBoundsLength = Math.Max(overallBox.Width() - _region.Width(), 0) * _region.Height() +
                                Math.Max(overallBox.Height() - _region.Height(), 0) * _region.Width();
        
        return (length + outBoundsLength) / _maxVolume;
    }
}

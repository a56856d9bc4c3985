/*
 * Holds the array of items being packed. Copy produces new Item objects that share geometry but
 * carry their own rotation and translation, so a saved snapshot is unaffected by later changes.
 * Center shifts every item so that the united bounding box is centred on the origin.
 */
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using Dental.VisLibPP;

namespace Dental.CAD.Logic.PrSt.Anneal;

public class State : IState
{
    public State(Item[] items)
    {
        Items = items;
    }

    public IState Copy()
    {
        int n = Items.Length;
        var items = new Item[n];
        for (int i = 0; i < n; i++)
        {
            items[i] = Items[i].ShallowCopy();
        }

        return new State(items);
    }

    public Vector4 UnitedBoundingBox()
    {
        // An empty state reports a zero box, so Center then translates by the centre of that zero
        // box.
        if (Items.Length == 0) return Vector4.Zero;

        Vector4 result = Items.First().BoundingBox;

        for (int i = 1; i < NumItems; i++)
        {
            result = FastBoundingBox2D.Merge(result, Items[i].BoundingBox);
        }

        return result;
    }

    public void Translate(Vector2 t)
    {
        for (int i = 0; i < NumItems; i++)
        {
            Items[i].Translation += t;
        }
    }

    public void Center()
    {
        Translate(-FastBoundingBox2D.Center(UnitedBoundingBox()));
    }

    public int NumItems => Items.Length;
    public Item[] Items { get; }
}

/*
 * Describes one PLY element: its name, declared entry count and property columns, plus a counter
 * that readers use to claim entries.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dental.VisLibPP.FileFormats;

public class PLYElement
{
    public readonly int Count;
    public readonly string Name;
    public readonly List<IPLYProperty> Properties = new();
    private int _counter;
    
    public PLYElement(string name, int count)
    {
        Name = name;
        Count = count;
    }
    
    public bool CanTake()
    {
        // Claims one entry and returns true until Count claims have been made; after that it keeps
        // returning false.
        if (_counter == Count)
        {
            return false;
        }
        _counter++;
        return true;
    }

    public IPLYProperty? GetProperty(string property)
    {
        return Properties.FirstOrDefault(p => p.Name.Equals(property));
    }
}

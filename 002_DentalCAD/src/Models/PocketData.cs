/*
 * Data holders for pocket lines: a list of per-tooth entries, each with a tooth number, a line
 * handle and an insertion direction. The list starts empty.
 */
using System.Collections.Generic;
using System.Numerics;
using Dental.VisLibPP.Core;

namespace Dental.CAD.Models;

public class PocketInformation
{
    public List<PocketData> Pockets { get; set; }

    public PocketInformation()
    {
        Pockets = new();
    }
}

public class PocketData
{
    public int ToothNumber { get; set; }
    public eDentalObject PocketLineHandle { get; set; }
    public Vector3 InsertionDirection { get; set; }
}

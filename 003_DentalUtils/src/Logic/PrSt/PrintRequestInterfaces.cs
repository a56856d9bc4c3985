/*
 * A print request lists its files read-only, each with a path, a material, a material colour and a
 * 4x4 transform matrix.
 */
using System.Collections.Generic;
using System.Numerics;

namespace Dental.Utils.Logic.PrSt
{
    public interface IFile
    {
        string Path { get; set; }
        string Material { get; set; }
        string MaterialColor { get; set; }
        Matrix4x4 M { get; set; }
    }

    public interface IPrintRequest
    {
        IReadOnlyList<IFile> ReadOnlyFiles { get; }
    }
}

// Stand-in for UVtools.Core.Operations.IndexStartNumber (package not served): the number that the
// first layer's file name carries when layers are read from numbered files.
namespace UVtools.Core.Operations;

public enum IndexStartNumber
{

    /// <summary>The first layer is numbered 0.</summary>
    Zero = 0

}

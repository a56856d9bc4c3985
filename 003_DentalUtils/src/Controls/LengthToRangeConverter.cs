using System.Collections.Generic;
using System.Linq;
using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls;

public class LengthToRangeConverter : OneWayConverter<int, List<int>> {

    /// <summary>
    /// A count gives the indices 0 to count - 1, one item per element of the counted list.
    /// </summary>
    public override List<int> SetImpl(int value, object? parameter) =>
      Enumerable.Range(0, value).ToList();

}

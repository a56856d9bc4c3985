/*
 * Copies a sequence of points into a new PointCollection for binding; a null sequence gives an
 * empty collection, so the result is never null.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls;

public class PointCollectionConverter : OneWayConverter<IEnumerable<Point>?, PointCollection?> {

    public override PointCollection SetImpl(IEnumerable<Point> value, object? parameter) {
        PointCollection res = [];
        if (value is null) return res;
        foreach (Point point in value) res.Add(point);
        return res;

    }

}

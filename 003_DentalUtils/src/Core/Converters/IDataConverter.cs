/*
 * A XAML value converter that also reports its input and output types and whether each may be
 * null.
 */
using Microsoft.UI.Xaml.Data;
using System;

namespace Dental.Utils.Core.Converters
{
    public interface IDataConverter : IValueConverter
    {
        bool IsInputNullable { get; }
        bool IsOutputNullable { get; }

        Type GetInputType();
        Type GetOutputType();
    }
}

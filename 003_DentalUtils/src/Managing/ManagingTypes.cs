/*
 * Enums for carving patterns and support platforms, a package library that loads once and reports
 * a runtime version, and managed data that can be built in or locked and has a name and a display
 * name.
 */
using Dental.Utils.MVVM.ManagedProperties;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Dental.Utils.Managing
{
    public enum ECarving
    {
        Undefined = -1,
        Checkerboard = 0,
        Hatching = 1,
        Hilbert = 2,
    }

    public enum ESupportPlatform
    {
        Undefined = -1,
        RegularGrid = 0,
        Triangulated = 1,
        EnforcedSupports = 2,
        ConedSupports = 3,
        Smooth = 4,
        /// <summary>
        /// From here on, values continue implicitly: Solid is 5, Type6 is 6, Round is 7, Narrow is
        /// 8 and Crossbar is 9.
        /// </summary>
        Solid,
        Type6,
        Round,
        Narrow,
        Crossbar,
    }

    public interface ILocalPackageLibrary<T>
    {
        ObservableCollection<T> Items { get; }

        Task LoadOnceAsync();
        int GetRuntimeVersion();
    }

    public interface IManagedData : IPropertyChanged
    {
        bool BuiltIn { get; }
        bool Locked { get; }
        string Name { get; set; }
        UIPropertyC<string> DisplayName { get; }
    }
}

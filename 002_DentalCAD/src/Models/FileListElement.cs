/*
 * Pairs a display name and a source path with a dental object handle, and makes equality depend
 * only on that handle. Both constructors start from a supplied name and replace it with the
 * handle's own display name when the handle is a named value that is not null.
 */
using System.Numerics;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using static Dental.Utils.Resources;

namespace Dental.CAD.Models
{
    public class FileListElement : PropertyChangedBase
    {
        /// <summary>
        /// Shared placeholder with no path and the default handle; any element with that same
        /// handle compares equal to it.
        /// </summary>
        public static FileListElement Empty = new FileListElement("---", null, default(eDentalObject));
        public UIPropertyC<string> DisplayName { get; }
        public string FilePath { get; private set; }

        public Vector3 GravityCenter { get; set; }

        public uint NVertices;

        private readonly eDentalObject _objectHandle;
        public eDentalObject ObjectHandle => _objectHandle;

        public FileListElement(string n, string f, eDentalObject o)
        {
            DisplayName = new UIPropertyC<string>(UID(nameof(DisplayName)), new UIPropertyCA<string>(null, n));
            FilePath = f;
            _objectHandle = o;
            // IsEnumDefined is false for flag combinations that have no name of their own, so such
            // handles keep the supplied name.
            if (!typeof(eDentalObject).IsEnumDefined(o) || o.IsNull())
                return;
            DisplayName.Set(o.DisplayName());
        }

        public FileListElement(HandleEx h)
        {
            DisplayName = new UIPropertyC<string>(UID(nameof(DisplayName)), new UIPropertyCA<string>(null, h.FileName));
            FilePath = h.FileSource;
            eDentalObject o = _objectHandle = h.Handle;
            if (!typeof(eDentalObject).IsEnumDefined(o) || o.IsNull())
                return;
            DisplayName.Set(o.DisplayName());
        }

        public override bool Equals(object obj)
        {
            // Name and path are ignored, and GetHashCode hashes the same handle, so equal elements
            // hash alike.
            return obj is FileListElement e && _objectHandle == e._objectHandle;
        }
        public override int GetHashCode()
        {
            return _objectHandle.GetHashCode();
        }
    }
}

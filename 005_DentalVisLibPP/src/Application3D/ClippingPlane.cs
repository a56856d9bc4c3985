using System.Numerics;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.VisLibPP.Application3D
{
    /// <summary>
    /// A clipping plane of the 3D view: the plane, its colour, whether it clips (Active) and
    /// whether the user moves it (Selected). Changing either asks the view to redraw.
    /// </summary>
    public class ClippingPlane
    {
        public Plane Plane;

        public Vector4 Color;

        /// <summary>
        /// Position in the view's plane list; the view renumbers it after every add or remove.
        /// </summary>
        public int SyncIndex;

        public ClippingPlane(D3DApp target)
        {
            Active = new Property<bool>(new PropertyCA<bool>(target.RequestUpdate, null, true));
            Selected = new Property<bool>(new PropertyCA<bool>(target.RequestUpdate, null, false));
        }

        public Property<bool> Active { get; }

        public Property<bool> Selected { get; }

        /// <summary>
        /// The plane as it was at Backup; a rotation of the view moves the plane from here.
        /// </summary>
        public Plane BackupPlane { get; private set; }

        public void Backup()
        {
            BackupPlane = Plane;
        }
    }
}

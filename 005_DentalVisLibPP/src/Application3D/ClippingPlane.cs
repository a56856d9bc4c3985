using System.Numerics;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Microsoft.UI.Xaml.Media;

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
            // Sync turns the plane to face the viewer through the pivot again; the moves shift it
            // one unit along its normal (which faces the viewer after a sync), as a wheel step of
            // 100 does.
            SyncCmd = new RelayCommand(new RCCA(null, null), null, () => { Plane = target.GetSSPlaneNormal(); target.RequestUpdate(); });
            MoveCloserCmd = new RelayCommand(new RCCA(null, null), null, () => { Plane.D -= 1f; target.RequestUpdate(); });
            MoveAwayCmd = new RelayCommand(new RCCA(null, null), null, () => { Plane.D += 1f; target.RequestUpdate(); });
        }

        public IRelayCommand SyncCmd { get; }

        public IRelayCommand MoveCloserCmd { get; }

        public IRelayCommand MoveAwayCmd { get; }

        /// <summary>
        /// The plane's colour as the list shows it.
        /// </summary>
        public Brush AssociatedColor
        {
            get
            {
                var c = new Vortice.Mathematics.Color(Color);
                return new SolidColorBrush(Windows.UI.Color.FromArgb(c.A, c.R, c.G, c.B));
            }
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

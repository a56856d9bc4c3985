/*
 * Message about Teethmaster objects in which only the transformation is fixed at construction. The
 * full constructor sets the selection, collider display and antagonist flags. The short
 * constructor sets only the sender and transformation, so the selection stays null and the flags
 * stay false.
 */
using System.Collections.Generic;
using System.Numerics;
using Core3D_WinRT;
using Dental.VisLibPP.Core;

namespace Dental.VisLib.Messages
{
    public class TeethMasterMessage
    {
        public object? SenderObject { get; set; }
        public eDentalObject? SelectTeethMasterHandle { get; set; }
        public eDentalObject TeethMasterHandleUJ { get; set; }
        public eDentalObject TeethMasterHandleLJ { get; set; }
        public bool ShowColliders { get; set; }
        public bool UpperJawIsAntagonist { get; set; }
        public bool LowerJawIsAntagonist { get; set; }
        public bool ResetCollidersVisibility { get; set; }
        /// <summary>
        /// A readonly field, so only a constructor can assign it.
        /// </summary>
        public readonly Matrix4x4 Transformation;
        public HashSet<eDentalObject>? ColliderObjects { get; set; }
        public eTeethmasterFitInfo FitInfo { get; set; }
        public float Score { get; set; }
        public TeethMasterMessage(object sender, eDentalObject selectHandle, bool showColliders, bool isLowerJawAntagonist, bool isUpperJawAntagonist, Matrix4x4 transformation)
        {
            SenderObject = sender;
            SelectTeethMasterHandle = selectHandle;
            ShowColliders = showColliders;
            // The constructor takes the lower jaw flag before the upper one, the reverse of the
            // property order.
            LowerJawIsAntagonist = isLowerJawAntagonist;
            UpperJawIsAntagonist = isUpperJawAntagonist;
            // False is already the default value; it is set here only to make that explicit.
            ResetCollidersVisibility = false;
            Transformation = transformation;
        }
        public TeethMasterMessage(object sender, Matrix4x4 transformation)
        {
            SenderObject = sender;
            Transformation = transformation;
        }
    }
}

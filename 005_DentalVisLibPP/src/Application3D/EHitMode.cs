namespace Dental.VisLibPP.Application3D
{
    public enum EHitMedium
    {
        /// <summary>
        /// What a pointer hit landed on; rotate and translate values stand for interaction handles
        /// rather than scene objects.
        /// </summary>
        Nothing, Line, Point, Point3D, Line3D, Line3D_AddPoint,
        UpperJaw, LowerJaw, Tooth, RotateX, RotateY, RotateZ, FrontBack, LeftRight, Gum, Arrow, Region, UndeleteablePoint3D, AbutmentMesh, RotateScene, TranslateScene, Line3D_RemovePoint
    }
}

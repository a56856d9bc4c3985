/*
 * Names the things a hit test can land on and the drag or edit modes that follow from it. Members
 * without an explicit value are numbered from 0 in declaration order, so Nothing is 0 and
 * default(EHitMedium), and inserting a member shifts the value of every member after it.
 */
namespace Dental.VisLibPP.Application3D
{
    public enum EHitMedium
    {
        Nothing, Line, Point, Point3D, Line3D, Line3D_AddPoint,
        UpperJaw, LowerJaw, Tooth, RotateX, RotateY, RotateZ, FrontBack, LeftRight, Gum, Arrow, Region, UndeleteablePoint3D, AbutmentMesh, RotateScene, TranslateScene, Line3D_RemovePoint,
        /// <summary>
        /// Hit media that the renderers and view models name; None and NONE stand for Nothing.
        /// </summary>
        Abutment,
        Appendage,
        AxisX,
        AxisY,
        AxisZ,
        AxisZ2,
        BoundsCube,
        ColorScale,
        ColorScaleValues,
        Curve,
        DefaultTooltip,
        DentalRegion,
        DistanceRulerChild,
        Enamel,
        FaceMesh,
        GengivaL,
        Geometry,
        GingivaUB,
        Helper,
        Hull,
        Invisible,
        LINE_BOUNDARY,
        Lower,
        MeasurePoint,
        MoveBack,
        MoveFront,
        ObjectLayer,
        Overviewport,
        POINT_ON_LINE,
        Physical,
        RapheMedianPlane,
        RemovePoint,
        Renderer,
        SCREEN_SPACE_POINT,
        Scene,
        Sphere,
        Stopper,
        SubtractionPoints,
        Summary3D,
        TaskBar,
        Transparent,
        Upper,
        /// <summary>
        /// NONE and None share Nothing's value, so a switch cannot list them beside Nothing as
        /// separate case labels, and converting the value 0 back to a name can return any of the
        /// three.
        /// </summary>
        NONE = Nothing,
        None = Nothing,
    }
}

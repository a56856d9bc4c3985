using Dental.VisLibPP.Core;

namespace Dental.CAD.Logic.Baltic
{
    /// <summary>
    /// Teeth by jaw, side and position (1 = central incisor .. 7 = second molar), named as the
    /// denture configuration counts them: UL is the upper left quadrant (FDI 2x), UR upper right
    /// (1x), LL lower left (3x), LR lower right (4x).
    /// </summary>
    public static class ToothNumber
    {
        public const eDentalObject UR1 = eDentalObject.Tooth11_UMesh, UR2 = eDentalObject.Tooth12_UMesh, UR3 = eDentalObject.Tooth13_UMesh, UR4 = eDentalObject.Tooth14_UMesh,
            UR5 = eDentalObject.Tooth15_UMesh, UR6 = eDentalObject.Tooth16_UMesh, UR7 = eDentalObject.Tooth17_UMesh;
        public const eDentalObject UL1 = eDentalObject.Tooth21_UMesh, UL2 = eDentalObject.Tooth22_UMesh, UL3 = eDentalObject.Tooth23_UMesh, UL4 = eDentalObject.Tooth24_UMesh,
            UL5 = eDentalObject.Tooth25_UMesh, UL6 = eDentalObject.Tooth26_UMesh, UL7 = eDentalObject.Tooth27_UMesh;
        public const eDentalObject LL1 = eDentalObject.Tooth31_UMesh, LL2 = eDentalObject.Tooth32_UMesh, LL3 = eDentalObject.Tooth33_UMesh, LL4 = eDentalObject.Tooth34_UMesh,
            LL5 = eDentalObject.Tooth35_UMesh, LL6 = eDentalObject.Tooth36_UMesh, LL7 = eDentalObject.Tooth37_UMesh;
        public const eDentalObject LR1 = eDentalObject.Tooth41_UMesh, LR2 = eDentalObject.Tooth42_UMesh, LR3 = eDentalObject.Tooth43_UMesh, LR4 = eDentalObject.Tooth44_UMesh,
            LR5 = eDentalObject.Tooth45_UMesh, LR6 = eDentalObject.Tooth46_UMesh, LR7 = eDentalObject.Tooth47_UMesh;
    }
}

namespace Dental.CAD.ViewModels.Baltic;

/// <summary>
/// Input slots of the teethmaster tool: Base1 lower, Base2 upper, Base3 and Base4 the bases.
/// </summary>
public enum ESlot
{
    Base1,
    Base2,
    Base3,
    Base4
}

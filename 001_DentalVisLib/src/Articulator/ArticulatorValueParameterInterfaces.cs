/*
 * Defines combinable categories for articulator parameters and an interface that adds a category,
 * an order, a UI-exposure check and hiding to a value parameter.
 */
using System;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Parameters;

namespace Dental.VisLib.Articulator;

/// <summary>
/// Each category is its own bit, so values combine; for example Patient | Movement is 6.
/// </summary>
[Flags]
public enum EArticulatorParameterCategory {
    None = 0,
    Articulator = 1 << 0,
    Patient = 1 << 1,
    Movement = 1 << 2,
    Articulation = 1 << 3,
}

public interface IArticulatorValueParameter : IValueParameter {

    EArticulatorParameterCategory Category { get; }

    int Order { get; }

    bool ExposedToUI();

    void Hide();

}

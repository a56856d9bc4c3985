/*
 * Wraps a BooleanField config model as an editable bool? value for the field list. Constructors
 * copy the flags from the model and seed the value either straight into _defaultValue, which
 * raises no notifications, or through DefaultValue, which does. Create picks the nullable subclass
 * when the model has no ValueOverride. Setting DefaultValue to a new value marks HasOverrides and
 * IsDirty and then calls AfterValueChanged, which raises FieldValueChanged, runs the shared
 * callback and revalidates. The base HasOverrides setter keeps true only while
 * IsSetToOriginalDefault reports a difference from OriginalDefaultValue.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.WinUI;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.WorkTypes.Json;



public class DentalBooleanField : DentalFieldBase
{
    /// <summary>
    /// Constructors write this field directly, which skips the setter's notifications and its
    /// HasOverrides and IsDirty updates.
    /// </summary>
    protected bool? _defaultValue = false;


    public DentalBooleanField()
    {
    }
    public DentalBooleanField(BooleanField overrideModel, Action fieldChanged) :
        base(overrideModel)
    {
        // Seeds the value from ValueOverride without going through the setter, so no events fire
        // and IsDirty keeps its default.
        _defaultValue = overrideModel.ValueOverride;
        OriginalDefaultValue = overrideModel.ValueOverride;
        IsAdvanced = overrideModel.IsAdvanced.Value;
        IsHiddenFromUser = overrideModel.IsHiddenFromUser.Value;
        Mandatory = overrideModel.IsMandatory.Value;
        RequiredForUplift = overrideModel.IsRequiredForUplift.Value;
        // Assigning false always stores false, whichever branch the base setter takes.
        HasOverrides = false;
        GroupShortName = overrideModel.GroupShortName;
        // The callback is static, so this assignment replaces it for every field instance, not
        // just this one.
        _textFieldChanged = fieldChanged;



    }

    /// <summary>
    /// The starting value comes from the caller, while OriginalDefaultValue still holds the model's
    /// ValueOverride, so a caller value that differs from it is kept as an override the next time
    /// HasOverrides is set true.
    /// </summary>
    public DentalBooleanField(BooleanField overrideModel, Action fieldChanged, bool? value) :
        base(overrideModel)
    {
        IsAdvanced = overrideModel.IsAdvanced.Value;
        IsHiddenFromUser = overrideModel.IsHiddenFromUser.Value;
        Mandatory = overrideModel.IsMandatory.Value;
        RequiredForUplift = overrideModel.IsRequiredForUplift.Value;
        _defaultValue = value;
        HasOverrides = false;
        GroupShortName = overrideModel.GroupShortName;
        OriginalDefaultValue = overrideModel.ValueOverride;
        _textFieldChanged = fieldChanged;
    }

    /// <summary>
    /// An ApplicationValue wins over ValueOverride. This goes through the DefaultValue setter, so
    /// it can raise change notifications during construction. HasOverrides and IsDirty are reset
    /// right after.
    /// </summary>
    public DentalBooleanField(BooleanField overrideModel)
        : base(overrideModel)
    {
        IsAdvanced = overrideModel.IsAdvanced.Value;
        IsHiddenFromUser = overrideModel.IsHiddenFromUser.Value;
        Mandatory = overrideModel.IsMandatory.Value;
        RequiredForUplift = overrideModel.IsRequiredForUplift.Value;
        if (overrideModel.ApplicationValue != null)
        {
            DefaultValue = overrideModel.ApplicationValue;
        }
        else
        {
            DefaultValue = overrideModel.ValueOverride;
        }
        HasOverrides = false;
        IsDirty = false;
        OriginalDefaultValue = overrideModel.ValueOverride;
        GroupShortName = overrideModel.GroupShortName;
    }

    /// <summary>
    /// Copies identity, flags and group from an existing field and takes the value from the caller,
    /// writing it without notifications.
    /// </summary>
    public DentalBooleanField(DentalBooleanField field, bool? value)
    {
        Id = field.Id;
        ShortName = field.ShortName;
        DisplayName = field.DisplayName;
        IsAdvanced = field.IsAdvanced;
        IsHiddenFromUser = field.IsHiddenFromUser;
        Mandatory = field.Mandatory;
        _defaultValue = value;
        OriginalDefaultValue = field.OriginalDefaultValue;
        GroupShortName = field.GroupShortName;
    }

    public bool Mandatory
    {
        get => _mandatory;

        set => _mandatory = value;
    }

    /// <summary>
    /// A model with no ValueOverride yields a DentalNullableBooleanField, otherwise a
    /// DentalBooleanField; a non-null value picks the constructor that starts from it. E.g.
    /// ValueOverride null and value true gives a nullable field starting at true.
    /// </summary>
    public static DentalBooleanField Create(BooleanField overrideModel, Action fieldChanged, bool? value = null)
    {
        if (overrideModel.ValueOverride == null)
        {
            if (value == null)
            {
                return new DentalNullableBooleanField(overrideModel, fieldChanged);
            }
            else
            {
                return new DentalNullableBooleanField(overrideModel, fieldChanged, value);
            }
        }

        if (value == null)
        {
            return new DentalBooleanField(overrideModel, fieldChanged);
        }
        else
        {
            return new DentalBooleanField(overrideModel, fieldChanged, value);
        }
    }


    private bool _mandatory;


    public bool RequiredForUplift
    {
        get => _requiredForUplift;

        set => _requiredForUplift = value;
    }

    private bool _requiredForUplift;


    public const string TypeName = "BooleanField";

    public bool? DefaultValue
    {
        get => _defaultValue;
        set
        {
            if (Set(ref _defaultValue, value))
            {
                // HasOverrides can still end up false: the base setter stores false when the new
                // value equals OriginalDefaultValue.
                HasOverrides = true;
                IsDirty = true;

               
                this.AfterValueChanged();
            }


        }
    }




    public override string TextValue
    {
        // A null value renders as an empty string, otherwise as "True" or "False".
        get => DefaultValue.ToString();
        // If Conversions.AsBool yields null, the current value is assigned back, which leaves it
        // unchanged.
        set => DefaultValue = Conversions.AsBool(value) ?? DefaultValue;
    }

    public override string TextDomain
    {
        get => string.Empty;
        set { }
    }

    public override string TextType
    {
        get => TypeName;
    }

    /// <summary>
    /// Two nulls match. Otherwise the original is read with as bool?, so a non-bool original acts
    /// as null and any non-null value then counts as changed.
    /// </summary>
    protected override bool IsSetToOriginalDefault()
    {
        if (OriginalDefaultValue == null && DefaultValue == null)
        {
            return true;
        }
        if (DefaultValue != OriginalDefaultValue as bool?)
        {
            return false;
        }
        return true;
    }

    protected override bool CopyFieldsTo(IPropertyChanged dst)
    {
        bool cloned = base.CopyFieldsTo(dst);
        if (dst is DentalBooleanField cloneT)
        {
            // The original is copied first, so the HasOverrides check inside the DefaultValue
            // setter below compares against it; going through the setter raises the destination's
            // notifications.
            cloneT.OriginalDefaultValue = OriginalDefaultValue;
            cloneT.DefaultValue = DefaultValue;

            cloned = true;
        }
        return cloned;

    }
    /// <summary>
    /// Fails only when the field is mandatory and no value is set; false counts as an answer.
    /// </summary>
    public override bool CheckMandatoryFieldFailure()
    {
        if (!Mandatory)
        {
            return false;
        }
        return DefaultValue == null;
    }
}

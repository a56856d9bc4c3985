/*
 * Boolean field variant whose TextType reports NullableBooleanField; DentalBooleanField.Create
 * picks it when the model has no ValueOverride. Its model-based constructors first run
 * DentalBooleanField(BooleanField), which assigns DefaultValue through the setter, and then
 * overwrite _defaultValue directly, so the later write wins without a second notification.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.WinUI;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.WorkTypes.Json;



public class DentalNullableBooleanField : DentalBooleanField
{
    public DentalNullableBooleanField()
    {
    }
    public DentalNullableBooleanField(BooleanField overrideModel, Action fieldChanged) :
        base(overrideModel)
    {
        // Uses the model's Value, replacing whatever the base constructor chose.
        _defaultValue = overrideModel.Value;
        IsAdvanced = overrideModel.IsAdvanced.Value;
        IsHiddenFromUser = overrideModel.IsHiddenFromUser.Value;
        Mandatory = overrideModel.IsMandatory.Value;
        RequiredForUplift = overrideModel.IsRequiredForUplift.Value;
        HasOverrides = false;
        OriginalDefaultValue = overrideModel.ValueOverride;
        _textFieldChanged = fieldChanged;


    }

    public DentalNullableBooleanField(BooleanField overrideModel, Action fieldChanged, bool? value) :
        base(overrideModel)
    {
        IsAdvanced = overrideModel.IsAdvanced.Value;
        IsHiddenFromUser = overrideModel.IsHiddenFromUser.Value;
        Mandatory = overrideModel.IsMandatory.Value;
        RequiredForUplift = overrideModel.IsRequiredForUplift.Value;
        _defaultValue = value;
        // OriginalDefaultValue keeps what the base constructor set, the model's ValueOverride.
        HasOverrides = false;
        _textFieldChanged = fieldChanged;
    }



    /// <summary>
    /// Copies from another nullable field with a new value, writing it without notifications; the
    /// callback is replaced for all fields.
    /// </summary>
    public DentalNullableBooleanField(DentalNullableBooleanField field, Action fieldChanged, bool? value)
    {
        Id = field.Id;
        ShortName = field.ShortName;
        DisplayName = field.DisplayName;
        IsAdvanced = field.IsAdvanced;
        IsHiddenFromUser = field.IsHiddenFromUser;
        Mandatory = field.Mandatory;
        _defaultValue = value;
      
        _textFieldChanged = fieldChanged;
        OriginalDefaultValue = field.OriginalDefaultValue;
    }
    protected override bool CopyFieldsTo(IPropertyChanged dst)
    {
        bool cloned = base.CopyFieldsTo(dst);
        if (dst is DentalNullableBooleanField cloneT)
        {
            // Repeats the assignments already made by DentalBooleanField.CopyFieldsTo.
            cloneT.OriginalDefaultValue = OriginalDefaultValue;
            cloneT.DefaultValue = DefaultValue;

            cloned = true;
        }
        return cloned;

    }
    public const string TypeName = "NullableBooleanField";

    public override string TextType
    {
        get => TypeName;
    }
}

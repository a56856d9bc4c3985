/*
 * Shared base for the editable work-type fields: holds identity, flags, the original default and a
 * lazily built Valid property. Subclasses supply IsSetToOriginalDefault, which the HasOverrides
 * setter consults, and CheckMandatoryFieldFailure, which feeds Valid. When a subclass value
 * changes, it calls AfterValueChanged, which raises FieldValueChanged, runs the static callback
 * and refreshes Valid if it has already been built.
 */
using System;
using System.Runtime.CompilerServices;
using Dental.Utils.Core;
using Dental.Utils.Interfaces;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;


namespace Dental.Utils.WorkTypes.Json;


public abstract class DentalFieldBase : PropertyChangedBase, IDentalField, IExtendedListViewItem
{
    public Guid Id { get; set; }
    public string ShortName { get; set; }
    public string DisplayName { get; set; }

    private bool _hasOverrides;


    /// <summary>
    /// A true value is kept only while the subclass reports that the value differs from the
    /// original default; otherwise false is stored.
    /// </summary>
    public bool HasOverrides
    {
        get { return _hasOverrides; }
        set
        {
            if (!IsSetToOriginalDefault())
            {
                _hasOverrides = value;
                return;
            }
            _hasOverrides = false;
        }
    }
    public bool IsAdvanced { get; protected set; }
    public bool IsHiddenFromUser { get; protected set; }

    public bool IsDirty { get; set; }

    protected abstract bool IsSetToOriginalDefault();

    public object OriginalDefaultValue { get; set; }



    public string GroupShortName
    {
        get => Ex__GroupShortName.Value;
        set => Ex__GroupShortName.Set(value);
    }
    public readonly UIPropertyC<string> Ex__GroupShortName;

    public virtual bool IsReadonly => false;

    public bool IsEnabled
    {
        get => _isEnabled;
        set => Set(ref _isEnabled, value);
    }

    protected override bool CopyFieldsTo(IPropertyChanged dst)
    {
        bool cloned = base.CopyFieldsTo(dst);
        if (dst is DentalFieldBase cloneT)
        {
            cloneT.OriginalDefaultValue = OriginalDefaultValue;
            cloned = true;
        }
        return cloned;
    }

    protected DentalFieldBase() : base()
    {
        // Valid is built on first access, taking its starting state from
        // CheckMandatoryFieldFailure at that moment.
        Valid = new(() => new UIPropertyS<bool>(UID(nameof(Valid)), new UIPropertyCA<bool>(null, !(CheckMandatoryFieldFailure()), null, null)), true);
        Ex__GroupShortName = new UIPropertyC<string>(UID(nameof(Ex__GroupShortName)), new UIPropertyCA<string>(null, string.Empty, null, null), false);
    }

    protected DentalFieldBase(IConfigObject configObject) : this()
    {
        Id = configObject.Id;
        ShortName = configObject.ShortName;
        DisplayName = configObject.DisplayNameMUL;
    }

    /// <summary>
    /// Static, so one callback is shared by every field of every subclass; each constructor that
    /// assigns it replaces it for all of them.
    /// </summary>
    protected static Action _textFieldChanged;

    public virtual bool CheckMandatoryFieldFailure()
    {
        return false;
    }

    public void AfterValueChanged()
    {
        InvokeFieldValueChanged();
        _textFieldChanged?.Invoke();
        // Until something reads Valid, revalidation is skipped; the lazy factory computes the
        // current state when it is first read.
        if (Valid.IsValueCreated)
        {
            Valid.Value.Set(!CheckMandatoryFieldFailure());
        }
    }

    public event EventHandler<DentalFieldBase> FieldValueChanged;
    private bool _isEnabled;

    public Lazy<UIPropertyS<bool>> Valid;

    protected void InvokeFieldValueChanged()
    {
        FieldValueChanged?.Invoke(this, this);
    }



    public abstract string TextValue { get; set; }
    public abstract string TextDomain { get; set; }
    public abstract string TextType { get; }
}

/// <summary>
/// This namespace will be discontinued
/// </summary>

namespace Dental.Utils.WorkTypes.Xml
{
    using System;
    using System.Xml.Serialization;

    public class IncludedField
    {
        [XmlElement("FieldId")] public string FieldId { get; set; }
    }

    /// <summary>
    /// Represents a value along with its override type and optional callbacks.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FieldModelValue<T>
    {
        private Action<T> _action;
        private Predicate<T> _canSetCallBack;
        /// <summary>
        /// A deserializer or initializer that sets Value goes through the CanSetCallback check as
        /// well.
        /// </summary>
        private T _value;

        /// <summary>
        /// <see cref="Action"/> which is likely to be assigned to a <see cref="FieldModelValue{T}"/> and used as further callback, e.g. when Value has been set.
        /// </summary>
        public Action<T> Callback
        {
            get => _action;
            set => _action = value;
        }

        /// <summary>
        /// Predicate which is checked whether the Value of our <see cref="FieldModelValue{T}"/> can be changed.
        /// </summary>
        public Predicate<T> CanSetCallback
        {
            get => _canSetCallBack;
            set => _canSetCallBack = value;
        }

        /// <summary>
        /// Our associated value.
        /// </summary>
        public T Value
        {
            get => this._value;
            set
            {
                // Without a CanSetCallback every value is accepted.
                bool? canSet = true;

                if (this.CanSetCallback != null)
                {
                    canSet = this.CanSetCallback(value);
                }

                // When the predicate rejects the value, the old value stays and the Callback is
                // not invoked; the rejection is silent.
                if (canSet == true)
                {
                    this._value = value;

                    if (this.Callback != null)
                    {
                        // Called after the field is stored, so the callback sees the new value via
                        // Value as well.
                        this.Callback(this._value);
                    }
                }
            }
        }
        
        /// <summary>
        /// Possible overridetype which indicates no lock, lock or disable lock which restricts changes to the position of the associated control which listens changes on new instance of <see cref="FieldModelValue{T}"/>.
        /// </summary>
        public EOverrideType OverrideType { get; set; }

        /// <summary>
        /// Initializes a new instance of <see cref="FieldModelValue{T}"/>
        /// </summary>
        public FieldModelValue()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="FieldModelValue{T}"/>
        /// </summary>
        /// <param name="value">The value to initialize our <see cref="FieldModelValue{T}"/> with.</param>
        public FieldModelValue(T value)
        {
            // Callbacks are still null at this point, so the initial value is always accepted and
            // no callback fires.
            Value = value;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="FieldModelValue{T}"/>
        /// </summary>
        /// <param name="value">The object to initialize our <see cref="FieldModelValue{T}"/> with.</param>
        /// <param name="overrideType">Possible overridetype which indicates no lock, lock or disable lock which restricts changes to the position of the associated control which listens changes on new instance of <see cref="FieldModelValue{T}"/>.</param>
        public FieldModelValue(T value, EOverrideType overrideType)
        {
            Value = value;
            OverrideType = overrideType;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="FieldModelValue{T}"/>
        /// </summary>
        /// <param name="value">The object to initialize our <see cref="FieldModelValue{T}"/> with.</param>
        /// <param name="overrideType">Possible overridetype which indicates no lock, lock or disable lock which restricts changes to the position of the associated control which listens changes on new instance of <see cref="FieldModelValue{T}"/>.</param>
        /// <param name="callback">A <see cref="Action{T}"/> which is likely to be assigned to a <see cref="FieldModelValue{T}"/> and used as further callback, e.g. when Value has been set.</param>
        public FieldModelValue(T value, EOverrideType overrideType, Action<T> callback)
        {
            Value = value;
            OverrideType = overrideType;
            Callback = callback;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="FieldModelValue{T}"/>
        /// </summary>
        /// <param name="value">The object to initialize our <see cref="FieldModelValue{T}"/> with.</param>
        /// <param name="overrideType">Possible overridetype which indicates no lock, lock or disable lock which restricts changes to the position of the associated control which listens changes on new instance of <see cref="FieldModelValue{T}"/>.</param>
        /// <param name="canSetCallback">A <see cref="Predicate{T}"/> which checks whether the Value of our <see cref="FieldModelValue{T}"/> can be changed.</param>
        public FieldModelValue(T value, EOverrideType overrideType, Predicate<T> canSetCallback, bool dummy = false)
        {
            // CanSetCallback is assigned after Value, so the initial value bypasses the predicate.
            // The unused dummy parameter only separates this overload from the one taking an
            // Action.
            Value = value;
            OverrideType = overrideType;
            CanSetCallback = canSetCallback;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="FieldModelValue{T}"/>
        /// </summary>
        /// <param name="value">The object to initialize our <see cref="FieldModelValue{T}"/> with.</param>
        /// <param name="overrideType">Possible overridetype which indicates no lock, lock or disable lock which restricts changes to the position of the associated control which listens changes on new instance of <see cref="FieldModelValue{T}"/>.</param>
        /// <param name="callback">A <see cref="Action{T}"/> which is likely to be assigned to a <see cref="FieldModelValue{T}"/> and used as further callback, e.g. when Value has been set.</param>
        /// <param name="canSetCallback">A <see cref="Predicate{T}"/> which checks whether the Value of our <see cref="FieldModelValue{T}"/> can be changed.</param>
        public FieldModelValue(T value, EOverrideType overrideType, Action<T> callback, Predicate<T> canSetCallback)
        {
            // Both callbacks are assigned after Value, so the initial value is neither checked nor
            // reported.
            Value = value;
            OverrideType = overrideType;
            Callback = callback;
            CanSetCallback = canSetCallback;
        }

        public override string ToString()
        {
            return Value?.ToString() ?? "[null]";
        }
    }
}

namespace Dental.Utils.Core
{
    /// <summary>
    /// Enum type that allows to identify a value or state as positive, negative or
    /// unsured.  This kind of value could be used to answer a question (boolean based)
    /// or possibly just to specify a tristate.
    /// </summary>
    public enum ETernary
    {
        Yes, No, Maybe, Base, Other,
        /// <summary>
        /// Task results: a success is yes, a failure no and a partial success maybe.
        /// </summary>
        Success = Yes, Failure = No, PartialSuccess = Maybe, TRUE = Yes
    }
}

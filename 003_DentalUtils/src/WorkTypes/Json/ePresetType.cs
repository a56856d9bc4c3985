namespace Dental.Utils.WorkTypes.Json
{
    /// <summary>
    /// The preset type used for changing the presets in the ErrorCodeStructure
    /// </summary>
    public enum ePresetType
    {
        /// <summary>
        /// NoPreset is 0, so default means no preset is applied.
        /// </summary>
        NoPreset,
        UserPreset,
        PatientPreset
    }
}

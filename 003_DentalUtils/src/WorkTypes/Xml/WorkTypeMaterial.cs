/// <summary>
/// Represents a material and its overrides which are being used for a specific <see cref="WorkType"/>
/// </summary>

namespace Dental.Utils.WorkTypes.Xml
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CommunityToolkit.WinUI;
    using Newtonsoft.Json;
    using System.Xml.Serialization;

    [Obsolete("This namespace of the worktype configuration will not be further maintained")]
    public class WorkTypeMaterial : Editable
    {
        /// <summary>
        /// Checks whether the given <see cref="NumericField"/> is already in use by ther <see cref="WorkTypeMaterial"/>.
        /// </summary>
        /// <param name="field">The <see cref="NumericField"/> we would like to check for.</param>
        /// <returns>True only if our <see cref="WorkTypeMaterial"/> has at least one override of type <see cref="NumericField"/>, false otherwise.</returns>
        public bool IsNumericFieldInUse(NumericField field)
        {
            // The material has no duplicate protection apart from AddNumericOverride, so a count
            // above 1 means the list was filled another way.
            var inUse = this.NumericOverrides.Where(x => x.ParamId == field.Id).Count() > 0;
            return inUse;
        }

        /// <summary>
        /// Adds a <see cref="WorkTypeMaterial"/>-related <see cref="NumericFieldOverride"/> to specified <see cref="WorkTypeMaterial"/>
        /// </summary>
        /// <param name="field">The <see cref="NumericField"/> we want to add to our <see cref="WorkTypeMaterial"/>.</param>
        /// <exception cref="InvalidOperationException"></exception>
        public void AddNumericOverride(NumericFieldOverride field)
        {
            // One override per ParamId per material, matched by ParamId rather than by reference.
            var alreadyContained = this.NumericOverrides.FirstOrDefault(x => x.ParamId == field.ParamId);

            if (alreadyContained == null)
            {
                this.NumericOverrides.Add(field);
                this.SetDirty();
            }
            else
            {
                throw new InvalidOperationException("Cannot add a field twice to a Worktype-Material");
            }
        }

        /// <summary>
        /// Removes a given <see cref="NumericFieldOverride"/> from our <see cref="WorkTypeMaterial"/>.
        /// </summary>
        /// <param name="field">The <see cref="NumericField"/> we want to remove from our <see cref="WorkTypeMaterial"/>.</param>
        public void RemoveNumericOverride(NumericFieldOverride field)
        {
            // Marks the material dirty even if the given override was not in the list.
            this.NumericOverrides.Remove(field);
            this.SetDirty();
        }

        /// <summary>
        /// The <see cref="Guid"/> of the material we want to use for our <see cref="WorkTypeMaterial"/>.
        /// </summary>
        [XmlElement("Material")]
        public Guid Material { get; set; }

        /// <summary>
        /// List of <see cref="NumericFieldOverride"/>s.
        /// </summary>
        [XmlArray("NumericOverrides")]
        [XmlArrayItem("NumericOverride", typeof(NumericFieldOverride))]
        public List<NumericFieldOverride> NumericOverrides { get; set; }

        /// <summary>
        /// Retrieves all our currently active <see cref="NumericFieldOverride"/>s as a <see cref="Dictionary{TKey,TValue}"/>.
        /// </summary>
        /// <returns></returns>
        public Dictionary<Guid, NumericFieldOverride> GetNumericOverridesAsLookup()
        {
            var lookup = new Dictionary<Guid, NumericFieldOverride>();

            foreach (var item in NumericOverrides)
            {
                // Dictionary.Add throws ArgumentException on a repeated ParamId, so an XML file
                // with duplicate overrides fails here.
                lookup.Add(item.ParamId, item);
            }


            return lookup;
        }

        public override string ToString()
        {
            var result = $"WorktypeMaterial: {Material.ToString()}";
            return result;
        }
    }
}

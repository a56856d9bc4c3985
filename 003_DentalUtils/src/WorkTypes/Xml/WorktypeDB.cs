/*
 * Root of an XML work type configuration, holding materials, fields, treatment fields, groups, CAM
 * types and work types, with one shared instance reachable through Current. The query methods link
 * a work type to global definitions by Guid or ShortName. Override records on the work type are
 * matched against field lookups from Fields to build override models, and material links are
 * joined to Materials by Id. CheckConsistency runs three duplicate-Id checks that share one result
 * object.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.ComponentModel;
using System;
using System.ComponentModel.Design;

namespace Dental.Utils.WorkTypes.Xml
{
    [System.ObsoleteAttribute("This namespace of the worktype configuration will not be further maintained")]
    [XmlRoot(ElementName = "WorktypeDB", Namespace = "http://worktypedb.example/WorktypeDB.xsd")]
    public class WorktypeDB : Editable
    {
        #region Members

        private static WorktypeDB _current = null;

        private XmlSerializerNamespaces _namespaces = null;

        #endregion Members

        #region CTor

        /// <summary>
        /// Registers the schema namespace with an empty prefix, so serialized output uses it as the
        /// default namespace; the Namespaces property hands this set to XmlSerializer.
        /// </summary>
        public WorktypeDB()
        {
            this._namespaces = new XmlSerializerNamespaces();
            _namespaces.Add(String.Empty, "http://worktypedb.example/WorktypeDB.xsd");
        }

        #endregion CTor

        #region properties

        /// <summary>
        /// Static and unsynchronized, so all callers share one instance, and it stays null until
        /// something assigns it.
        /// </summary>
        public static WorktypeDB Current
        {
            get
            {
                return _current;
            }
            set
            {
                _current = value;
            }
        }

        /// <summary>
        /// Holds a file name set by callers and is not written to XML.
        /// </summary>
        [XmlIgnore]
        public string FileName { get; set; }

        [XmlElement(ElementName = "WTConfigVersion")]
        public string WTConfigVersion { get; set; }

        [XmlElement(ElementName = "Created")]
        public DateTime Created { get; set; }

        [XmlElement(ElementName = "Id")]
        public Guid Id { get; set; }

        [XmlElement(ElementName = "DisplayName")]
        public string DisplayName
        {
            get; set;
        }

        [XmlElement(ElementName = "HiddenFromUser")]
        public bool HiddenFromUser
        {
            get; set;
        }

        [XmlArray(ElementName = "MaterialProperties")]
        [XmlArrayItem(ElementName = "MaterialProperty", Type = typeof(MaterialProperty))]
        public List<MaterialProperty> MaterialProperties { get; set; }

        [XmlArray(ElementName = "Materials")]
        public List<Material> Materials { get; set; }

        [XmlArray(ElementName = "WorkTypeGroups")]
        public List<WorkTypeGroup> WorkTypeGroups { get; set; }

        [XmlArray(ElementName = "CAMTypes")]
        public List<CAMType> CAMTypes { get; set; }

        [XmlElement(ElementName = "Fields")]
        public Fields Fields { get; set; }

        [XmlArray(ElementName = "TreatmentFields")]
        [XmlArrayItem(ElementName = "TreatmentField", Type = typeof(TreatmentField))]
        public List<TreatmentField> TreatmentFields { get; set; }

        [XmlArray(ElementName = "WorkTypes")]
        [XmlArrayItem(ElementName = "WorkType", Type = typeof(WorkType))]
        public List<WorkType> WorkTypes { get; set; }

        [XmlNamespaceDeclarations]
        public XmlSerializerNamespaces Namespaces
        {
            get
            {
                return _namespaces;
            }
        }
        #endregion

        #region Methods

        public List<IDependentField> GetAssignedDependentFields(ComplexField field)
        {
            List<IDependentField> newDependendent = new List<IDependentField>();
            // Each join keeps a global field whose ShortName equals a FieldId in the complex
            // field's include list, so a field referenced twice appears twice. Results are
            // appended textual first, then boolean, then complex.
            List<IDependentField> textualResult = (from x in Fields.TextualFields join y in field.IncludedTextFields on x.ShortName equals y.FieldId select x).ToList<IDependentField>();
            List<IDependentField> booleanResult = (from x in Fields.BooleanFields join y in field.IncludedBooleanFields on x.ShortName equals y.FieldId select x).ToList<IDependentField>();
            List<IDependentField> complexResult = (from x in Fields.ComplexFields join y in field.IncludedComplexFields on x.ShortName equals y.FieldId select x).ToList<IDependentField>();
            newDependendent.AddRange(textualResult);
            newDependendent.AddRange(booleanResult);
            newDependendent.AddRange(complexResult);

            return newDependendent;
        }

        public Dictionary<string, IDependentField> GetAssignedDependentFIeldsAsLookup(ComplexField cField)
        {
            Dictionary<string, IDependentField> result = new Dictionary<string, IDependentField>();

            List<IDependentField> _assigned = GetAssignedDependentFields(cField);
            foreach (IDependentField dField in _assigned)
            {
                // Keys by Description although the match above used ShortName, so two assigned
                // fields with the same Description make Add throw ArgumentException.
                result.Add(dField.Description, dField);
            }
            return result;
        }

        public List<IDependentField> GetAvailableDependentFields(ComplexField cField)
        {

            List<IDependentField> result = new List<IDependentField>();
            Dictionary<string, IDependentField> _assignedLookup = GetAssignedDependentFIeldsAsLookup(cField);

            // A field is available when it is not already assigned, compared by Description.
            // Fields are listed in boolean, textual, then complex order, and numeric fields are
            // never offered.
            foreach (BooleanField bField in Fields.BooleanFields)
            {
                if (_assignedLookup.ContainsKey(bField.Description) == false)
                {
                    result.Add(bField);
                }
            }
            foreach (TextField tField in Fields.TextualFields)
            {
                if (_assignedLookup.ContainsKey(tField.Description) == false)
                {
                    result.Add(tField);
                }
            }
            foreach (ComplexField fField in Fields.ComplexFields)
            {
                // The complex field itself is also skipped, so it cannot be offered as its own
                // dependency.
                if (_assignedLookup.ContainsKey(fField.Description) == false && fField.Description != cField.Description)
                {
                    result.Add(fField);
                }
            }
            return result;
        }

        public IEnumerable<Material> GetAssociatedMaterialsOfWorkType(WorkType worktype)
        {
            // Inner join on material Id, sorted by ShortName. The query is deferred, so it reads
            // Materials and the links when enumerated, not when called.
            return Materials.Join(worktype.WorkTypeMaterials, x => x.Id, y => y.Material, (x, y) => new { x, y }).OrderBy(a => a.x.ShortName).Select(a => a.x);
        }

        public Dictionary<Guid, Material> GetMaterialsOfWorkTypeAsLookup(WorkType worktype)
        {
            Dictionary<Guid, Material> result = new Dictionary<Guid, Material>();
            // A material linked twice to the same work type makes Add throw ArgumentException.
            var tmp = Materials.Join(worktype.WorkTypeMaterials, x => x.Id, y => y.Material, (x, y) => x);
            foreach (var material in tmp)
            {
                result.Add(material.Id, material);
            }

            return result;
        }

        public WorkTypeMaterial GetWorkTypeMaterialById(WorkType workType, Guid materialId)
        {
            // Returns the first link for the material, or null when the work type does not
            // reference it.
            return (from x in workType.WorkTypeMaterials where x.Material == materialId select x).FirstOrDefault();
        }

        public IEnumerable<NumericOverrideModelMaterial> GetNumericFieldOverridesOfWorkType(WorkType workType, Material material, int overrideFilter = 0)
        {
            List<NumericOverrideModelMaterial> result = new List<NumericOverrideModelMaterial>();
            NumericOverrideModelMaterial overrideModel = null;

            Dictionary<Guid, NumericField> nbF = Fields.GetNumericFieldsAsLookup();
            WorkTypeMaterial wMaterial = GetWorkTypeMaterialById(workType, material.Id);
            // A material not linked to the work type yields an empty list.
            if (wMaterial != null)
            {
                Dictionary<Guid, NumericFieldOverride> moD = wMaterial.GetNumericOverridesAsLookup();


                foreach (NumericFieldOverride wtNumeriOvr in workType.NumericOverrides)
                {
                    overrideModel = null;
                    // Every work type numeric override must name a known numeric field; a missing
                    // ParamId makes the indexer throw KeyNotFoundException.
                    NumericField nbFld = nbF[wtNumeriOvr.ParamId];
                    NumericFieldOverride mtNumericOvr = null;
                    //Check, if there is a material override for this numeric
                    if (moD.ContainsKey(wtNumeriOvr.ParamId))
                    {
                        mtNumericOvr = moD[wtNumeriOvr.ParamId];
                    }
                    //create the new numeric override model
                    overrideModel = new NumericOverrideModelMaterial(nbFld, wtNumeriOvr, mtNumericOvr, overrideFilter);
                    overrideModel.WorkTypeMaterial = wMaterial;

                    result.Add(overrideModel);
                }
            }
            return result;
        }

        public IEnumerable<TextOverrideModelWorkType> GetTextFieldOverridesOfWorktype(WorkType workType, int overrideFilter = 0)
        {
            List<TextOverrideModelWorkType> result = new List<TextOverrideModelWorkType>();
            TextOverrideModelWorkType overrideModel = null;

            Dictionary<Guid, TextField> txF = Fields.GetTextFieldsAsLookup();
            foreach (TextFieldOverride wtTextOvr in workType.TextualOverrides)
            {
                overrideModel = null;
                // Unlike the numeric, complex and boolean variants, overrides that point at an
                // unknown text field are skipped rather than throwing.
                if (txF.ContainsKey(wtTextOvr.ParamId))
                {
                    TextField txFld = txF[wtTextOvr.ParamId];
                    // overrideFilter reaches the model's constructor, where a value below 2 lets
                    // the override value be displayed.
                    overrideModel = new TextOverrideModelWorkType(wtTextOvr, txFld, overrideFilter);
                    result.Add(overrideModel);
                }
            }
            return result;
        }

        public IEnumerable<ComplexOverrideModelWorkType> GetComplexFieldOverridesOfWorktype(WorkType workType)
        {
            List<ComplexOverrideModelWorkType> result = new List<ComplexOverrideModelWorkType>();
            ComplexOverrideModelWorkType overrideModel = null;
            Dictionary<Guid, ComplexField> cF = Fields.GetComplexFieldsAsLookup();
            foreach (ComplexFieldOverride wtComplexOvr in workType.ComplexOverrides)
            {
                overrideModel = null;
                ComplexField cFld = cF[wtComplexOvr.ParamId];
                // Complex models always get filter 0, and an unknown ParamId throws
                // KeyNotFoundException.
                overrideModel = new ComplexOverrideModelWorkType(wtComplexOvr, cFld, 0);
                result.Add(overrideModel);
            }

            return result;
        }

        public IEnumerable<BooleanOverrideModelWorkType> GetBooleanFieldOverridesOfWorkType(WorkType workType, int filter = 0)
        {
            List<BooleanOverrideModelWorkType> result = new List<BooleanOverrideModelWorkType>();
            BooleanOverrideModelWorkType overrideModel = null;
            Dictionary<Guid, BooleanField> bF = Fields.GetBooleanFieldsAsLookup();
            foreach (BooleanFieldOverride wtBooleanOvr in workType.BooleanOverrides)
            {
                overrideModel = null;
                // An unknown ParamId throws KeyNotFoundException.
                BooleanField booleanFld = bF[wtBooleanOvr.ParamId];
                overrideModel = new BooleanOverrideModelWorkType(wtBooleanOvr, booleanFld, filter);
                result.Add(overrideModel);
            }
            return result;
        }

        public bool WorkTypeExists(Guid workTypeId)
        {
            // True when at least one work type has this Id, even if it appears more than once.
            WorkType wt = WorkTypes.Where(x => x.Id == workTypeId).FirstOrDefault();
            return wt != null;
        }

        #endregion Methods

        #region Internal consistency check methods

        /// <summary>
        /// The checks run in this order on one shared result. CheckWorktypes always sets
        /// ServerResult, and the two later checks do nothing unless result.Success is true, so the
        /// message comes from the first check that failed.
        /// </summary>
        public Portal.PortalResult CheckConsistency(string configurationName)
        {
            Portal.PortalResult result = new Portal.PortalResult();
            CheckWorktypes(result, configurationName);
            CheckMaterials(result, configurationName);
            CheckFields(result, configurationName);

            return result;
        }

        private void CheckWorktypes(Portal.PortalResult result, string configurationName)
        {
            List<Guid> distinctIds = new List<Guid>();
            distinctIds.AddRange(WorkTypes.Select(x => x.Id).Distinct());
            // Distinct Ids are fewer than entries exactly when some Id repeats. For example, Ids
            // [A, B, A] give 2 distinct against 3 entries, producing a ClientError whose localized
            // message includes the configuration name.
            if (distinctIds.Count < WorkTypes.Count)
            {
                result.ServerResult = Portal.EResult.ClientError;
                result.Message = Resources.GetString("WorktypeIdsNotUniqueMessage", configurationName);
            }
            else
            {
                result.ServerResult = Portal.EResult.Success;
            }
        }

        private void CheckMaterials(Portal.PortalResult result, string configurationName)
        {
            if (result.Success == true)
            {
                List<Guid> distinctIds = new List<Guid>();
                distinctIds.AddRange(Materials.Select(x => x.Id).Distinct());
                // Same test as for work types, applied to material Ids.
                if (distinctIds.Count < Materials.Count)
                {
                    result.ServerResult = Portal.EResult.ClientError;
                    result.Message = Resources.GetString("MaterialIdsNotUniqueMessage", configurationName);
                }
                else
                {
                    result.ServerResult = Portal.EResult.Success;
                }

            }
        }


        private void CheckFields(Portal.PortalResult result, string configurationName)
        {
            if (result.Success == true)
            {
                IEnumerable<Guid> fields = Fields.GetAllFieldIds();
                List<Guid> distinctIds = new List<Guid>();
                distinctIds.AddRange(fields.Distinct().ToList<Guid>());

                // The distinct count is compared with the sum of numeric, boolean and textual
                // field counts. For example, 3 + 2 + 1 = 6 fields with only 5 distinct Ids gives a
                // ClientError.
                if (distinctIds.Count < Fields.NumericFields.Count + Fields.BooleanFields.Count + Fields.TextualFields.Count)
                {
                    result.ServerResult = Portal.EResult.ClientError;
                    result.Message = Resources.GetString("FieldIdsNotUniqueMessage", configurationName);
                }
                else
                {
                    result.ServerResult = Portal.EResult.Success;
                }
            }
        }
        #endregion Internal consistency check methods
    }

}

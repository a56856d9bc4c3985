namespace Dental.Utils.WorkTypes.Xml
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using CommunityToolkit.WinUI;
    using Newtonsoft.Json;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents a Worktype which consists of overrides of numeric, textual and boolean fields along with assigned materials, and their overrides. 
    /// </summary>
    [Obsolete("This namespace of the worktype configuration will not be further maintained")]
    public class WorkType : Editable 
    {
        /// <summary>
        /// Starts empty rather than null so display and lookup code reading ShortName before
        /// deserialization never sees null.
        /// </summary>
        private string _shortName = string.Empty;
        private bool _isHidden;
        private ApplyType _applyType;
        private bool? _askForUnimax;
        /// <summary>
        /// Guid.Empty means no antagonist is assigned.
        /// </summary>
        private Guid _antagonist = Guid.Empty;
        private bool _autoConnector;
        private bool _connectorPossible;
        private bool _implantPossible;
        private bool _seperateGingivaScanPossible;
        private bool _requiresAdvancedModule;
        /// <summary>
        /// Defaults to true, so a new work type, or one read from XML that omits this element, is
        /// excluded in multi-die mode.
        /// </summary>
        private bool _excludeInMultiDieMode = true;
        /// <summary>
        /// Runtime-only state: never written to or read from the XML file.
        /// </summary>
        [XmlIgnore] private bool _hasTreatment;
        [XmlIgnore] private bool _isLocked;

        #region Implementation of Unimax/Cerec

        /// <summary>
        /// Adds a <see cref="WorkType"/>-related <see cref="NumericFieldOverride"/> to specified <see cref="WorkType"/>
        /// </summary>
        /// <param name="fieldOverride">The <see cref="NumericFieldOverride"/> we want to add to our <see cref="WorkType"/>.</param>
        /// <exception cref="InvalidOperationException"></exception>
        public void AddNumericOverride(NumericFieldOverride fieldOverride)
        {
            // Duplicates are detected by ParamId, not by reference, so a second override object
            // for the same field is rejected even if its values differ.
            var alreadyThere = NumericOverrides.FirstOrDefault(x => x.ParamId == fieldOverride.ParamId);

            if (alreadyThere == null)
            {
                NumericOverrides.Add(fieldOverride);
                this.SetDirty();
            }
            else
            {
                // Throws instead of replacing, so the list keeps at most one override per ParamId
                // and the joins in the GetAssigned methods yield each field once.
                throw new InvalidOperationException("Cannot add this field twice to a worktype");
            }
        }

        /// <summary>
        /// Removes a <see cref="WorkType"/>-related <see cref="NumericFieldOverride"/> to specified <see cref="WorkType"/>
        /// </summary>
        /// <param name="fieldOverride">The <see cref="NumericFieldOverride"/> we want to remove from our <see cref="WorkType"/>.</param>
        public void RemoveNumericOverride(NumericFieldOverride fieldOverride)
        {
            // Removal is by reference equality unless the override type overrides Equals; a copy
            // with the same ParamId may not be removed. The work type is marked dirty even when
            // nothing was removed.
            NumericOverrides.Remove(fieldOverride);
            this.SetDirty();
        }

        /// <summary>
        /// Adds a <see cref="WorkType"/>-related <see cref="TextFieldOverride"/> to specified <see cref="WorkType"/>
        /// </summary>
        /// <param name="fieldOverride">The <see cref="TextFieldOverride"/> we want to add to our <see cref="WorkType"/>.</param>
        /// <exception cref="InvalidOperationException"></exception>
        public void AddTextOverride(TextFieldOverride fieldOverride)
        {
            // Same one-override-per-ParamId rule as the numeric overrides.
            var alreadyThere = TextualOverrides.FirstOrDefault(x => x.ParamId == fieldOverride.ParamId);

            if (alreadyThere == null)
            {
                TextualOverrides.Add(fieldOverride);
                this.SetDirty();
            }
            else
            {
                throw new InvalidOperationException("Cannot add this field twice to a worktype");
            }
        }

        /// <summary>
        /// Removes a <see cref="WorkType"/>-related <see cref="TextFieldOverride"/> to specified <see cref="WorkType"/>
        /// </summary>
        /// <param name="fieldOverride">The <see cref="TextFieldOverride"/> we want to remove from our <see cref="WorkType"/>.</param>
        public void RemoveTextOverride(TextFieldOverride fieldOverride)
        {
            TextualOverrides.Remove(fieldOverride);
            this.SetDirty();
        }

        /// <summary>
        /// Adds a <see cref="WorkType"/>-related <see cref="BooleanFieldOverride"/> to specified <see cref="WorkType"/>
        /// </summary>
        /// <param name="fieldOverride">The <see cref="BooleanFieldOverride"/> we want to add to our <see cref="WorkType"/>.</param>
        /// <exception cref="InvalidOperationException"></exception>
        public void AddBooleanOverride(BooleanFieldOverride fieldOverride)
        {
            // Same one-override-per-ParamId rule as the numeric overrides.
            var alreadyThere = BooleanOverrides.FirstOrDefault(x => x.ParamId == fieldOverride.ParamId);

            if (alreadyThere == null)
            {
                BooleanOverrides.Add(fieldOverride);
                this.SetDirty();
            }
            else
            {
                throw new InvalidOperationException("Cannot add this field twice to a worktype");
            }
        }

        /// <summary>
        /// Removes a <see cref="WorkType"/>-related <see cref="BooleanFieldOverride"/> to specified <see cref="WorkType"/>
        /// </summary>
        /// <param name="fieldOverride">The <see cref="BooleanFieldOverride"/> we want to remove from our <see cref="WorkType"/>.</param>
        public void RemoveBooleanOverride(BooleanFieldOverride fieldOverride)
        {
            BooleanOverrides.Remove(fieldOverride);
            this.SetDirty();
        }

        /// <summary>
        /// Adds a <see cref="WorkType"/>-related <see cref="ComplexFieldOverride"/> to specified <see cref="WorkType"/>
        /// </summary>
        /// <param name="fieldOverride">The <see cref="ComplexFieldOverride"/> we want to add to our <see cref="WorkType"/>.</param>
        /// <exception cref="InvalidOperationException"></exception>
        public void AddComplexOverride(ComplexFieldOverride fieldOverride)
        {
            // Same one-override-per-ParamId rule as the numeric overrides.
            ComplexFieldOverride alreadyThere = this.ComplexOverrides.FirstOrDefault(x => x.ParamId == fieldOverride.ParamId);

            if (alreadyThere == null)
            {
                ComplexOverrides.Add(fieldOverride);
                this.SetDirty();
            }
            else
            {
                throw new InvalidOperationException("Cannot add this field twice to a worktype");
            }
        }

        /// <summary>
        /// Removes a <see cref="WorkType"/>-related <see cref="ComplexFieldOverride"/> to specified <see cref="WorkType"/>
        /// </summary>
        /// <param name="fieldOverride">The <see cref="ComplexFieldOverride"/> we want to remove from our <see cref="WorkType"/>.</param>
        public void RemoveComplexOverride(ComplexFieldOverride fieldOverride)
        {
            ComplexOverrides.Remove(fieldOverride);
            this.SetDirty();
        }

        /// <summary>
        /// Adds a <see cref="WorkType"/>-related <see cref="WorkTypeMaterial"/> to our <see cref="WorkType"/>.
        /// </summary>
        /// <param name="material">The <see cref="WorkTypeMaterial"/> we want to add to our <see cref="WorkType"/>.</param>
        public void AddWorkTypeMaterial(WorkTypeMaterial material)
        {
            // Unlike the override adders, this has no duplicate check; callers use
            // IsWorkTypeMaterialAlreadyAssigned first if the same material must not appear twice.
            this.WorkTypeMaterials.Add(material);
            this.SetDirty();
        }

        /// <summary>
        /// Removes a <see cref="WorkType"/>-related <see cref="WorkTypeMaterial"/> from our <see cref="WorkType"/>
        /// </summary>
        /// <param name="material">The <see cref="WorkTypeMaterial"/> we want to remove.</param>
        public void RemoveWorkTypeMaterial(WorkTypeMaterial material)
        {
            this.WorkTypeMaterials.Remove(material);
            this.SetDirty();
        }

        /// <summary>
        /// Checks whether our <see cref="WorkType"/> has already a <see cref="WorkTypeMaterial"/> of type of the given <paramref name="material"/>.
        /// </summary>
        /// <param name="material">The <see cref="Material"/> we want to check for.</param>
        /// <returns>True only if our <see cref="WorkType"/> has already a <see cref="WorkTypeMaterial"/> of given <paramref name="material"/>, false otherwise.</returns>
        public bool IsWorkTypeMaterialAlreadyAssigned(Material material)
        {
            // Compared by the material's Id, so any Material instance with the same Id counts as
            // assigned.
            return this.WorkTypeMaterials.FirstOrDefault(x => x.Material == material.Id) != null;
        }

        /// <summary>
        /// Checks whether a given <see cref="Material"/> is in usage within our <see cref="WorkType"/>
        /// </summary>
        /// <param name="material">The <see cref="Material"/> we would like to check.</param>
        /// <returns>True if the <see cref="Material"/> is assigned to our <see cref="WorkType"/>, false otherwise.</returns>
        public bool IsMaterialInUse(Material material)
        {
            return this.WorkTypeMaterials.Where(x => x.Material == material.Id).Count() > 0;
        }

        /// <summary>
        /// Retrieves all numeric fields along with overrides that are associated with our <see cref="WorkType"/>.
        /// </summary>
        /// <returns>Produces a list of <see cref="NumericField"/> that are subject to override.</returns>
        public List<NumericField> GetAssignedNumericFields()
        {
            // Inner join against the global field catalogue: overrides whose ParamId has no
            // matching field in WorktypeDB.Current are silently dropped, and a field listed twice
            // in the catalogue appears twice.
            return WorktypeDB.Current.Fields.NumericFields
                .Join(NumericOverrides, x => x.Id, y => y.ParamId, (x, y) => x).ToList();
        }

        /// <summary>
        /// Retrieves all booleans fields along with overrides that are associated with our <see cref="WorkType"/>.
        /// </summary>
        /// <returns>Produces a list of <see cref="BooleanField"/> that are subject to override.</returns>
        public List<BooleanField> GetAssignedBooleanFields()
        {
            return WorktypeDB.Current.Fields.BooleanFields
                .Join(BooleanOverrides, x => x.Id, y => y.ParamId, (x, y) => x).ToList();
        }

        /// <summary>
        /// Retrieves all text fields along with overrides that are associated with our <see cref="WorkType"/>.
        /// </summary>
        /// <returns>Produces a list of <see cref="TextField"/> that are subject to override.</returns>
        public List<TextField> GetAssignedTextFields()
        {
            return WorktypeDB.Current.Fields.TextualFields
                .Join(TextualOverrides, x => x.Id, y => y.ParamId, (x, y) => x).ToList();
        }

        /// <summary>
        /// Retrieves all complex fields along with overrides that are associated with our <see cref="WorkType"/>.
        /// </summary>
        /// <returns>Produces a list of <see cref="ComplexField"/> that are subject to override.</returns>
        public List<ComplexField> GetAssignedComplexFields()
        {
            return WorktypeDB.Current.Fields.ComplexFields
                .Join(ComplexOverrides, x => x.Id, y => y.ParamId, (x, y) => x).ToList();
        }

        /// <summary>
        /// Clones a <see cref="WorkType"/> by also cloning all overrides which are currently active meaning that is which are specified inside. This method allows for an option 
        /// to exclusively clone <see cref="WorkType"/>-related fields or otherwise also include <see cref="WorkTypeMaterial"/>-related fields aswell.
        /// </summary>
        /// <param name="newName">The new name if applicable. This is the value we assign <see cref="ShortName"/> for our new clone.</param>
        /// <param name="option">0 if the assigned <see cref="WorkTypeMaterial"/>s along with their numeric overrides are cloned as well, any other value to clone only the <see cref="WorkType"/>-related fields.</param>
        /// <returns>The clone of the original <see cref="WorkType"/> with all its related fields.</returns>
        public WorkType Clone(string newName, int option = 0)
        {
            // The clone gets a default Id, Group, ApplyType, AskForUnimax, Antagonist, IsHidden
            // and colours; only the flags listed here and the overrides are carried over.
            var newWt = new WorkType
            {
                ShortName = newName,
                RequiresAdvancedModule = RequiresAdvancedModule,
                SeparateGingivaScanPossible = SeparateGingivaScanPossible,
                ExcludeInMultiDieMode = ExcludeInMultiDieMode,
                AutoConnector = AutoConnector,
                ConnectorPossible = ConnectorPossible,
                ImplantPossible = ImplantPossible,
                NumericOverrides = new List<NumericFieldOverride>(),  
                TextualOverrides = new List<TextFieldOverride>(),
                BooleanOverrides = new List<BooleanFieldOverride>(),
                ComplexOverrides = new List<ComplexFieldOverride>(),
                WorkTypeMaterials = new List<WorkTypeMaterial>()
        };

            // Each override is copied into a new object so edits on the clone do not change the
            // source work type.
            foreach (var numericOverride in NumericOverrides)
            {
                var numOn = new NumericFieldOverride
                {
                    ParamId = numericOverride.ParamId,
                    Value = numericOverride.Value,
                    MaxValue = numericOverride.MaxValue,
                    MinValue = numericOverride.MinValue,
                    StepSize = numericOverride.StepSize
                };
                newWt.NumericOverrides.Add(numOn);
            }

            foreach (var stringOverride in TextualOverrides)
            {
                var stringOn = new TextFieldOverride
                {
                    ParamId = stringOverride.ParamId,
                    Value = stringOverride.Value
                };
                newWt.TextualOverrides.Add(stringOn);
            }

            foreach (var boolOverride in BooleanOverrides)
            {
                var boolOn = new BooleanFieldOverride
                {
                    ParamId = boolOverride.ParamId,
                    Value = boolOverride.Value
                };
                newWt.BooleanOverrides.Add(boolOn);
            }

            foreach (var complexOverride in ComplexOverrides)
            {
                // Value is assigned as is, so if it is a reference type the clone and the source
                // share that value object.
                var complexOn = new ComplexFieldOverride
                {
                    ParamId = complexOverride.ParamId,
                    Value = complexOverride.Value
                };
                newWt.ComplexOverrides.Add(complexOn);
            }

            // Any option other than 0 leaves the clone with an empty material list, not a null
            // one.
            if (option == 0)
            {
                foreach (var material in WorkTypeMaterials)
                {
                    // The clone's materials get their own override lists so later edits stay
                    // independent of the source.
                    var newMat = new WorkTypeMaterial { Material = material.Material, NumericOverrides = new List<NumericFieldOverride>() };

                    foreach (var numericOverride in material.NumericOverrides)
                    {
                        var numOn = new NumericFieldOverride()
                        {
                            ParamId = numericOverride.ParamId,
                            Value = numericOverride.Value,
                            MaxValue = numericOverride.MaxValue,
                            MinValue = numericOverride.MinValue,
                            StepSize = numericOverride.StepSize
                        };
                        newMat.NumericOverrides.Add(numOn);
                    }

                    newWt.WorkTypeMaterials.Add(newMat);
                }
            }

            return newWt;
        }

        /// <summary>
        /// Checks whether our <see cref="WorkType"/> has at least one numeric override or aswell one of the materials has an override the numeric field.
        /// </summary>
        /// <param name="field">The <see cref="NumericField"/> we would like to check for.</param>
        /// <returns>True only if either our <see cref="WorkType"/> or at least one of the materials has at least one override of type <see cref="NumericField"/>, false otherwise.</returns>
        public bool IsNumericFieldInUse(NumericField field)
        {
            // A field counts as used if the work type itself or any of its materials overrides it;
            // the loop does not stop early once a match is found.
            var inUse = false;
            inUse = this.NumericOverrides.Where(x => x.ParamId == field.Id).Count() > 0;

            foreach (var material in this.WorkTypeMaterials)
            {
                inUse |= material.IsNumericFieldInUse(field);
            }

            return inUse;
        }

        /// <summary>
        /// Checks whether our <see cref="WorkType"/> has at least one overrides of type <see cref="TextField"/>.
        /// </summary>
        /// <param name="field">The <see cref="TextField"/> we would like to check for.</param>
        /// <returns>True only if our <see cref="WorkType"/> has at least one overrides of type <see cref="TextField"/>, false otherwise.</returns>
        public bool IsTextualFieldInUse(TextField field)
        {
            // Only the work type's own list is checked here; materials carry numeric overrides
            // only.
            var inUse = this.TextualOverrides.Where(x => x.ParamId == field.Id).Count() > 0;
            return inUse;
        }

        /// <summary>
        /// Checks whether our <see cref="WorkType"/> has at least one overrides of type <see cref="BooleanField"/>.
        /// </summary>
        /// <param name="field">The <see cref="BooleanField"/> we would like to check for.</param>
        /// <returns>True only if our <see cref="WorkType"/> has at least one overrides of type <see cref="BooleanField"/>, false otherwise.</returns>
        public bool IsBooleanFieldInUse(BooleanField field)
        {
            var inUse = this.BooleanOverrides.Where(x => x.ParamId == field.Id).Count() > 0;
            return inUse;
        }

        /// <summary>
        /// Checks whether our <see cref="WorkType"/> has at least one overrides of type <see cref="ComplexField"/>.
        /// </summary>
        /// <param name="field">The <see cref="ComplexField"/> we would like to check for.</param>
        /// <returns>True only if our <see cref="WorkType"/> has at least one overrides of type <see cref="ComplexField"/>, false otherwise.</returns>
        public bool IsComplexFieldInUse(ComplexField field)
        {
            var inUse = this.ComplexOverrides.Where(x => x.ParamId == field.Id).Count() > 0;
            return inUse;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The unique id of our <see cref="WorkType"/>
        /// </summary>
        [XmlElement("Id")] public Guid Id { get; set; }

        /// <summary>
        /// The shortname of our <see cref="WorkType"/>.
        /// </summary>
        [XmlElement(ElementName = "ShortName")]
        public string ShortName
        {
            // Setting raises PropertyChanged but does not mark the work type dirty, unlike the
            // boolean flags below.
            get => this._shortName;
            set
            {
                this._shortName = value;
                this.CoreRaisePropertyChanged(nameof(this.ShortName));
            }
        }

        /// <summary>
        /// The version of our associated <see cref="WorkType"/> which is being currently serialized.
        /// </summary>
        [XmlElement(ElementName = "WTVersion")] public string WTVersion { get; set; }

        /// <summary>
        /// Our associated background color in hex format.
        /// </summary>
        [XmlElement(ElementName = "Background")]
        public string Background { get; set; }

        /// <summary>
        /// Our associated foreground color in hex format.
        /// </summary>
        [XmlElement(ElementName = "Foreground")]
        public string Foreground { get; set; }

        /// <summary>
        /// Raw path to the image asset. Used to resolve the image via <see cref="ImagePath"/>.
        /// </summary>
        [XmlElement(ElementName = "ImageKey")]
        public string ImageKey { get; set; }

        /// <summary>
        /// The file path to the image associated with our <see cref="WorkType"/>.
        /// </summary>
        [XmlIgnore]
        public string ImagePath => Resources.GetResource(this.ImageKey);

        /// <summary>
        /// Our associated group of our <see cref="WorkType"/> which defines the order in which we are displayed.
        /// </summary>
        [XmlElement(ElementName = "Group")]
        public Guid Group { get; set; }

        /// <summary>
        /// The description of our <see cref="WorkType"/>
        /// </summary>
        [XmlIgnore]
        public string Description => string.IsNullOrEmpty(this.ShortName) ? string.Empty : string.Empty;

        /// <summary>
        /// The displayname which is associated with our <see cref="WorkType"/> and can be used as caption as all localized strings are included.
        /// </summary>
        [XmlIgnore]
        public string DisplayName => Resources.GetString(this.ShortName);

        /// <summary>
        /// The icon which renders the image associated with our <see cref="WorkType"/>.
        /// </summary>
        [XmlIgnore]
        public string Icon => Resources.GetResource($"Worktype_{this.ShortName}");

        /// <summary>
        /// The position of our worktype in our <see cref="WorktypeDB"/>.
        /// </summary>
        [XmlIgnore]
        public int Position { get; set; }

        [XmlElement("ZIndex")] public int ZIndex { get; set; }

        /// <summary>
        /// TRUE if our <see cref="WorkType"/> is hidden and should not be visible in exocad. FALSE otherwise.
        /// </summary>
        [XmlElement("IsHidden")]
        public bool IsHidden
        {
            // Plain field access: changing this does not mark the work type dirty or raise
            // PropertyChanged.
            get => this._isHidden;
            set => this._isHidden = value;
        }

        /// <summary>
        /// The apply-type of our <see cref="WorkType"/>.
        /// </summary>
        [XmlElement("ApplyType")]
        public ApplyType ApplyType
        {
            get => this._applyType;
            set => this._applyType = value;
        }

        /// <summary>
        /// TRUE if this worktype should ask for unimax, otherwise false.
        /// </summary>
        [XmlElement("AskForUnimax")]
        [WorkTypeProperty(typeof(bool?), "AskForUnimax")]
        public bool? AskForUnimax
        {
            get => this._askForUnimax;
            set => this._askForUnimax = value;
        }

        /// <summary>
        /// Our associated antagonist.
        /// </summary>
        [XmlElement("Antagonist")]
        public Guid Antagonist
        {
            get => this._antagonist;
            set => this._antagonist = value;
        }

        /// <summary>
        /// Gets or sets whether our <see cref="WorkType"/> is excluded in multi-die mode.
        /// </summary>
        [XmlElement("ExcludeInMultiDieMode")]
        public bool ExcludeInMultiDieMode
        {
            // Every set marks the work type dirty, even when the value is unchanged.
            get => this._excludeInMultiDieMode;
            set
            {
                this._excludeInMultiDieMode = value;
                this.SetDirty();
            }
        }

        /// <summary>
        /// Gets or sets whether the auto connector functionality is available within exocad.
        /// </summary>
        [XmlElement("AutoConnector")]
        public bool AutoConnector
        {
            get => this._autoConnector;
            set
            {
                this._autoConnector = value;
                this.SetDirty();
            }
        }

        /// <summary>
        /// Gets or sets whether the connector functionality is available within exocad.
        /// </summary>
        [XmlElement("ConnectorPossible")]
        public bool ConnectorPossible
        {
            get => this._connectorPossible;
            set
            {
                this._connectorPossible = value;
                this.SetDirty();
            }
        }

        /// <summary>
        /// Gets or sets whether an implant is possible within exocad.
        /// </summary>
        [XmlElement("ImplantPossible")]
        public bool ImplantPossible
        {
            get => this._implantPossible;
            set
            {
                this._implantPossible = value;
                this.SetDirty();
            }
        }

        /// <summary>
        /// Gets or sets whether a separate gingiva scan is possible within exocad.
        /// </summary>
        [XmlElement("SeparateGingivaScanPossible")]
        public bool SeparateGingivaScanPossible
        {
            get => this._seperateGingivaScanPossible;
            set
            {
                this._seperateGingivaScanPossible = value;
                this.SetDirty();
            }
        }

        /// <summary>
        /// Gets or sets whether an advanced module is required for usage.
        /// </summary>
        [XmlElement("RequiresAdvancedModule")]
        public bool RequiresAdvancedModule
        {
            get => this._requiresAdvancedModule;
            set
            {
                this._requiresAdvancedModule = value;
                this.SetDirty();
            }
        }

        /// <summary>
        /// List of numeric fields which are subject to override.
        /// </summary>
        [XmlArray("NumericOverrides")]
        [XmlArrayItem("NumericOverride", typeof(NumericFieldOverride))]
        public List<NumericFieldOverride> NumericOverrides { get; set; }

        /// <summary>
        /// List of textual fields which are subject to override.
        /// </summary>
        [XmlArray("TextualOverrides")]
        [XmlArrayItem("TextualOverride", typeof(TextFieldOverride))]
        public List<TextFieldOverride> TextualOverrides { get; set; }

        /// <summary>
        /// List of boolean fields which are subject to override.
        /// </summary>
        [XmlArray("BooleanOverrides")]
        [XmlArrayItem("BooleanOverride", typeof(BooleanFieldOverride))]
        public List<BooleanFieldOverride> BooleanOverrides { get; set; }

        /// <summary>
        /// List of complex fields which are subject to override.
        /// </summary>
        [XmlArray("ComplexOverrides")]
        [XmlArrayItem("ComplexOverride", typeof(ComplexFieldOverride))]
        public List<ComplexFieldOverride> ComplexOverrides { get; set; }

        /// <summary>
        /// List of materials for which our <see cref="WorkType"/> can be associated with.
        /// </summary>
        [XmlArray("WorkTypeMaterials")]
        [XmlArrayItem("WorkTypeMaterial", typeof(WorkTypeMaterial))]
        public List<WorkTypeMaterial> WorkTypeMaterials { get; set; }

        /// <summary>
        /// True if our <see cref="WorkType"/> has a treatment.
        /// </summary>
        [XmlIgnore]
        public bool HasTreatment
        {
            get => this._hasTreatment;
            set
            {
                // PropertyChanged is raised only when the value actually changes.
                if (value != this._hasTreatment)
                {
                    this._hasTreatment = value;
                    this.CoreRaisePropertyChanged(nameof(this.HasTreatment));
                }
            }
        }

        /// <summary>
        /// TRUE if our <see cref="WorkType"/> is locked and can't be changed/altered, FALSE otherwise.
        /// </summary>
        [XmlIgnore]
        public bool IsLocked
        {
            get => this._isLocked;
            set => this.Set(ref this._isLocked, value, nameof(this.IsLocked));
        }

        #endregion

        /// <summary>
        /// Retrieves a list of <see cref="DentalWorkTypeProperty"/> for our current <see cref="WorkType"/>.
        /// </summary>
        /// <returns>Produces a list of <see cref="DentalWorkTypeProperty"/>.</returns>
        public List<DentalWorkTypeProperty> GetProperties()
        {
            var list = new List<DentalWorkTypeProperty>();
            // Only public instance properties carrying WorkTypePropertyAttribute are collected,
            // keyed by the attribute's ShortName.
            var properties = this.GetType().GetProperties();

            foreach (var property in properties)
            {
                var att = property.GetCustomAttribute<WorkTypePropertyAttribute>();

                // Properties whose current value is null are left out of the result.
                if (att != null && property.GetValue(this) != null)
                {
                    var prop = new DentalWorkTypeProperty(att.ShortName, property.GetValue(this));
                    list.Add(prop);
                }
            }

            return list;
        }

        public override string ToString()
        {
            var result = $"ShortName: {ShortName} " +
                         $"| Description: {Description} " +
                         $"| ConnectorPossible: {ConnectorPossible} " +
                         $" | ExcludeInMultiDieMode: {ExcludeInMultiDieMode}" +
                         $" | AutoConnector: {AutoConnector}"+
                         $" | ImplantPossible: {ImplantPossible}"+
                         $" | SeperateGingivaScanPossible: {SeparateGingivaScanPossible}" + 
                         $" | ApplyType: {ApplyType}";

            return result;
        }
    }
}

/*
 * Describes one teeth master entry for display and ranking: its name, family, shape and version
 * are bindable properties, and two resource keys follow boolean load flags automatically. Equality
 * and hashing look only at Name, Version, FamilyName and TeethShape. CompareTo orders entries by
 * FittingScore, which folds FittingCategory and the stored raw score into one number so better
 * categories sort first. Members marked JsonIgnore are runtime state left out of serialization.
 */
using System;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM;
using Newtonsoft.Json;
using Dental.VisLibPP.Managing;
using Vortice.Mathematics;

namespace Dental.VisLib.Models;

public class TeethMasterModel : PropertyChangedBase, IComparable
    {
        /// <summary>
        /// Serialized, and part of equality and hashing through VersionEquals.
        /// </summary>
        public readonly Property<Version> Version = new Property<Version>();

        [JsonIgnore]
        public uint UpperID { get; set; } = uint.MaxValue;
        [JsonIgnore]
        public uint LowerID { get; set; } = uint.MaxValue;

        public readonly UIPropertyC<string> Name;
        public readonly UIPropertyC<string> FamilyName;
        public readonly UIPropertyC<string> TeethShape;

        public UIPropertyS<Category> FittingCategory;

        /// <summary>
        /// Raw score exactly as written through the FittingScore setter; the getter negates it, so
        /// a smaller raw value ranks higher inside a category.
        /// </summary>
        private float _fittingScore = 0;
        
        [JsonIgnore]
        public readonly Property<bool> HasConfigurableLoads = new Property<bool>();
        [JsonIgnore]
        public readonly UIPropertyC<string> HasConfigurableLoadsKey;
        [JsonIgnore]
        public readonly Property<bool> HasLoads = new Property<bool>();
        [JsonIgnore]
        public readonly UIPropertyC<string> HasLoadsKey;
        [JsonIgnore]
        public readonly UIPropertyC<string> SizeU;
        [JsonIgnore]
        public readonly UIPropertyC<string> BowWidthU;
        [JsonIgnore]
        public readonly UIPropertyC<string> SizeL;
        [JsonIgnore]
        public readonly UIPropertyC<string> BowWidthL;
        public readonly UIPropertyS<bool> ShowBold;
    

        /// <summary>
        /// Each UI property is created with an identifier that UID derives from the member's own
        /// name.
        /// </summary>
        public TeethMasterModel()
        {
            this.Name = new UIPropertyC<string>(this.UID(nameof(this.Name)));
            this.FamilyName = new UIPropertyC<string>(this.UID(nameof(this.FamilyName)));
            this.TeethShape = new UIPropertyC<string>(this.UID(nameof(this.TeethShape)));

            // Both key properties are computed from their flags: true yields the
            // "AvailableItemBrush" key and false yields "UnavailableItemBrush".
            HasConfigurableLoadsKey = new UIPropertyC<string>(this.UID(nameof(HasConfigurableLoadsKey)), UIAutoCompute.Get(this.HasConfigurableLoads, (a => a ? "AvailableItemBrush" : "UnavailableItemBrush")));
            HasLoadsKey = new UIPropertyC<string>(this.UID(nameof(HasLoadsKey)), UIAutoCompute.Get(this.HasLoads, (a => a ? "AvailableItemBrush" : "UnavailableItemBrush")));
            SizeU = new UIPropertyC<string>(this.UID(nameof(SizeU)));
            BowWidthU = new UIPropertyC<string>(this.UID(nameof(BowWidthU)));
            SizeL = new UIPropertyC<string>(this.UID(nameof(SizeL)));
            BowWidthL = new UIPropertyC<string>(this.UID(nameof(BowWidthL)));

            FittingCategory = new UIPropertyS<Category>(this.UID(nameof(FittingCategory)));
            ShowBold = new UIPropertyS<bool>(this.UID(nameof(ShowBold)));

        }

        /// <summary>
        /// Two nulls or the same instance are equal, exactly one null is unequal, and otherwise
        /// Version.Equals decides.
        /// </summary>
        private static bool VersionEquals(Version v1, Version v2)
        {
            if (ReferenceEquals(v1, v2))
                return true;

            if (v1 is null)
                return false;

            if (v2 is null)
                return false;

            return v1.Equals(v2);
        }

        public ToothSetInformation InformationUpperJaw { get; set; }

        public ToothSetInformation InformationLowerJaw { get; set; }

        public string Key { get; set; }

        #region "Comparable"
        
        /// <summary>
        /// Two null references are equal and a single null is not; otherwise the four identity
        /// fields must match ordinally, while scores, IDs, jaw information and Key are ignored.
        /// </summary>
        public static bool operator == (TeethMasterModel m1, TeethMasterModel m2)
        {
            if (ReferenceEquals(m1, m2))
                return true;

            if (m1 is null || m2 is null)
                return  false;

            return string.Equals(m1.Name.Value, m2.Name.Value) && VersionEquals(m1.Version.Value, m2.Version.Value)
                && string.Equals(m1.FamilyName.Value, m2.FamilyName.Value) && string.Equals(m1.TeethShape.Value, m2.TeethShape.Value);
        }
        
        public static bool operator != (TeethMasterModel m1, TeethMasterModel m2)
        {
            return !(m1 == m2);
        }
        
        /// <summary>
        /// Applies the same four-field test as ==, but a null or non-model argument returns false
        /// through the type check.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is TeethMasterModel)) // Check if 'obj' is of type 'TeethMasterModel'
                return false;

            var tpModel = (TeethMasterModel) obj; // Casting of 'obj' to type 'TeethMasterModel'

            return string.Equals(tpModel.Name.Value, this.Name.Value) && VersionEquals(tpModel.Version.Value, this.Version.Value)
                && string.Equals(tpModel.FamilyName.Value, this.FamilyName.Value) && string.Equals(tpModel.TeethShape.Value, this.TeethShape.Value);
        }
        
        /// <summary>
        /// Starts from Name's hash and, for each present Version, FamilyName and TeethShape,
        /// multiplies by 397 before XORing (multiplication binds first); null and empty strings are
        /// both skipped.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = this.Name.Value.GetHashCode();
            var version = this.Version.Value;
            
            if (!ReferenceEquals(version, null))
                hash = hash * 397 ^ version.GetHashCode();

            var familyName = this.FamilyName.Value;
            
            if (!string.IsNullOrEmpty(familyName))
                hash = hash * 397 ^ familyName.GetHashCode();

            var teethShape = this.TeethShape.Value;
            
            if (!string.IsNullOrEmpty(teethShape))
                hash = hash * 397 ^ teethShape.GetHashCode();

            return hash;
        }

        #endregion

        #region Compare TeethMasterModels
        /// <summary>
        /// Sorts by descending FittingScore: a higher score returns -1 and comes first, and equal
        /// scores or a non-model argument return 0.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is not TeethMasterModel)
                return 0;

            if (this.FittingScore > ((TeethMasterModel) obj).FittingScore)
                return -1;

            if (this.FittingScore == ((TeethMasterModel) obj).FittingScore)
                return 0;

            return 1;
        }
        #endregion

        /// <summary>
        /// The getter adds 10000 per category step to the negated raw score: Suitable adds 30000,
        /// AlmostSuitable 20000, NotSuitable 10000 and NoInformation nothing. A Suitable entry with
        /// raw score 250 yields 29750, while an AlmostSuitable one with raw score 0 yields 20000,
        /// so the first sorts ahead. Bands only stay apart while raw scores differ by less than
        /// 10000.
        /// </summary>
        public float FittingScore
        {
            get {
                var oneCategoryDifferenceValue = 10000f;
                var returnFittingScore = -this._fittingScore;

                switch (this.FittingCategory.Value)
                {
                    // Ignores the raw score and returns float.MaxValue, so this entry sorts ahead
                    // of every entry with a finite score.
                    case Category.SelectionMessage:
                        return float.MaxValue;

                    case Category.Suitable:
                        returnFittingScore += (oneCategoryDifferenceValue * 3.0f);
                        break;

                    case Category.AlmostSuitable:
                        returnFittingScore += (oneCategoryDifferenceValue * 2.0f);
                        break;

                    case Category.NotSuitable:
                        returnFittingScore += oneCategoryDifferenceValue;
                        break;
                }

                return returnFittingScore;
            }
            set {
                this._fittingScore = value;
            }
        }

        public enum Category : byte
        {
            NotSuitable,
            AlmostSuitable,
            Suitable,
            NoInformation,
            SelectionMessage

        }

}

/*
 * Drives an import step that collects upper jaw, lower jaw, vestibular and all-in-one meshes and
 * decides when enough of them are present to continue. The constructor wires derived properties:
 * per-mesh "still needed" flags feed both AllJawsLoaded, which gates the step together with
 * Aligned, and MissingText, which names what is absent. OnShowAsync seeds the user choices from
 * DataManager and SettingsManager. It then loads any meshes and an info.xml found in a working
 * folder under the scene folder, where the file contents override the seeded values.
 * ExecuteCoreAsync writes the final choices back to the state machine, DataManager and settings
 * once the base execution succeeds.
 */
using Dental.CAD.Manager;
using Dental.CAD.XMLUtils;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP.Core;
using System;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels.CuTr
{
    public class CTImportVM : LoadJawsAndVestibularViewModel
    {
        /// <summary>
        /// Undefined uses -1 so it stays apart from the two real choices. OnShowAsync and
        /// ExecuteCoreAsync only ever set or test Model and Impression.
        /// </summary>
        public enum EScansType
        {
            Undefined = -1,
            Model = 0,
            Impression = 1,
        }

        /// <summary>
        /// True whenever UpperJaw or LowerJaw is true, computed in the constructor.
        /// </summary>
        public readonly UIPropertyS<bool> MustSelectScansType;
        public readonly UIPropertyS<EScansType> ScansType;
        /// <summary>
        /// True only when both UpperJaw and LowerJaw are true.
        /// </summary>
        public readonly UIPropertyS<bool> MustSelectAntagonistAndRegistration;
        /// <summary>
        /// False only in the TeethOther app mode.
        /// </summary>
        public readonly UIPropertyS<bool> AntagonistAvailable;
        public readonly UIPropertyS<int> AntagonistIndex; //! 0 = none; 1 = upper; 2 = lower
        public readonly UIPropertyS<bool> MeshesRegisteredTogether;
        /// <summary>
        /// Holds either a value read from settings or info.xml, or the localized "NoBDKey" text.
        /// ExecuteCoreAsync maps that text back to an empty string.
        /// </summary>
        public readonly UIPropertyC<string> BDKey;
        public readonly UIPropertyS<bool> ShowBDKeySetup;
       

        /// <summary>
        /// Both flags start from the settings values read in the constructor. AfterInitialization
        /// re-reads them, so they follow whatever settings exist at that point.
        /// </summary>
        private readonly Property<bool> _needsUpperJaw;
        private readonly Property<bool> _needsLowerJaw;
        /// <summary>
        /// Added as a condition of the step. It is true only when none of the four "need"
        /// properties built in the constructor is true.
        /// </summary>
        public readonly UIPropertyS<bool> AllJawsLoaded;

        /// <summary>
        /// Empty when nothing is missing; otherwise a localized sentence naming the missing meshes.
        /// </summary>
        public readonly UIPropertyC<string> MissingText;


        public CTImportVM() : this(CtorArgs.Default) { }

        public CTImportVM(CtorArgs args) : base(args)
        {
            MustSelectScansType = new(
                UID(nameof(MustSelectScansType)),
                UIAutoCompute.Get(UpperJaw, LowerJaw, (u, l) => u || l));
            ScansType = new UIPropertyS<EScansType>(UID(nameof(ScansType)));

            MustSelectAntagonistAndRegistration = new(
                UID(nameof(MustSelectAntagonistAndRegistration)),
                UIAutoCompute.Get(UpperJaw, LowerJaw, (u, l) => u && l));
            AntagonistIndex = new UIPropertyS<int>(UID(nameof(AntagonistIndex)));
            MeshesRegisteredTogether = new UIPropertyS<bool>(UID(nameof(MeshesRegisteredTogether)));
            AntagonistAvailable = new UIPropertyS<bool>(
                UID(nameof(AntagonistAvailable)),
                UIAutoCompute.Get(Resources.AppModeProperty, a => a != Dental.Utils.Core.EAppMode.TeethOther));
            BDKey = new UIPropertyC<string>(UID(nameof(BDKey)));
            ShowBDKeySetup = new UIPropertyS<bool>(
                UID(nameof(ShowBDKeySetup)));


            // Wrapped in a writable Property so AfterInitialization can overwrite the value taken
            // here from settings.
            _needsUpperJaw = new(
                new PropertyCA<bool>(null, SettingsManager.Instance.IsUpperJawToothDefined));
            _needsLowerJaw = new(
                new PropertyCA<bool>(null, SettingsManager.Instance.IsLowerJawToothDefined));


            // In the lambdas, a is the per-jaw requirement, b is AllInOne, c is the jaw already
            // loaded and m is NeedsBothJaws. A jaw is needed when settings or NeedsBothJaws
            // require it, and neither an all-in-one mesh nor that jaw is present.
            Property<bool> needUpperJaw = new(AutoCompute.Get(_needsUpperJaw, AllInOne, UpperJaw, NeedsBothJaws, (a, b, c, m) => (a || m) && !b && !c));
            Property<bool> needLowerJaw = new(AutoCompute.Get(_needsLowerJaw, AllInOne, LowerJaw, NeedsBothJaws, (a, b, c, m) => (a || m) && !b && !c));
            // Needed only when both jaws are not required and no all-in-one or jaw mesh is loaded
            // at all.
            Property<bool> needVestibular = new(AutoCompute.Get(AllInOne, UpperJaw, LowerJaw, NeedsBothJaws, (a, b, c, m) => !m && !a && !b && !c));

            // This and the next two properties form exemptions from the vestibular requirement.
            // needVestibularCombined is true in TeethOther mode under NeedsBothJawsAndVestibular,
            // or when an antagonist is chosen and the meshes are registered together. Example:
            // AntagonistIndex 1 with MeshesRegisteredTogether true gives au && r, so no vestibular
            // mesh is demanded.
            Property<bool> needVestibularWithMeshesRegistered = new(AutoCompute.Get(Resources.AppModeProperty, NeedsBothJawsAndVestibular, (am, precondition) => precondition && am == EAppMode.TeethOther));
            Property<bool> needVestibularWithRegisteredAntagonist = new(AutoCompute.Get(AntagonistIndex, aidx => aidx > 0));
            Property<bool> needVestibularCombined = new(AutoCompute.Get(needVestibularWithMeshesRegistered, needVestibularWithRegisteredAntagonist, MeshesRegisteredTogether, (mo, au, r) => mo || (au && r)));
            // Vestibular is required only under NeedsBothJawsAndVestibular, with no all-in-one or
            // vestibular mesh loaded and no exemption from needVestibularCombined.
            Property<bool> needVestibularCombined2 = new(AutoCompute.Get(AllInOne, Vestibular, NeedsBothJawsAndVestibular, needVestibularCombined, (b, c, m, o) => m && !b && !c && !o));

            AllJawsLoaded = new(
                UID(nameof(AllJawsLoaded)),
                UIAutoCompute.Get(needUpperJaw, needLowerJaw, needVestibularCombined2, needVestibular,
                    (a, b, c, d) => !a && !b && !c && !d));

            // Replaces the base class conditions, so only alignment and AllJawsLoaded gate this
            // step.
            ClearConditions();
            AddCondition(Aligned);
            AddCondition(AllJawsLoaded);

            // The branches are checked in order, and s (needVestibular) only matters when u, l and
            // v are all false. Example: u true, l false, v true skips the first four branches and
            // matches "u && v", naming the upper jaw and vestibular meshes. When only v is true,
            // every named branch fails and the last return names the vestibular mesh.
            MissingText = new(
                UID(nameof(MissingText)),
                UIAutoCompute.Get(needUpperJaw, needLowerJaw, needVestibularCombined2, needVestibular,
                    (u, l, v, s) => 
                    {
                        // Nothing is loaded and both jaws are not required, so the shortened text
                        // names the two jaw meshes.
                        if(s && !u && !l && !v)
                        {
                            return Resources.GetString(
                             "CT_ImportVM_Missing2Meshes_Shortened",
                             eDentalObject.Upper_Jaw_UMesh.DisplayName(),
                             eDentalObject.Lower_Jaw_UMesh.DisplayName());
                        }
                        else if(!u && !l && !v) 
                        { 
                            return string.Empty; 
                        }
                        else if (u && l && v)
                        {
                            return Resources.GetString(
                              "CT_ImportVM_Missing3Meshes",
                              eDentalObject.Upper_Jaw_UMesh.DisplayName(),
                              eDentalObject.Lower_Jaw_UMesh.DisplayName(),
                              eDentalObject.Vestibular_UMesh.DisplayName());
                        }
                        else if (u && l)
                        {
                            return Resources.GetString(
                              "CT_ImportVM_Missing2Meshes",
                              eDentalObject.Upper_Jaw_UMesh.DisplayName(),
                              eDentalObject.Lower_Jaw_UMesh.DisplayName());
                        }
                        else if (u && v)
                        {
                            return Resources.GetString(
                              "CT_ImportVM_Missing2Meshes",
                              eDentalObject.Upper_Jaw_UMesh.DisplayName(),
                              eDentalObject.Vestibular_UMesh.DisplayName());
                        }
                        else if (l && v)
                        {
                            return Resources.GetString(
                              "CT_ImportVM_Missing2Meshes",
                              eDentalObject.Lower_Jaw_UMesh.DisplayName(),
                              eDentalObject.Vestibular_UMesh.DisplayName());
                        }
                        else if (u)
                        {
                            return Resources.GetString("CT_ImportVM_MissingMesh", eDentalObject.Upper_Jaw_UMesh.DisplayName());
                        }
                        else if (l)
                        {
                            return Resources.GetString("CT_ImportVM_MissingMesh", eDentalObject.Lower_Jaw_UMesh.DisplayName());
                        }
                        return Resources.GetString("CT_ImportVM_MissingMesh", eDentalObject.Vestibular_UMesh.DisplayName());
                    }));

        }

        #region ViewModelBase
        /// <summary>
        /// Runs the base initialization first, then forces both requirement flags from the current
        /// settings, which recomputes the dependent "need" properties.
        /// </summary>
        public override void AfterInitialization()
        {
            base.AfterInitialization();
            
            _needsUpperJaw.Set(SettingsManager.Instance.IsUpperJawToothDefined, enforce: true);
            _needsLowerJaw.Set(SettingsManager.Instance.IsLowerJawToothDefined, enforce: true);

        }

        /// <summary>
        /// Defaults come from DataManager and settings first, so files found in the working folder
        /// can override them below.
        /// </summary>
        public override async Task OnShowAsync()
        {
            await base.OnShowAsync();

            ScansType.Set(DataManager.Instance.FunctionalImpression ? EScansType.Impression : EScansType.Model, enforce: true);
            MeshesRegisteredTogether.Set(SettingsManager.Instance.ScansRegistered, enforce: true);
            
            // Checked upper first and lower second, so when both conditions are set the index ends
            // at 2.
            if (DataManager.Instance.GetConditionValue("antagonistupperjaw")) AntagonistIndex.Set(1, enforce: true);
            if (DataManager.Instance.GetConditionValue("antagonistlowerjaw")) AntagonistIndex.Set(2, enforce: true);
            
            string? size = SettingsManager.Instance.KeySize;
            BDKey.Set(size ?? Resources.GetString("NoBDKey"), false, true, true);
            ShowBDKeySetup.Set(SettingsManager.Instance.BDKeysCanBeUsed, enforce: true);

            // Set when any of the five files exists, even if its mesh was already in the scene or
            // info.xml did not deserialize. It decides SkipExpertInteraction at the end.
            bool hadContent = false;
            LTSFolder? folder = DataStorage.SceneFolder.Value;
            if (folder is not null)
            {
                // The folder name is localized, with "Working Folder" as the fallback when the
                // resource is missing.
                folder = await folder.TryGetFolderAsync(Resources.GetStringOrDefault("WorkingFolder", "Working Folder"));
                if (folder is not null)
                {
                    LTSFile? fUpper = await folder.TryGetFileAsync("upperjaw.stp");
                    LTSFile? fLower = await folder.TryGetFileAsync("lowerjaw.stp");
                    LTSFile? fVestibular = await folder.TryGetFileAsync("vestibular.stp");
                    LTSFile? fAllInOne = await folder.TryGetFileAsync("allinone.stp");
                    LTSFile? fInfo = await folder.TryGetFileAsync("info.xml");

                    if (fUpper is not null)
                    {
                        // Meshes already present are not reloaded, so repeated showings keep the
                        // existing data.
                        if (!eDentalObject.Upper_Jaw_UMesh.ExistsInSm())
                        {
                            await LoadMeshAsync(fUpper, eDentalObject.Upper_Jaw_UMesh, EDataManagerDataType.ScanFile_UpperJaw);
                        }
                        hadContent = true;
                    }
                    if (fLower is not null)
                    {
                        if (!eDentalObject.Lower_Jaw_UMesh.ExistsInSm())
                        {
                            await LoadMeshAsync(fLower, eDentalObject.Lower_Jaw_UMesh, EDataManagerDataType.ScanFile_LowerJaw);
                        }
                        hadContent = true;
                    }
                    if (fVestibular is not null)
                    {
                        if (!eDentalObject.Vestibular_UMesh.ExistsInSm())
                        {
                            // The vestibular and all-in-one meshes use a different LoadMeshAsync
                            // overload, and SetStatus is called only when it returns true.
                            if (await LoadMeshAsync(eDentalObject.Vestibular_UMesh, fVestibular)) SetStatus(false, eDentalObject.Vestibular_UMesh);
                        }
                        hadContent = true;
                    }
                    if (fAllInOne is not null)
                    {
                        if (!eDentalObject.AllInOne_UMesh.ExistsInSm())
                        {
                            if (await LoadMeshAsync(eDentalObject.AllInOne_UMesh, fAllInOne)) SetStatus(false, eDentalObject.AllInOne_UMesh);
                        }
                        hadContent = true;
                    }
                    if (fInfo is not null)
                    {
                        XMLDemoProject? content = await DataStorage.DeserializeXMLData<XMLDemoProject>(fInfo);
                        if (content is not null)
                        {
                            // info.xml values replace the defaults set at the start of
                            // OnShowAsync.
                            ScansType.Set(content.IsImpression ? EScansType.Impression : EScansType.Model, enforce: true);
                            MeshesRegisteredTogether.Set(SettingsManager.Instance.ScansRegistered, enforce: true);
                            if (string.IsNullOrEmpty(content.Antagonist))
                            {
                                AntagonistIndex.Set(0, enforce: true);
                            }
                            else 
                            {
                                // The comparison ignores case. An antagonist value other than
                                // none, upper or lower leaves AntagonistIndex unchanged.
                                switch(content.Antagonist.ToLowerInvariant())
                                {
                                    case "none":
                                        AntagonistIndex.Set(0, false, true, true);
                                        break;

                                    case "upper":
                                        AntagonistIndex.Set(1, false, true, true);
                                        break;

                                    case "lower":
                                        AntagonistIndex.Set(2, false, true, true);
                                        break;
                                }
                            }
                            BDKey.Set(string.IsNullOrEmpty(content.BDKey) ? Resources.GetString("NoBDKey") : content.BDKey, enforce: true);
                            // Runs after the settings-based assignment above, so the file's
                            // IsRegistered value is the one kept.
                            MeshesRegisteredTogether.Set(content.IsRegistered, false, true, true);
                        }
                        hadContent = true;
                    }
                }
            }
            SkipExpertInteraction.Set(hadContent, enforce: true);
        }

        /// <summary>
        /// Writes the results only when the base execution succeeds, and always returns the base
        /// result unchanged.
        /// </summary>
        protected override async Task<bool> ExecuteCoreAsync()
        {
            bool result = await base.ExecuteCoreAsync();
            if (result)
            {
                bool allInOne = AllInOne.Value;

                // An all-in-one mesh is treated as registered even when the user option is off.
                bool registeredTogether = (MeshesRegisteredTogether.Value) || allInOne; 
                
                if (registeredTogether)
                { 
                    StateMachine.Instance.AddAttribute("meshesregisteredtogether");
                }
                else
                {
                    StateMachine.Instance.RemoveAttribute("meshesregisteredtogether");
                }

                DataManager.Instance.FunctionalImpression = (ScansType.Value == EScansType.Impression) || allInOne;

                // A missing jaw overrides the chosen antagonist. With both jaws missing the index
                // ends at 2, and an all-in-one mesh then forces 0 over either.
                if (!UpperJaw.Value) AntagonistIndex.Set(1, enforce: true);
                if (!LowerJaw.Value) AntagonistIndex.Set(2, enforce: true);
                if (allInOne) AntagonistIndex.Set(0, enforce: true);

                switch (AntagonistIndex.Value)
                {
                    case 1:
                        DataManager.Instance.SetConditionField("antagonistupperjaw", true);
                        DataManager.Instance.ResetConditionField("antagonistlowerjaw");
                        // Without a vestibular mesh, the antagonist jaw mesh is copied into the
                        // vestibular slot.
                        if(Vestibular.Value == false)
                        {
                            VisLib.Core.Tools.Copy(new[] { eDentalObject.Upper_Jaw_UMesh }, new[] { eDentalObject.Vestibular_UMesh }, false);
                        }
                        break;
                    case 2:
                        DataManager.Instance.ResetConditionField("antagonistupperjaw");
                        DataManager.Instance.SetConditionField("antagonistlowerjaw", true);
                        if (Vestibular.Value == false)
                        {
                            VisLib.Core.Tools.Copy(new[] { eDentalObject.Lower_Jaw_UMesh }, new[] { eDentalObject.Vestibular_UMesh }, false);
                        }
                        break;
                    default:
                        DataManager.Instance.ResetConditionField("antagonistupperjaw");
                        DataManager.Instance.ResetConditionField("antagonistlowerjaw");
                        break;
                }
                
                // Settings are written only when the setup was shown. The localized "NoBDKey" text
                // is stored as an empty string, reversing the mapping made in OnShowAsync.
                if(ShowBDKeySetup.Value)
                {
                    string size = BDKey.Value;
                    SettingsManager.Instance.KeySize = size.Equals(Resources.GetString("NoBDKey")) ? string.Empty : size;
                }
            }
            return result;
        }
        #endregion

    }
}

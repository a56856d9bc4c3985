/*
 * Checks whether a project's tooth treatments can move from one work type configuration to
 * another, and then carries out the move. CheckIfExchangeIsPossible loads the teeth under the
 * source configuration and runs every treatment through the worktype, material and parameter
 * checks. It collects log entries in an ExchangeResult, and the same pass fills static sets of
 * fields to drop or reset. ApplyChanges then copies treatments tooth by tooth into a target model,
 * consulting those sets, and saves the file under the target configuration. The sets are static
 * and are refilled only by a check, so ApplyChanges acts on whichever check ran last.
 */
using CommunityToolkit.WinUI;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.Portal;
using Dental.Utils.WorkTypes.Json;
using System.Text;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;

namespace Dental.Utils.Core
{
    public static class WorkTypeConfigExchanger
    {
        #region Fields
        /// <summary>
        /// Holds the boolean fields the last check marked for dropping. CopyBooleanParameters
        /// matches them by ShortName only, so one entry drops that field from every treatment on
        /// every tooth.
        /// </summary>
        private static readonly HashSet<DentalBooleanField> _booleanFieldsToRemove = new HashSet<DentalBooleanField>();
        private static readonly HashSet<DentalTextField> _textFieldsToRemove = new HashSet<DentalTextField>();
        /// <summary>
        /// Holds the numeric fields missing from the target for their worktype and material. On
        /// copy, any field with the same ShortName is left out.
        /// </summary>
        private static readonly HashSet<DentalNumericField> _numericFieldsToRemove = new HashSet<DentalNumericField>();
        /// <summary>
        /// Holds the numeric fields whose value lies outside the target material's range. On copy
        /// they are rebuilt from the target definition instead of keeping their value.
        /// </summary>
        private static readonly HashSet<DentalNumericField> _numericFieldsToReset = new HashSet<DentalNumericField>();
        /// <summary>
        /// Holds the log of the current check. Each check makes a fresh instance, so an
        /// ExchangeResult handed out earlier as Data is not altered by later checks.
        /// </summary>
        private static ExchangeResult _result = new ExchangeResult();
        #endregion

        #region Methods - Public
        /// <summary>
        /// Returns Success without setting Data when both configurations share an Id. It does the
        /// same after switching and saving a file that has no teeth, since nothing needs checking
        /// then. Otherwise it loads the teeth under the source configuration. A load failure or any
        /// exception gives ClientError with a message. A finished check gives ClientError if the
        /// log has errors and Success if not, and both carry the ExchangeResult as Data.
        /// </summary>
        public static async Task<PortalResult<ExchangeResult>> CheckIfExchangeIsPossible(ProjectFile file, Configuration sourceWorktypeDefinition, Configuration targetWorktypeDefinition, IToothViewModel toothViewModel)
        {
            // Starts as Success, which the early returns hand back unchanged.
            var result = new PortalResult<ExchangeResult>();
            result.ServerResult = EResult.Success;

            try
            {
                // This is read before the Id comparison, so the folder is resolved even on the
                // early return.
                var folder = file.LazyFolder.Value;
                if (sourceWorktypeDefinition.Id.Equals(targetWorktypeDefinition.Id))
                {
                    return result;
                }

                if (!file.HasTeethApplied())
                {
                    // File hat noch keine Zähne => einfach Wechsel der Konfiguration in Projektdatei, kein weiterer Check notwendig
                    file.WorkTypeDefinition.Set(targetWorktypeDefinition.Id);

                    // Dateien persistieren
                    await ProjectFile.PerformIOAsync(async sf =>
                    {
                        // sf is the save step that PerformIOAsync passes in; the project is
                        // written with the target configuration.
                        return await sf(file, folder, targetWorktypeDefinition, true);
                    });

                    return result;
                }

                // Laden der SourceKonfiguration in das ToothViewModel
                var taskResult = await file.LoadTeethViewModelAsync(toothViewModel, sourceWorktypeDefinition);
                if (taskResult.Success)
                {
                    // The log and the sets are reset only here, after a successful load, so the
                    // sets ApplyChanges reads later come from this run. A failed load leaves the
                    // sets from the previous check in place.
                    _result = new ExchangeResult();
                    _booleanFieldsToRemove.Clear();
                    _textFieldsToRemove.Clear();
                    _numericFieldsToRemove.Clear();
                    _numericFieldsToReset.Clear();
                    // Tests against the target definition while the view model holds the source
                    // data.
                    TestWorkTypeExchange(toothViewModel, targetWorktypeDefinition);
                    _result.SourceDefinition = sourceWorktypeDefinition;
                    _result.TargetDefinition = targetWorktypeDefinition;
                    // Only a missing worktype or material logs Errors. Parameter problems are
                    // warnings, so they never make the exchange impossible.
                    if (_result.HasErrors)
                    {
                        result.ServerResult = EResult.ClientError;
                        result.Message = Resources.GetString("Info_WorkTypeExchange_NotPossible");
                        result.Data = _result;
                    }
                    else
                    {
                        result.ServerResult = EResult.Success;
                        result.Message = Resources.GetString("Info_WorkTypeExchange_Possible");
                        result.Data = _result;
                    }
                }
                else
                {
                    result.ServerResult = EResult.ClientError;
                    result.Message = $"{Resources.GetString("Info_WorkTypeExchange_NotPossible")}: {taskResult.Message}";
                    return result;
                }
            }
            catch (Exception ex)
            {
                result.ServerResult = EResult.ClientError;
                // The full exception text, stack trace included, becomes the message.
                result.Message = ex.ToString();
                return result;
            }
            return result;
        }

        /// <summary>
        /// Runs every check on each treatment of each tooth. Entries are deduplicated by kind and
        /// Id, so a worktype missing on ten teeth logs one error.
        /// </summary>
        private static void TestWorkTypeExchange(IToothViewModel viewmodel, Configuration definition)
        {
            foreach (var tooth in viewmodel.GetAll())
            {
                foreach (var treatment in tooth.Treatments)
                {
                    CheckWorktypes(definition, treatment);
                    CheckMaterials(definition, treatment);
                    CheckTextParameters(definition, treatment);
                    CheckBooleanParameters(definition, treatment);
                    CheckNumericParameters(definition, treatment);
                }
            }
        }

        /// <summary>
        /// Looks up the treatment's worktype by ShortName in the target. No match is an error. A
        /// match under a different Id is only a warning, since CopyTreatments also resolves by
        /// ShortName.
        /// </summary>
        private static void CheckWorktypes(Configuration targetDefinition, Treatment treatment)
        {
            // Prüfen ob es die Arbeitsart auf dem Zielsystem gibt...
            var workType = targetDefinition.GetWorkTypes().FirstOrDefault(x => x.ShortName == treatment.WorkType.ShortName);
            if (workType == null)
            {
                if (!_result.Log.Any(o => o.Type == ExchangeCheckItem.EExchangeResultType.Errors && o.TreatmentType == ExchangeCheckItem.ETreatmentType.Worktype && o.ID == treatment.WorkType.Id))
                {
                    _result.Log.Add(new ExchangeCheckItem()
                    {
                        TreatmentType = ExchangeCheckItem.ETreatmentType.Worktype,
                        Type = ExchangeCheckItem.EExchangeResultType.Errors,
                        Message = Resources.GetString("Error_WorkTypeNotFoundInTarget", treatment.WorkType.DisplayNameMUL),
                        ID = treatment.WorkType.Id,
                    });
                }
            }
            else if (treatment.WorkType.Id != workType.Id)
            {
                if (!_result.Log.Any(o => o.Type == ExchangeCheckItem.EExchangeResultType.Warning && o.TreatmentType == ExchangeCheckItem.ETreatmentType.Worktype && o.ID == treatment.WorkType.Id))
                {
                    _result.Log.Add(new ExchangeCheckItem()
                    {
                        ID = treatment.WorkType.Id,
                        Type = ExchangeCheckItem.EExchangeResultType.Warning,
                        TreatmentType = ExchangeCheckItem.ETreatmentType.Worktype,
                        Message = Resources.GetString("Warning_WorkTypeIdsNoMatch", treatment.WorkType.DisplayNameMUL),
                    });
                }
            }
        }

        /// <summary>
        /// Uses the same ShortName lookup and outcomes as CheckWorktypes, applied to the
        /// treatment's material.
        /// </summary>
        private static void CheckMaterials(Configuration targetDefinition, Treatment treatment)
        {
            // Prüfen ob es das Material auf dem Zielsystem gibt...
            var material = targetDefinition.GetMaterials().FirstOrDefault(x => x.ShortName == treatment.Material.ShortName);
            if (material == null)
            {
                if (!_result.Log.Any(o => o.Type == ExchangeCheckItem.EExchangeResultType.Errors && o.TreatmentType == ExchangeCheckItem.ETreatmentType.Material && o.ID == treatment.Material.Id))
                {
                    _result.Log.Add(new ExchangeCheckItem()
                    {
                        ID = treatment.Material.Id,
                        TreatmentType = ExchangeCheckItem.ETreatmentType.Material,
                        Type = ExchangeCheckItem.EExchangeResultType.Errors,
                        Message = Resources.GetString("Error_MaterialNotFoundInTarget", treatment.Material.DisplayNameMUL),
                    });
                }
            }
            else if (treatment.Material.Id != material.Id)
            {
                if (!_result.Log.Any(o => o.Type == ExchangeCheckItem.EExchangeResultType.Warning && o.TreatmentType == ExchangeCheckItem.ETreatmentType.Material && o.ID == treatment.Material.Id))
                {
                    _result.Log.Add(new ExchangeCheckItem()
                    {
                        ID = treatment.Material.Id,
                        TreatmentType = ExchangeCheckItem.ETreatmentType.Material,
                        Type = ExchangeCheckItem.EExchangeResultType.Warning,
                        Message = Resources.GetString("Warning_MaterialIdsNoMatch", treatment.Material.DisplayNameMUL),
                    });
                }
            }
        }

        /// <summary>
        /// A text field missing from the target worktype, across all overrides, is logged once per
        /// Id and marked for dropping. If the worktype itself is missing, the field is skipped
        /// here, because CheckWorktypes has already logged an error for it.
        /// </summary>
        private static void CheckTextParameters(Configuration definition, Treatment treatment)
        {
            foreach (var textField in treatment.TextParameters)
            {
                // Workschritt von Target definition ermitteln...
                var worktype = definition.GetWorkTypes().FirstOrDefault(x => x.ShortName == treatment.WorkType.ShortName);
                if (worktype is not null)
                {
                    // Prüfen auf jeden vorhandenen Parameter, wenn keiner vorhanden ist...
                    var teststep = worktype.GetTextFieldsAssociated(EOverrideFilter.All, null, null).FirstOrDefault(x => x.ShortName == textField.ShortName);
                    if (teststep == null)
                    {
                        // Ist dieser schließlich in der neuen Konfiguration nicht vorhanden soll das einen Warnhinweis geben und entfernt werden
                        if (!_result.Log.Any(o => o.TreatmentType == ExchangeCheckItem.ETreatmentType.TextParameter && o.Type == ExchangeCheckItem.EExchangeResultType.Warning && o.ID == textField.Id))
                        {
                            _result.Log.Add(new ExchangeCheckItem()
                            {
                                ID = textField.Id,
                                TreatmentType = ExchangeCheckItem.ETreatmentType.TextParameter,
                                Type = ExchangeCheckItem.EExchangeResultType.Warning,
                                Message = Resources.GetString("Warning_TextFieldNotFoundOnTarget", textField.DisplayName, worktype.DisplayNameMUL),
                            });
                        }
                        // Zu entfernendes Element merken
                        if (!_textFieldsToRemove.Any(x => x.Id == textField.Id)) _textFieldsToRemove.Add(textField);
                    }
                }
            }
        }

        /// <summary>
        /// Works like CheckTextParameters for boolean fields, except that the drop set is
        /// deduplicated by ShortName rather than by Id.
        /// </summary>
        private static void CheckBooleanParameters(Configuration targetDefinition, Treatment treatment)
        {
            foreach (var booleanField in treatment.BooleanParameters)
            {
                // Workschritt von Target definition ermitteln...
                var worktype = targetDefinition.GetWorkTypes().FirstOrDefault(x => x.ShortName == treatment.WorkType.ShortName);
                if (worktype is not null)
                {
                    // Prüfen auf jeden vorhandenen Parameter, wenn keiner vorhanden ist...
                    var teststep = worktype.GetBooleanFieldsAssociated(EOverrideFilter.All, null, null).FirstOrDefault(x => x.ShortName == booleanField.ShortName);
                    if (teststep == null)
                    {
                        // Ist dieser schließlich in der neuen Konfiguration nicht vorhanden soll das einen Warnhinweis geben und entfernt werden
                        if (!_result.Log.Any(o => o.TreatmentType == ExchangeCheckItem.ETreatmentType.BooleanParameter && o.Type == ExchangeCheckItem.EExchangeResultType.Warning && o.ID == booleanField.Id))
                        {
                            _result.Log.Add(new ExchangeCheckItem()
                            {
                                ID = booleanField.Id,
                                TreatmentType = ExchangeCheckItem.ETreatmentType.BooleanParameter,
                                Type = ExchangeCheckItem.EExchangeResultType.Warning,
                                Message = Resources.GetString("Warning_BooleanFieldNotFOundOnTarget", booleanField.DisplayName, worktype.DisplayNameMUL),
                            });
                        }
                        // Zu entfernendes Element merken
                        if (!_booleanFieldsToRemove.Any(x => x.ShortName == booleanField.ShortName)) _booleanFieldsToRemove.Add(booleanField);
                    }
                }
            }
        }

        /// <summary>
        /// Numeric fields depend on both worktype and material, so the lookup passes the target
        /// material and is skipped when either one is missing. A missing field is logged and marked
        /// for removal, and a field that is present is range checked.
        /// </summary>
        private static void CheckNumericParameters(Configuration definition, Treatment treatment)
        {
            foreach (var numericField in treatment.NumericParameters)
            {
                // Workschritt von Target definition ermitteln...
                var worktype = definition.GetWorkTypes().FirstOrDefault(x => x.ShortName == treatment.WorkType.ShortName);

                // Materialbehandlung von Target definition ermitteln...
                var material = definition.GetMaterials().FirstOrDefault(x => x.ShortName == treatment.Material.ShortName);

                if (worktype is not null && material is not null)
                {
                    // Prüfen auf jeden vorhandenen Parameter, wenn keiner vorhanden ist...
                    var teststep = worktype.GetNumericFieldsAssociated(EOverrideFilter.All, material).FirstOrDefault(x => x.ShortName == numericField.ShortName);
                    if (teststep == null)
                    {
                        // Ist dieser schließlich in der neuen Konfiguration nicht vorhanden soll das einen Warnhinweis geben und entfernt werden
                        if (!_result.Log.Any(o => o.Type == ExchangeCheckItem.EExchangeResultType.Warning && o.TreatmentType == ExchangeCheckItem.ETreatmentType.NumericParameter && o.ID == numericField.Id))
                        {
                            _result.Log.Add(new ExchangeCheckItem()
                            {
                                ID = numericField.Id,
                                Type = ExchangeCheckItem.EExchangeResultType.Warning,
                                TreatmentType = ExchangeCheckItem.ETreatmentType.NumericParameter,
                                Message = Resources.GetString("Warning_NumericFieldNotFoundOnTarget", numericField.DisplayName, worktype.DisplayNameMUL, material.DisplayNameMUL),
                            });
                        }
                        // Zu entfernendes Element merken
                        if (!_numericFieldsToRemove.Any(x => x.ShortName == numericField.ShortName)) _numericFieldsToRemove.Add(numericField);
                    }
                    // Prüfen ob der gesetzte Wert innerhalb der neuen Konfiguration noch gültig ist..
                    else
                    {
                        // Both sides are nullable, so a comparison with a null value is false and
                        // a field without a value is never flagged. Example: a value of 12 with a
                        // target MaterialMaxValue of 10 is above the maximum, so it logs a warning
                        // and is marked for reset. With no maximum set, only the minimum is
                        // tested.
                        if ((numericField.DefaultValue < teststep.MaterialMinValue && teststep.MaterialMinValue.HasValue)
                            || (numericField.DefaultValue > teststep.MaterialMaxValue && teststep.MaterialMaxValue.HasValue))
                        {
                            if (!_result.Log.Any(o => o.Type == ExchangeCheckItem.EExchangeResultType.Warning && o.TreatmentType == ExchangeCheckItem.ETreatmentType.NumericParameter && o.ID == numericField.Id))
                            {
                                _result.Log.Add(new ExchangeCheckItem()
                                {
                                    ID = numericField.Id,
                                    TreatmentType = ExchangeCheckItem.ETreatmentType.NumericParameter,
                                    Type = ExchangeCheckItem.EExchangeResultType.Warning,
                                    Message = Resources.GetString("Warning_NumericFieldValueOutOfRangeOfTarget", numericField.DefaultValue, numericField.DisplayName, worktype.DisplayNameMUL, material.DisplayNameMUL),
                                });
                            }
                            // Zu setzendes Element merken
                            if (!_numericFieldsToReset.Any(x => x.ShortName == numericField.ShortName)) _numericFieldsToReset.Add(numericField);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refuses to run when testResult has errors. Beyond that, testResult plays no part, and
        /// the drop and reset sets come from the last check run. A source tooth with no target
        /// tooth of the same Number is skipped. An exception gives ClientError with only the
        /// exception message.
        /// </summary>
        public static async Task<PortalResult> ApplyChanges(
            ProjectFile projectFile,
            IToothViewModel sourceToothModel,
            IToothViewModel targetToothModel,
            Configuration targetDefinition,
            ExchangeResult testResult)
        {
            var result = new PortalResult();
            result.ServerResult = EResult.Success;

            try
            {
                if (testResult.HasErrors)
                {
                    result.ServerResult = EResult.ClientError;
                    result.Message = Resources.GetString("Error_WorkTypeExchange_TestNegative");
                    return result;
                }

                // Übertragung der Behandlungen vom Source ToothViewmodell in das Target ToothViewModel
                await ProjectFile.PerformIOAsync(async sf =>
                {
                    // Treatments and connector settings are carried across by tooth Number.
                    foreach (var teeth in sourceToothModel.GetAll())
                    {
                        var targetTooth = targetToothModel.GetToothByNumber(teeth.Number);
                        if (targetTooth is not null)
                        {
                            CopyTreatments(teeth, targetTooth, targetDefinition);
                            targetTooth.IsConnectorSet = teeth.IsConnectorSet;
                            targetTooth.ConnectorColor = teeth.ConnectorColor;
                            targetTooth.ConnectorOpacity = teeth.ConnectorOpacity;
                        }
                    }

                    // The definition Id is set and the tooth model applied before sf runs, so the
                    // saved file reflects the target configuration and the copied teeth.
                    projectFile.WorkTypeDefinition.Set(targetDefinition.Id);
                    await projectFile.ApplyToothModelAsync(targetToothModel);

                    // Dateien persistieren
                    var folder = projectFile.LazyFolder.Value;
                    await sf(projectFile, folder, targetDefinition, true);
                });
                result.Message = Resources.GetString("Info_WorkTypeConfigExchange_SuccessFull", projectFile.Name.Value, targetDefinition.DisplayName.Value);
            }
            catch (Exception ex)
            {
                result.ServerResult = EResult.ClientError;
                result.Message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Rebuilds each treatment against the target configuration, resolving worktype and
        /// material by ShortName. Parameters are copied before the treatment is added, and the
        /// numeric copy needs WorkType and Material already set so it can rebuild reset fields.
        /// </summary>
        private static void CopyTreatments(Tooth sourceTooth, Tooth targetTooth, Configuration targetConfiguration)
        {
            foreach (var treatment in sourceTooth.Treatments)
            {
                var targetTreatment = new Treatment()
                {
                    WorkType = targetConfiguration.GetWorkTypes().FirstOrDefault(x => x.ShortName == treatment.WorkType.ShortName),
                    Material = targetConfiguration.GetMaterials().FirstOrDefault(x => x.ShortName == treatment.Material.ShortName),
                };

                CopyBooleanParameters(treatment, targetTreatment);
                CopyTextParameters(treatment, targetTreatment);
                CopyNumericParameters(treatment, targetTreatment);

                if (targetTreatment is not null)
                {
                    targetTooth.AddTreatment(targetTreatment);
                }
            }
        }

        /// <summary>
        /// Copies each boolean field with its value, unless a field with that ShortName is in the
        /// drop set.
        /// </summary>
        private static void CopyBooleanParameters(Treatment source, Treatment target)
        {
            foreach (var field in source.BooleanParameters)
            {
                if (!_booleanFieldsToRemove.Any(x => x.ShortName == field.ShortName))
                    target.BooleanParameters.Add(new DentalBooleanField(field, field.DefaultValue));
            }
        }

        /// <summary>
        /// Works like CopyBooleanParameters for text fields. The drop set was filled by Id, but
        /// matching here is by ShortName.
        /// </summary>
        private static void CopyTextParameters(Treatment source, Treatment target)
        {
            foreach (var field in source.TextParameters)
            {
                if (!_textFieldsToRemove.Any(x => x.ShortName == field.ShortName))
                    target.TextParameters.Add(new DentalTextField(field, field.DefaultValue));
            }
        }

        /// <summary>
        /// Numeric fields are copied with their current value. DefaultValue.Value throws
        /// InvalidOperationException if a field has no value. A field marked for reset is built
        /// from the target work type and material instead, so it takes the target's default value.
        /// </summary>
        private static void CopyNumericParameters(Treatment source, Treatment target)
        {
            foreach (var field in source.NumericParameters)
            {
                // Dropping is tested before resetting, so a ShortName that is in both sets is
                // dropped.
                if (!_numericFieldsToRemove.Any(x => x.ShortName == field.ShortName))
                    target.NumericParameters.Add(_numericFieldsToReset.Any(x => x.ShortName == field.ShortName)
                        ? new DentalNumericField(target.WorkType.GetNumericFieldsAssociated(EOverrideFilter.All, target.Material).First(x => x.ShortName == field.ShortName))
                        : new DentalNumericField(field, field.DefaultValue.Value));
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds the outcome of one check. HasErrors and HasWarnings scan Log on each read, so they
    /// also count entries added after construction.
    /// </summary>
    public class ExchangeResult : PropertyChangedBase
    {
        #region Properties
        public bool HasErrors => Log.Any(o => o.Type == ExchangeCheckItem.EExchangeResultType.Errors);
        public bool HasWarnings => Log.Any(o => o.Type == ExchangeCheckItem.EExchangeResultType.Warning);
        public List<ExchangeCheckItem> Log { get; } = new List<ExchangeCheckItem>();
        public Configuration SourceDefinition { get; set; }
        public Configuration TargetDefinition { get; set; }
        #endregion

    }

    /// <summary>
    /// One log entry. ID holds the Id of the source worktype, material or field, and together with
    /// Type and TreatmentType it marks duplicates during a check.
    /// </summary>
    public class ExchangeCheckItem
    {
        /// <summary>
        /// The checks in WorkTypeConfigExchanger set only Warning and Errors.
        /// </summary>
        public enum EExchangeResultType { Success, Warning, Errors, Infos }
        public enum ETreatmentType { Worktype, Material, TextParameter, BooleanParameter, NumericParameter }

        #region Props
        public EExchangeResultType Type { get; set; }
        public Guid ID { get; set; }
        public string Message { get; set; }
        public ETreatmentType TreatmentType { get; set; }
        #endregion
    }
}

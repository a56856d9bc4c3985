/*
 * Holds one dental project as a set of observable properties, the project JSON file and its
 * sidecar files. Most display flags are derived from other properties through auto-compute or
 * chain callbacks set up in the constructor. Work objects are built from a tooth model or loaded
 * back into one, and every tooth, jaw or both-jaws group keeps its own treatment list. Saving,
 * loading and folder creation go through static helpers, and callers are meant to reach them
 * through PerformIOAsync, which runs each operation on one static dispatcher shared by every
 * project. Associated files sit in a locked list, and each change to that list recomputes the
 * order state and the thumbnail.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Library;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.Library.FileFilter;
using Utils.Logic;
using Utils.Logic.Models;
using Dental.Utils.Core.Dispatching;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.Models;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.SearchHost;
using Dental.Utils.Portal;
using Dental.Utils.Popups;
using Dental.Utils.WorkTypes.Json;
using Newtonsoft.Json;

namespace Dental.Utils.Core
{
	public class ProjectFile : PropertyChangedBase, IDirectSearchable
	{
		#region Serialization

		#region JSON fields

		/// <summary>
		/// Static hook shared by all projects; the Id property's change handler calls it with the
		/// previous and the new Id, and it does nothing while unset.
		/// </summary>
		[JsonIgnore]
		public static Action<Guid, Guid> FixNotifications;

		/// <summary>
		/// Static switch read by SaveAsync: when true, no busy message region is opened around the
		/// save.
		/// </summary>
		public static bool NoScreen;

		[JsonProperty]
		public readonly UIPropertyS<EProjectSource> ProjectSource;

		// Project source owner
		public readonly UIPropertyS<Guid> CurrentUser;

		// if data was already uploaded to the server
		[JsonProperty]
		public readonly UIPropertyS<bool> Archived;

		[JsonProperty]
		public readonly UIPropertyN<DateTime> Created;

		[JsonProperty]
		public readonly UIPropertyS<Guid> WorkTypeDefinition;

		[JsonProperty] public readonly JsonTextField AntagonistType = new();
		[JsonProperty] public readonly JsonTextField JawMotion = new();

		[JsonProperty]
		public readonly CompatibleObservableCollection<JsonWorkObject> WorkObjects = new CompatibleObservableCollection<JsonWorkObject>(null);

		[JsonProperty]
		public readonly CompatibleObservableCollection<JsonConstructionFile> ConstructionFileList = new CompatibleObservableCollection<JsonConstructionFile>(null);

		[JsonProperty]
		public readonly CompatibleObservableCollection<JsonBulkData> BulkDataList = new CompatibleObservableCollection<JsonBulkData>(null);

		[JsonProperty]
		public readonly UIPropertyC<string> Name;

		[JsonProperty]
		public readonly UIPropertyC<string> InternalProjectName;

		[JsonProperty]
		public readonly UIPropertyC<string> Description;

		[JsonProperty]
		public readonly UIPropertyN<DateTime> Modified;

		[JsonProperty]
		public readonly UIPropertyN<DateTime> Deleted;

		[JsonProperty]
		public readonly UIPropertyS<bool> IsMultiDie;

		[JsonProperty]
		public readonly UIPropertyS<Guid> Id;

		[JsonProperty]
		public readonly UIPropertyS<Guid> LocalId;

		[JsonProperty]
		public readonly UIPropertyN<Guid> ScannerId;

		[JsonProperty]
		public readonly Property<string> ColorScheme;

		[JsonProperty]
		public readonly Property<string> ToothColor;

		[JsonProperty]
		public readonly UIPropertyS<bool> DownloadPending;

		#region Not JSON fields

		[JsonIgnore]
		public readonly UIPropertyS<bool> IsDeleted;

		[JsonIgnore]
		public readonly UIPropertyS<bool> IsArchivedAndNotDeleted;

		[JsonIgnore]
		public readonly UIPropertyS<bool> IsReadOnly;

		[JsonIgnore]
		public readonly Property<bool> Is3ShapeCase;

		[JsonIgnore]
		public readonly UIPropertyS<bool> IsUploaded;

		[JsonIgnore]
		public readonly UIPropertyS<bool> IsNewVersionAvailable;

		[JsonIgnore]
		public readonly UIPropertyS<bool> ShowIsNewVersionAvailable;

		[JsonIgnore]
		public readonly UIPropertyC<LocalDataExtension> LocalData;

		[JsonIgnore]
		public readonly UIPropertyC<PrivateContact> Client;

		[JsonIgnore]
		public readonly UIPropertyC<string> BitmapFilePath;

		[JsonIgnore]
		public readonly UIPropertyC<LTSFolder> LazyFolder;

		[JsonIgnore]
		public readonly AsyncUIPropertyC<LTSFile> LazyFile;

		[JsonIgnore]
		public readonly UIPropertyC<OrderStepDataModel> OrderState;

		[JsonIgnore]
		public readonly Property<bool> HasScanOrDesignData;

		[JsonIgnore]
		public readonly UIPropertyC<string> OrderStateIconPath;

		[JsonIgnore]
		public readonly UIPropertyC<string> OrderStateText;

		[JsonIgnore]
		public readonly UIPropertyS<bool> OrderStateInfoVisibility;

		[JsonIgnore]
		public readonly UIPropertyS<bool> IsTransferCompleted;

		[JsonIgnore]
		public readonly UIPropertyS<float> TransferPercent;

		[JsonIgnore]
		public readonly UIPropertyC<string> TransferMessage;

		[JsonIgnore]
		public readonly UIPropertyN<Guid> Sender;

		[JsonIgnore]
		public readonly UIPropertyS<bool> IsOwner;

		[JsonIgnore]
		public readonly UIPropertyS<EDentalProjectTimeStampStatus> TimeStampStatus;

		/// <summary>
		/// Set only by SetProjectState; true when the only associated files found are ones opened
		/// by the listed external applications.
		/// </summary>
		[JsonIgnore]
		public readonly Property<bool> IsHidden = new Property<bool>(null);

		#endregion

		#endregion

		#endregion

		#region Construction

		[JsonConstructor]
		public ProjectFile()
		{
			// The validator from Extensions.UINotNullString is applied to BitmapFilePath;
			// LoadThumbnail treats both null and empty as not loaded yet.
			BitmapFilePath = new UIPropertyC<string>(UID("BitmapFilePath"), Extensions.UINotNullString(), false);
			LazyFolder = new UIPropertyC<LTSFolder>(UID("LazyFolder"), null, false);
			// OnLazyFileChangedAsync runs on every change of LazyFile and sets LazyFolder to the
			// file's parent folder, so code that writes sidecar files next to the project file can
			// read LazyFolder right after LazyFile is set.
			LazyFile = new AsyncUIPropertyC<LTSFile>(UID("LazyFile"), new AsyncUIPropertyCA<LTSFile>(OnLazyFileChangedAsync, null, null, null, false, null), false);
			// Links LazyFolder to LazyFile, so the folder is handled as a property that depends on
			// the file.
			Extensions.AddLinkedProperty<LTSFile>(LazyFile, LazyFolder);
			CurrentUser = new UIPropertyS<Guid>(UID("CurrentUser"), null);
			Archived = new UIPropertyS<bool>(UID("Archived"), null);
			// Created and Modified start at the construction time; JSON deserialization overwrites
			// them with the stored values.
			Created = new UIPropertyN<DateTime>(UID("Created"), new UIPropertyCA<DateTime?>(null, DateTime.Now, null, null));
			WorkTypeDefinition = new UIPropertyS<Guid>(UID("WorkTypeDefinition"), new UIPropertyCA<Guid>(null, Guid.Empty, null, null));

			// One validator instance shared by Name and Description: it turns a null assignment
			// into an empty string, and empty is also the default.
			UIPropertyCA<string> notNullString = new UIPropertyCA<string>((value, self) => value ?? string.Empty, string.Empty, null, null);
			Name = new UIPropertyC<string>(UID("Name"), notNullString, false);
			InternalProjectName = new UIPropertyC<string>(UID("InternalProjectName"), null, false);
			Description = new UIPropertyC<string>(UID("Description"), notNullString, false);
			Modified = new UIPropertyN<DateTime>(UID("Modified"), new UIPropertyCA<DateTime?>(null, DateTime.Now, null, null));
			Deleted = new UIPropertyN<DateTime>(UID("Deleted"), null);
			IsMultiDie = new UIPropertyS<bool>(UID("IsMultiDie"), null);
			ScannerId = new UIPropertyN<Guid>(UID("ScannerId"), null);
			OrderState = new UIPropertyC<OrderStepDataModel>(UID("OrderState"), null, false);
			HasScanOrDesignData = new Property<bool>(null);
			ProjectSource = new UIPropertyS<EProjectSource>(UID("ProjectSource"), null);

			// Shows the order state unless its name is "None"; with no OrderState at all the
			// comparison is null != "None", so it is true while the icon and text below still
			// compute to null.
			OrderStateInfoVisibility = new UIPropertyS<bool>(UID("OrderStateInfoVisibility"),
				UIAutoCompute.Get<bool, OrderStepDataModel>(OrderState, state => state?.Name.Value != "None"));
			// The icon resource key is "Ico_OrderStatus_" followed by the step name, e.g. a step
			// named Scanned looks up "Ico_OrderStatus_Scanned".
			OrderStateIconPath = new UIPropertyC<string>(UID("OrderStateIconPath"),
				UIAutoCompute.Get<string, bool, OrderStepDataModel>(OrderStateInfoVisibility, OrderState,
					(show, state) => !show || state == null ? null : Resources.GetResourceInUIThread("Ico_OrderStatus_" + state.Name.Value)), false);
			// The text is looked up under "GroupsProjectStatus_" plus the step name; when no such
			// string exists, the raw step name is shown.
			OrderStateText = new UIPropertyC<string>(UID("OrderStateText"),
				UIAutoCompute.Get<string, bool, OrderStepDataModel>(OrderStateInfoVisibility, OrderState,
					(show, state) => !show || state == null ? null : Resources.GetStringOrDefault("GroupsProjectStatus_" + state.Name.Value, state.Name.Value)), false);

			ColorScheme = new Property<string>(null);
			ToothColor = new Property<string>(null);

			// Every new instance gets a fresh LocalId; it is marked as the key and as not copied,
			// and GetHashCode is built on it.
			LocalId = new UIPropertyS<Guid>(UID("LocalId"), new UIPropertyCA<Guid>(null, Guid.NewGuid(), null, null)) { Uncopyable = true, Key = true };
			// Change handler of Id: it reads and resets the previous value and reports the old and
			// new Id through FixNotifications, e.g. when UnbindFromServer assigns a new Guid.
			Id = new UIPropertyS<Guid>(UID("Id"), new UIPropertyCA<Guid>((enforce, code, self) =>
			{
				Guid previousId = self.GetAndResetPrevious();
				Guid currentId = self.ReadonlyValue;
				FixNotifications?.Invoke(previousId, currentId);
			}, null, Guid.NewGuid(), null, null));

			// A fresh project starts with a transfer that is finished at 0 percent with an empty
			// message, so IsTransferCompleted reads true and TransferPercent reads 0 before any
			// transfer has run.
			TransferProgress initialTransfer = new TransferProgress();
			initialTransfer.IsFinished.Set(true, enforce: true);
			initialTransfer.PercentComplete.Set(0f, enforce: true);
			initialTransfer.CustomProgressMessage.Set(string.Empty, enforce: true);
			LocalDataExtension initialLocalData = new LocalDataExtension();
			initialLocalData.TransferProgressData.Set(initialTransfer, enforce: true);
			// ValidateLocalData replaces a null LocalData with an empty extension, which lets
			// later code read LocalData.Value without a null check.
			LocalData = new UIPropertyC<LocalDataExtension>(UID("LocalData"), new UIPropertyCA<LocalDataExtension>(ValidateLocalData, initialLocalData, null, null), false);

			DownloadPending = new UIPropertyS<bool>(UID("DownloadPending"), null);
			// These properties are computed through chain callbacks that walk LocalData, then
			// ShareInfo or TransferProgressData, then the final field; each getter returns a fixed
			// default when a link in that path is null.
			IsUploaded = new UIPropertyS<bool>(UID("IsUploaded"), UITypeSafeChain.Get<ShareInfo, bool>(GetShareInfo, shareInfo => shareInfo != null));
			IsNewVersionAvailable = new UIPropertyS<bool>(UID("IsNewVersionAvailable"), UITypeSafeChain.Get<bool>(GetIsNewVersionAvailable));
			IsTransferCompleted = new UIPropertyS<bool>(UID("IsTransferCompleted"), UITypeSafeChain.Get<bool>(GetIsTransferCompleted));
			// The new-version hint is shown only when a newer version exists and no transfer or
			// download is in progress.
			ShowIsNewVersionAvailable = new UIPropertyS<bool>(UID("ShowIsNewVersionAvailable"),
				UIAutoCompute.Get<bool, bool, bool>(IsNewVersionAvailable, IsTransferCompleted, (newVersion, completed) => newVersion && completed));
			TransferPercent = new UIPropertyS<float>(UID("TransferPercent"), UITypeSafeChain.Get<float>(GetTransferPercent));
			TransferMessage = new UIPropertyC<string>(UID("TransferMessage"), UITypeSafeChain.Get<string>(GetTransferMessage), false);
			Sender = new UIPropertyN<Guid>(UID("Sender"), UITypeSafeChain.Get<Guid?>(GetSender));
			Client = new UIPropertyC<PrivateContact>(UID("Client"), null, false);
			IsDeleted = new UIPropertyS<bool>(UID("IsDeleted"), UIAutoCompute.Get<bool, DateTime?>(Deleted, deleted => deleted.HasValue));
			IsArchivedAndNotDeleted = new UIPropertyS<bool>(UID("IsArchivedAndNotDeleted"),
				UIAutoCompute.Get<bool, bool, bool>(Archived, IsDeleted, (archived, deleted) => archived && !deleted));
			// Ownership also depends on the global login state and the logged-in user id, so it is
			// computed from those two account properties as well as from this project.
			IsOwner = new UIPropertyS<bool>(UID("IsOwner"),
				UIAutoCompute.Get<bool, bool, Guid?, bool, Guid?>(IsUploaded, Sender, UserAccount.Instance.IsLoggedIn, UserAccount.Instance.UserID, ComputeIsOwner));
			// Deleted wins over Archived, which wins over the Modified date; see
			// ComputeTimeStampStatus.
			TimeStampStatus = new UIPropertyS<EDentalProjectTimeStampStatus>(UID("TimeStampStatus"),
				UIAutoCompute.Get<EDentalProjectTimeStampStatus, bool, bool, DateTime?>(Archived, IsDeleted, Modified, ComputeTimeStampStatus));
			IsReadOnly = new UIPropertyS<bool>(UID("IsReadOnly"), UIAutoCompute.Get<bool, bool, bool>(Archived, IsDeleted, ComputeIsReadOnly));
			// True only for projects whose ProjectSource is EProjectSource.ThreeShape_3ox.
			Is3ShapeCase = new Property<bool>(AutoCompute.Get<bool, EProjectSource>(ProjectSource, source => source == EProjectSource.ThreeShape_3ox));
			AttachProperties([IsHidden]);
		}

		/// <summary>
		/// Answers whether the project falls into the given timestamp group, using DateTime.Today
		/// and the week starts that Extensions.StartOfWeek gives for Monday. Without a Modified
		/// value only Older is true, even for an archived or deleted project. The week groups check
		/// both bounds, so a date in the future counts as ThisWeek, and Today and ThisWeek can both
		/// be true for the same project. Values outside the listed cases return true.
		/// </summary>
		public bool GetTimestamp(EDentalProjectTimeStampStatus status)
		{
			DateTime today = DateTime.Today;
			DateTime startOfWeek = Extensions.StartOfWeek(today, DayOfWeek.Monday);
			DateTime startOfLastWeek = Extensions.StartOfWeek(today.AddDays(-7d), DayOfWeek.Monday);
			bool archived = Archived.Value;
			bool deleted = IsDeleted.Value;
			DateTime? modified = Modified.Value;
			if (!modified.HasValue)
				return status == EDentalProjectTimeStampStatus.Older;

			DateTime modifiedValue = modified.Value;
			switch (status)
			{
				case EDentalProjectTimeStampStatus.Archived:
					return archived && !deleted;
				case EDentalProjectTimeStampStatus.Deleted:
					return deleted;
				case EDentalProjectTimeStampStatus.LastWeek:
					return modifiedValue < startOfWeek && modifiedValue >= startOfLastWeek && !archived && !deleted;
				case EDentalProjectTimeStampStatus.Older:
					return modifiedValue.Date < startOfLastWeek && !archived && !deleted;
				case EDentalProjectTimeStampStatus.ThisWeek:
					// A date in the current week, or today itself, counts as this week; archived
					// or deleted projects never match a date group.
					return (modifiedValue >= startOfWeek || modifiedValue.Date == today.Date) && !archived && !deleted;
				case EDentalProjectTimeStampStatus.Today:
					return modifiedValue.Date == today.Date && !archived && !deleted;
				default:
					return true;
			}
		}

		/// <summary>
		/// Validator for LocalData: null becomes a new, empty LocalDataExtension.
		/// </summary>
		internal static LocalDataExtension ValidateLocalData(LocalDataExtension value, PropertyBase<LocalDataExtension> self)
		{
			return value ?? new LocalDataExtension();
		}

		/// <summary>
		/// Returns null when LocalData or its ShareInfo is null; IsUploaded is true only when this
		/// returns a value.
		/// </summary>
		private ShareInfo? GetShareInfo(ITypeSafeChain c)
		{
			LocalDataExtension? localData = LocalData.ChainValue<LocalDataExtension>(c);
			if (localData == null)
				return null;
			return localData.ShareInfo.ChainValue<ShareInfo>(c);
		}

		/// <summary>
		/// Missing LocalData, ShareInfo or NewerVersion all read as false.
		/// </summary>
		private bool GetIsNewVersionAvailable(ITypeSafeChain c)
		{
			bool? newerVersion = null;
			LocalDataExtension? localData = LocalData.ChainValue<LocalDataExtension>(c);
			if (localData != null)
			{
				ShareInfo? shareInfo = localData.ShareInfo.ChainValue<ShareInfo>(c);
				if (shareInfo != null)
					newerVersion = shareInfo.NewerVersion.ChainValueOrNull<bool>(c);
			}
			return newerVersion.GetValueOrDefault();
		}

		/// <summary>
		/// A missing transfer record counts as finished (GetValueOrDefault(true)), but a pending
		/// download always makes the result false.
		/// </summary>
		private bool GetIsTransferCompleted(ITypeSafeChain c)
		{
			bool? isFinished = null;
			LocalDataExtension? localData = LocalData.ChainValue<LocalDataExtension>(c);
			if (localData != null)
			{
				TransferProgress? transfer = localData.TransferProgressData.ChainValue<TransferProgress>(c);
				if (transfer != null)
					isFinished = transfer.IsFinished.ChainValueOrNull<bool>(c);
			}
			return isFinished.GetValueOrDefault(true) && !DownloadPending.ChainValue<bool>(c);
		}

		/// <summary>
		/// Missing data reads as 0 percent.
		/// </summary>
		private float GetTransferPercent(ITypeSafeChain c)
		{
			float? percent = null;
			LocalDataExtension? localData = LocalData.ChainValue<LocalDataExtension>(c);
			if (localData != null)
			{
				TransferProgress? transfer = localData.TransferProgressData.ChainValue<TransferProgress>(c);
				if (transfer != null)
					percent = transfer.PercentComplete.ChainValueOrNull<float>(c);
			}
			return percent.GetValueOrDefault();
		}

		/// <summary>
		/// Reads FileProgressMessage, not the CustomProgressMessage set in the defaults; missing
		/// data yields an empty string.
		/// </summary>
		private string GetTransferMessage(ITypeSafeChain c)
		{
			string? message = null;
			LocalDataExtension? localData = LocalData.ChainValue<LocalDataExtension>(c);
			if (localData != null)
			{
				TransferProgress? transfer = localData.TransferProgressData.ChainValue<TransferProgress>(c);
				if (transfer != null)
					message = transfer.FileProgressMessage.ChainValue<string>(c);
			}
			return message ?? string.Empty;
		}

		/// <summary>
		/// Null when the project has no ShareInfo or the ShareInfo has no sender.
		/// </summary>
		private Guid? GetSender(ITypeSafeChain c)
		{
			LocalDataExtension? localData = LocalData.ChainValue<LocalDataExtension>(c);
			if (localData == null)
				return null;
			ShareInfo? shareInfo = localData.ShareInfo.ChainValue<ShareInfo>(c);
			if (shareInfo == null)
				return null;
			return shareInfo.Sender.ChainValueOrNull<Guid>(c);
		}

		/// <summary>
		/// A project that was never uploaded is always owned. Once uploaded, a logged-out user
		/// never owns it; a logged-in user owns it when no sender is recorded or when the sender
		/// equals the user id. Example: uploaded, logged in, sender A, user B gives false.
		/// </summary>
		internal static bool ComputeIsOwner(bool isUploaded, Guid? sender, bool isLoggedIn, Guid? id)
		{
			if (!isUploaded)
				return true;

			bool isOwner = true;
			if (isLoggedIn)
			{
				if (sender.HasValue)
					isOwner = sender == id;
			}
			else
			{
				isOwner = false;
			}
			return isOwner;
		}

		/// <summary>
		/// Checks run from the most specific to the least: deleted, archived, no date (Older), same
		/// calendar day (Today), on or after this week's Monday (ThisWeek), on or after last week's
		/// Monday (LastWeek), otherwise Older. A future date also lands in ThisWeek.
		/// </summary>
		internal static EDentalProjectTimeStampStatus ComputeTimeStampStatus(bool archived, bool isDeleted, DateTime? modified)
		{
			if (isDeleted)
				return EDentalProjectTimeStampStatus.Deleted;
			if (archived)
				return EDentalProjectTimeStampStatus.Archived;

			DateTime today = DateTime.Today;
			DateTime startOfWeek = Extensions.StartOfWeek(today, DayOfWeek.Monday);
			DateTime startOfLastWeek = Extensions.StartOfWeek(today.AddDays(-7d), DayOfWeek.Monday);
			if (!modified.HasValue)
				return EDentalProjectTimeStampStatus.Older;

			if (modified.Value.Date == today.Date)
				return EDentalProjectTimeStampStatus.Today;
			if (modified >= startOfWeek)
				return EDentalProjectTimeStampStatus.ThisWeek;
			if (modified < startOfWeek && modified >= startOfLastWeek)
				return EDentalProjectTimeStampStatus.LastWeek;
			return EDentalProjectTimeStampStatus.Older;
		}

		/// <summary>
		/// Archived or deleted projects are read-only.
		/// </summary>
		internal static bool ComputeIsReadOnly(bool archived, bool isDeleted)
		{
			return archived || isDeleted;
		}

		#endregion

		#region Work Object methods

		/// <summary>
		/// Applies the tooth model asynchronous.
		/// Works like setting teeth in pano nav (adds/replaces tooth treatments in worktype configuration).
		/// </summary>
		/// <param name="toothViewModel">The tooth view model.</param>
		/// <returns></returns>
		public async Task ApplyToothModelAsync(IToothViewModel toothViewModel)
		{
			// The existing work objects are removed first, so the tooth model replaces the
			// project's treatments instead of adding to them.
			await WorkObjects.UIClearAsync();
			foreach (Tooth tooth in toothViewModel.GetAll())
			{
				await ApplyToothAsync(tooth);
			}
		}

		/// <summary>
		/// Replace worktype in every treatment of a project.
		/// </summary>
		/// <param name="worktypedef"></param>
		public void RepairIDs(Configuration worktypedef)
		{
			// Rebuilds every treatment against the given definition. A work type or material is
			// matched by Id first and then by ShortName, ignoring case, and its Id is overwritten
			// with the one in the definition. A treatment is kept only when both match, so
			// treatments with no counterpart are dropped, while work objects are kept even if
			// their list ends up empty. Example: a treatment whose work type Id is unknown but
			// whose ShortName matches "crown" in any casing keeps the definition's Id.
			List<JsonWorkObject> list = [];
			foreach (JsonWorkObject item in WorkObjects.ToList())
			{
				List<JsonTreatment> treatments = [];
				foreach (JsonTreatment jsonTreatment in item.Treatments)
				{
					WorkType? wt = worktypedef.GetWorkTypes().FirstOrDefault(x => x.Id == jsonTreatment.WorkType.Id);

					if (wt == null)
						wt = worktypedef.GetWorkTypes().FirstOrDefault(x => x.ShortName.Equals(jsonTreatment.WorkType.ShortName, StringComparison.OrdinalIgnoreCase));

					Material? mat = worktypedef.GetMaterials().FirstOrDefault(x => x.Id == jsonTreatment.Material.Id);

					if (mat == null)
						mat = worktypedef.GetMaterials().FirstOrDefault(x => x.ShortName.Equals(jsonTreatment.Material.ShortName, StringComparison.OrdinalIgnoreCase));

					if (wt != null && mat != null)
					{
						jsonTreatment.WorkType.Id = wt.Id;
						jsonTreatment.Material.Id = mat.Id;
						treatments.Add(jsonTreatment);
					}
				}
				item.Treatments = treatments;
				list.Add(item);
			}
			// Assigning Value replaces the whole collection at once instead of editing it item by
			// item.
			WorkObjects.Value = list;
		}

		/// <summary>
		/// Routes each treatment of the tooth to a work object: a both-jaws work type to the single
		/// BothJaws object, a single-jaw type to the UpperJaw or LowerJaw object depending on the
		/// tooth, anything else to the tooth's own object. Missing group objects are created on
		/// demand. A treatment with the same work type Id in the target object is replaced, so
		/// applying the same tooth twice leaves one copy. Treatments without a work type are
		/// skipped.
		/// </summary>
		public async Task ApplyToothAsync(Tooth tooth)
		{
			// The apply type list is read once per call; when an apply type is missing from it,
			// its comparison is skipped and the treatment falls through to the next routing case.
			List<ApplyType> applyTypes = ApplyType.GetApplyTypes();

			// If there are no treatments and it is in multidie just add the tooth
			if (tooth.HasTreatments)
			{
				// iterate over the treatments
				foreach (Treatment treatment in tooth.Treatments)
				{
					if (treatment.WorkType != null)
					{
						ApplyType? bothJawsApply = applyTypes.FirstOrDefault(x => x.EnumType == EApplyType.BothJaws);
						JsonWorkObject workObject;
						if (bothJawsApply != null && treatment.WorkType.ApplyType == bothJawsApply.Id)
						{
							workObject = WorkObjects.FirstOrDefault(x => x.ApplyType == JsonApplyType.BothJaws);
							if (workObject == null)
							{
								workObject = new JsonWorkObject { ApplyType = JsonApplyType.BothJaws };
								await WorkObjects.UIAddAsync(workObject);
							}
						}
						else
						{
							ApplyType? singleJawApply = applyTypes.FirstOrDefault(x => x.EnumType == EApplyType.SingleJaw);
							if (singleJawApply != null && treatment.WorkType.ApplyType == singleJawApply.Id)
							{
								if (tooth.IsOnUpperJaw)
								{
									workObject = WorkObjects.FirstOrDefault(x => x.ApplyType == JsonApplyType.UpperJaw);
									if (workObject == null)
									{
										workObject = new JsonWorkObject { ApplyType = JsonApplyType.UpperJaw };
										await WorkObjects.UIAddAsync(workObject);
									}
								}
								else
								{
									workObject = WorkObjects.FirstOrDefault(x => x.ApplyType == JsonApplyType.LowerJaw);
									if (workObject == null)
									{
										workObject = new JsonWorkObject { ApplyType = JsonApplyType.LowerJaw };
										await WorkObjects.UIAddAsync(workObject);
									}
								}
							}
							else
							{
								// AddToothAsync also refreshes the connector, description and
								// implant data of the tooth's work object.
								workObject = await AddToothAsync(tooth);
							}
						}
						JsonTreatment? jsonTreatment = workObject.Treatments.FirstOrDefault(x => x.WorkType.Id == treatment.WorkType.Id);
						if (jsonTreatment is not null)
							workObject.Treatments.Remove(jsonTreatment);

						jsonTreatment = JsonTreatment.ConvertFrom(treatment);
						workObject.Treatments.Add(jsonTreatment);
					}
				}
			}
			else
			{
				// A tooth without treatments gets a work object only for a multi-die project,
				// where the die itself has to be stored.
				if (IsMultiDie.Value)
				{
					await AddToothAsync(tooth);
				}
			}
		}

		// properly writes applied treatment to the workObject list
		private async Task<JsonWorkObject> AddToothAsync(Tooth tooth)
		{
			// The lookup matches on Number only, and new objects get ApplyType Tooth. The copied
			// connector and description fields are refreshed on every call, not only on creation.
			JsonWorkObject workObject = WorkObjects.FirstOrDefault(x => x.Number == tooth.Number);
			if (workObject == null)
			{
				workObject = new JsonWorkObject
				{
					ApplyType = JsonApplyType.Tooth,
					Number = tooth.Number
				};
				await WorkObjects.UIAddAsync(workObject);
			}
			workObject.IsConnectorSet = tooth.IsConnectorSet;
			workObject.ConnectorColor = tooth.ConnectorColor;
			workObject.ConnectorOpacity = tooth.ConnectorOpacity;
			workObject.DieDescription = tooth.Description.Value;
			// Implant data is stored only when an implant is selected and its library name is
			// non-empty; otherwise any stored implant info is cleared.
			if (tooth.HasImplantSelection.Value && !string.IsNullOrEmpty(tooth.ImplantSelectionLibraryName.Value))
			{
				if (workObject.ImplantInfo == null)
					workObject.ImplantInfo = new JsonImplantInfo();
				workObject.ImplantInfo.SupplierName = tooth.ImplantSelectionSupplierName.Value;
				workObject.ImplantInfo.SupplierSystem = tooth.ImplantSelectionSupplierSystem.Value;
				workObject.ImplantInfo.Library = tooth.ImplantSelectionLibraryName.Value;
				workObject.ImplantInfo.Type = tooth.ImplantSelectionTypeKey.Value;
				workObject.ImplantInfo.Subtype = tooth.ImplantSelectionSubTypeKey.Value;
				workObject.ImplantInfo.Geometry = tooth.ImplantSelectionGeometry.Value;
			}
			else
				workObject.ImplantInfo = null;
			return workObject;
		}

		/// <summary>
		/// Loads the tooth view model asynchronous.
		/// Puts all treatments in the config editor model. Works like deserializing worktypes when loading a project in pano nav.
		/// </summary>
		/// <param name="viewModel">The view model.</param>
		/// <param name="workTypeConfig">The work type configuration.</param>
		/// <returns></returns>
		public async Task<PortalResult> LoadTeethViewModelAsync(IToothViewModel viewModel, Configuration workTypeConfig)
		{
			// Each stored work object is expanded through Load() into per-tooth objects whose
			// tooth is found by number. Any exception ends the loop and is returned as a
			// ClientError carrying its message; teeth already updated keep their changes.
			try
			{
				foreach (JsonWorkObject jsonWorkObject in this.WorkObjects)
				{
					foreach (JsonWorkObject workObject in jsonWorkObject.Load())
					{
						Tooth? tooth = viewModel.GetToothByNumber(workObject.Number);
						await tooth.SetDescriptionDirectlyAsync(workObject.DieDescription);
						tooth.IsConnectorSet = workObject.IsConnectorSet;
						tooth.ConnectorColor = workObject.ConnectorColor;
						tooth.ConnectorOpacity = workObject.ConnectorOpacity;
						foreach (JsonTreatment treatment in workObject.Treatments)
						{
							tooth.AddTreatment(JsonTreatment.ConvertTo(treatment, workTypeConfig));
						}
					}
				}
				return new PortalResult { ServerResult = EResult.Success };
			}
			catch (Exception ex)
			{
				return new PortalResult { ServerResult = EResult.ClientError, Message = ex.Message };
			}
		}

		/// <summary>
		/// Gets all worktypes for every <see cref="JsonWorkObject"/> (tooth) of this project.
		/// </summary>
		/// <param name="workTypeConfig"></param>
		/// <returns>The list of lists of worktypes.</returns>
		public List<Tuple<int, JsonApplyType, List<WorkType>>> GetWorkTypes(Configuration workTypeConfig)
		{
			// Builds one entry per work object with at least one treatment: its number, its apply
			// type, and the configuration work types matched by Id. Work objects with no
			// treatments are left out.
			List<Tuple<int, JsonApplyType, List<WorkType>>> result = [];

			foreach (JsonWorkObject workObject in this.WorkObjects)
			{
				List<WorkType> wts = [];
				foreach (JsonTreatment? treatment in workObject.Treatments)
				{
					if (treatment is not null && treatment.WorkType is not null)
					{
						WorkType wt = workTypeConfig.WorkTypes.FirstOrDefault(x => x.Id == treatment.WorkType.Id);
						wts.Add(wt);
					}
				}
				if (wts.Count > 0)
				{
					result.Add(new Tuple<int, JsonApplyType, List<WorkType>>(workObject.Number, workObject.ApplyType, wts));
				}
			}

			return result;
		}

		/// <summary>
		/// Distincts the worktypes.
		/// </summary>
		/// <param name="wtsPerWorkObject">WTS per work object.</param>
		/// <returns></returns>
		public static List<WorkType> GetDistinctWorktypes(List<Tuple<int, JsonApplyType, List<WorkType>>> wtsPerWorkObject)
		{
			// Flattens the per-object lists and removes repeats using WorkType's own equality.
			List<WorkType> all = [];

			foreach (Tuple<int, JsonApplyType, List<WorkType>> item in wtsPerWorkObject)
			{
				all.AddRange(item.Item3);
			}

			return all.Distinct().ToList();
		}

		/// <summary>
		/// Removes the treatment from tooth.
		/// </summary>
		/// <param name="treatment">The treatment.</param>
		/// <param name="tooth">The tooth.</param>
		public void RemoveTreatmentFromTooth(Tooth tooth, Treatment treatment)
		{
			// Finds the work object the same way ApplyToothAsync placed it: the both-jaws object,
			// the upper or lower jaw object, or else the object with the tooth's number. If no
			// work object or no treatment with that work type Id is found, nothing changes.
			List<ApplyType> applyTypes = ApplyType.GetApplyTypes();

			JsonWorkObject workObject = null;

			if (treatment.WorkType.ApplyType == applyTypes.FirstOrDefault(x => x.EnumType == EApplyType.BothJaws).Id)
			{
				workObject = WorkObjects.FirstOrDefault(x => x.ApplyType == JsonApplyType.BothJaws);
			}
			else if (treatment.WorkType.ApplyType == applyTypes.FirstOrDefault(x => x.EnumType == EApplyType.SingleJaw).Id)
			{
				if (tooth.IsOnUpperJaw)
				{
					workObject = WorkObjects.FirstOrDefault(x => x.ApplyType == JsonApplyType.UpperJaw);
				}
				else
				{
					workObject = WorkObjects.FirstOrDefault(x => x.ApplyType == JsonApplyType.LowerJaw);
				}
			}
			else
			{
				workObject = WorkObjects.FirstOrDefault(x => x.Number == tooth.Number);
			}

			if (workObject != null)
			{
				JsonTreatment jsonTreatment = workObject.Treatments.FirstOrDefault(x => x.WorkType.Id == treatment.WorkType.Id);
				if (jsonTreatment != null)
				{
					workObject.Treatments.Remove(jsonTreatment);
					if (jsonTreatment.WorkType.IsImplantBased)
					{
						// Ensure correct behaviour when the IsImplantSelected property of the tooth is not reset for some reason.
						workObject.ImplantInfo = null;
					}
				}
			}
		}

		/// <summary>
		/// True as soon as any work object exists, including a multi-die object with no treatments.
		/// </summary>
		public bool HasTeethApplied()
		{
			return WorkObjects.Any();
		}

		public bool HasTeethWithMoreThenOneTreatment()
		{
			// Counts the visible treatments (work types not HiddenFromUser) per tooth number
			// across all expanded work objects, so a tooth reached from two objects adds both
			// counts. Example: if Load() yields tooth 14 from two objects with one visible
			// treatment each, its count is 2 and the result is true.
			Dictionary<int, int> dic = [];

			foreach (JsonWorkObject workObject in WorkObjects)
			{
				foreach (JsonWorkObject item in workObject.Load())
				{
					if (dic.ContainsKey(item.Number))
					{
						dic[item.Number] += item.Treatments.Where(x => !x.WorkType.HiddenFromUser).Count();
					}
					else
					{
						dic.Add(item.Number, item.Treatments.Where(x => !x.WorkType.HiddenFromUser).Count());
					}
				}
			}

			return dic.Values.Any(x => x > 1);
		}

		public List<JsonWorkObject> GetIncompleteTeeth()
		{
			// A tooth counts as incomplete when its only treatment is implant-based and has the
			// ShortName "CustomAbutment" or "CustomAbutmentManual", compared case-sensitively,
			// i.e. no further work is planned on top of it.
			List<JsonWorkObject> incompleteTeeth = [];
			foreach (JsonWorkObject workObject in this.WorkObjects)
			{
				foreach (JsonWorkObject? item in workObject.Load())
				{
					if (item.Treatments.Count == 1)
					{
						JsonTreatment? treatment = item.Treatments.FirstOrDefault();
						if (treatment != null && treatment.WorkType.IsImplantBased)
						{
							if (new string[] { "CustomAbutment", "CustomAbutmentManual" }.Contains(treatment.WorkType.ShortName))
							{
								incompleteTeeth.Add(item);
							}
						}
					}
				}
			}
			return incompleteTeeth;
		}

		/// <summary>
		/// Use this function to make sure we are not overwriting files when saving the project in 3shape smile view.
		/// </summary>
		public string GetFileNameForWriting()
		{
			// Priority: InternalProjectName, then LocalId, then Id (both as 32 hex digits without
			// dashes), then Name. As LocalId is set to a new Guid per instance, Name is reached
			// only when both Guids are empty.
			if (!string.IsNullOrEmpty(InternalProjectName.Value))
				return InternalProjectName.Value;
			if (LocalId.Value != Guid.Empty)
				return LocalId.Value.ToString().Replace("-", "");
			if (Id.Value != Guid.Empty)
				return Id.Value.ToString().Replace("-", "");
			return Name.Value;
		}

		public string GetInternalFileName(DateTime created)
		{
			// Formats as year-month-day-hourminutesecond with a 24-hour clock, so these names sort
			// chronologically as plain strings.
			return created.ToString("yyyy-MM-dd-HHmmss");
		}
		#endregion
		#region Smart Loading

		public void LoadThumbnail()
		{
			// Only a non-empty path stops the lookup; when no thumbnail is found the stored null
			// or empty value lets a later call try again.
			if (!string.IsNullOrEmpty(BitmapFilePath.Value))
			{
				// already loaded, return
				return;
			}

			LTSFile? file = FilterUtils.GetThumbnailStream(AssociatedFilesSnapshot);
			// The path is stored in lower case.
			BitmapFilePath.Set(file?.Path?.ToLowerInvariant(), enforce: true);
		}

		#endregion
		#region Services and Utilities

		/// <summary>
		/// Saves the project atomically, ensuring that the project is saved properly and not corrupted.
		/// </summary>
		/// <param name="p">The project (<see cref="ProjectFile"/>) to save.</param>
		/// <param name="rootFolder">The root folder (<see cref="LTSFolder"/>) to save the project in.</param>
		/// <param name="worktypeDefinition">The work type definition (<see cref="Configuration"/>) to save alongside the project.</param>
		/// <param name="setModified">Determines whether the modified date and time should be updated.</param>
		/// <returns>A <see cref="Task"/> returning a <see cref="PortalResult"> indicating whether the save was successful.</returns>
		public static async Task<PortalResult> SaveAsync(ProjectFile p, LTSFolder? rootFolder, Configuration? worktypeDefinition, bool setModified)
		{
			// Shows a busy message for the whole save unless NoScreen is set. A project that
			// already has a file is updated in place; otherwise a new project folder is created
			// under rootFolder, which is then required.
			using var _ = NoScreen ? null : new BusyMessage.RegionByResource("Message_MGR_ProjectSaving");
			if (p.LazyFile.Value != null)
				return await UpdateProjectAsync(p, worktypeDefinition, setModified);
			if (rootFolder == null)
			{
				return new PortalResult { ServerResult = EResult.ClientError, Message = "No root folder" };
			}
			return await CreateProjectInsideAsync(rootFolder, p, worktypeDefinition);
		}

		/// <summary>
		/// Creates a project outside of the common folder hierarchy.
		/// </summary>
		/// <param name="rootFolder">The <see cref="LTSFolder"/> to save the project into.</param>
		/// <param name="p">The <see cref="ProjectFile"/> to be saved.</param>
		/// <param name="worktypeDefinition">The worktype definition (<see cref="Configuration"/>) to save alongside the project, if any.</param>
		/// <param name="collisionOption">The collision option indicating how to deal with a collision, if it happens.</param>
		/// <returns>A <see cref="Task"/> returning a <see cref="PortalResult"> indicating whether the saving was successful.</returns>
		public static async Task<PortalResult> CreateProjectOutsideAsync(LTSFolder rootFolder, ProjectFile p, Configuration? worktypeDefinition = null, CreationCollisionOption collisionOption = CreationCollisionOption.FailIfExists)
		{
			try
			{
				// Writes the project file straight into rootFolder, without the per-project
				// subfolder that CreateProjectInsideAsync creates; any exception becomes a
				// ClientError result.
				return await CreateProjectImplAsync(p, worktypeDefinition, collisionOption, rootFolder);
			}
			catch (Exception ex)
			{
				return new PortalResult { ServerResult = EResult.ClientError, Message = ex.Message };
			}
		}

		// Create a new file from scratch inside a folder (saving an already loaded project or starting import)
		private static async Task<PortalResult> CreateProjectInsideAsync(LTSFolder rootFolder, ProjectFile p, Configuration? worktypeDefinition = null, CreationCollisionOption collisionOption = CreationCollisionOption.FailIfExists)
		{
			try
			{
				// For the ThreeShape_3ox source the folder name is always the Id, and OpenIfExists
				// makes later saves reuse that folder instead of failing on the existing one.
				var foldername = await GetProjectsFolderNameAsync(rootFolder, p.Id.Value, p.ProjectSource.Value);
				if (p.ProjectSource.Value == EProjectSource.ThreeShape_3ox)
					collisionOption = CreationCollisionOption.OpenIfExists;

				// The folder is created from the computed name and a second name built from
				// Extensions.GenerateDefaultName() and the project name.
				var projectFolder = await DataStorage.CreateFolderExtAsync(rootFolder, foldername,
					Extensions.GenerateDefaultName() + $" - {p.Name.Value}", collisionOption);

				return await CreateProjectImplAsync(p, worktypeDefinition, collisionOption, projectFolder);
			}
			catch (Exception ex)
			{
				return new PortalResult { ServerResult = EResult.ClientError, Message = ex.Message };
			}
		}

		/// <summary>
		/// Creates a project implementation handling the LTSFolder logic for creating the project.
		/// </summary>
		/// <param name="p">The <see cref="ProjectFile"/>.</param>
		/// <param name="worktypeDefinition">The worktype definition (<see cref="Configuration"/>).</param>
		/// <param name="collisionOption">The <see cref="CreationCollisionOption"/>.</param>
		/// <param name="projectFolder">The <see cref="LTSFolder"/> containing the project.</param>
		/// <returns>Async: A <see cref="Task"/> that returns a <see cref="PortalResult"/>.</returns>
		private static async Task<PortalResult> CreateProjectImplAsync(ProjectFile p, Configuration? worktypeDefinition, CreationCollisionOption collisionOption, LTSFolder projectFolder)
		{
			// The file name and extension are fixed constants, and the collision option decides
			// what happens when the file already exists.
			var projectFile = await projectFolder.CreateFileAsync(Constants.MANAGER_PROJECT_FILE_NAME + Constants.MANAGER_PROJECT_FILE_EXTENSION, collisionOption);
			// LazyFile must be set before serializing: SerializeAsync writes to LazyFile.Value and
			// puts the .info files into LazyFolder, which is derived from it.
			await p.LazyFile.SetAsync(projectFile, enforce: true);
			// A newly created project always gets its Modified time set to now.
			await SerializeAsync(p, setModified: true);

			await WriteWorktypeDefinitionAsync(projectFolder, worktypeDefinition);

			return new PortalResult { ServerResult = EResult.Success };
		}

		/// <summary>
		/// Writes the worktype definition.
		/// </summary>
		/// <param name="projectFolder">The folder.</param>
		/// <param name="worktypeDefinition">The worktype definition.</param>
		public static async Task WriteWorktypeDefinitionAsync(LTSFolder projectFolder, Configuration? worktypeDefinition)
		{
			// Does nothing without a definition or a folder, and returns without deleting anything
			// when the definition has no file name or writing it failed.
			if (worktypeDefinition == null)
				return;

			if (projectFolder == null)
				return;

			try
			{
				// The new definition is written first; only then are all other definition files
				// anywhere under the folder removed, so only the new one remains. Failures are
				// logged and not thrown.
				List<LTSFile> files = await projectFolder.GetFilesAsync(FolderDepth.Deep, [Constants.WORKTYPE_DEFINITION_EXTENSION]);

				string? name = worktypeDefinition.File?.Name;
				if (string.IsNullOrEmpty(name))
					return;
				LTSFile newFile = await projectFolder.CreateFileAsync(name, CreationCollisionOption.ReplaceExisting);
				var result = await DataStorage.SerializeJsonDataAsync(
					newFile,
					worktypeDefinition, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
				if (!result.Success)
					return;

				foreach (var file in files)
				{
					if (!string.Equals(file.Path, newFile.Path, StringComparison.OrdinalIgnoreCase))
						await file.DeleteAsync();
				}
			}
			catch (Exception ex) { RunningLog.Instance.LogException(ex); }
		}

		/// <summary>
		/// The folder name is the project Id without dashes. If a folder of that name already
		/// exists, a new random Guid name is used instead, except for the ThreeShape_3ox source,
		/// which always uses the Id.
		/// </summary>
		public static async Task<string> GetProjectsFolderNameAsync(LTSFolder rootFolder, Guid projectID, EProjectSource source = EProjectSource.Undefined)
		{
			string foldername = projectID.ToString().Replace("-", "");
			// backup projects into existing primary folder
			return (await rootFolder.TryGetFolderAsync(foldername) == null || source == EProjectSource.ThreeShape_3ox)
				? foldername
				: Guid.NewGuid().ToString().Replace("-", "");
		}

		/// <summary>
		/// A null file yields default(T) without reading anything.
		/// </summary>
		private static async Task<T?> DeserializeInfoAsync<T>(LTSFile? f)
		{
			if (f != null)
			{
				return await DataStorage.DeserializeJsonData<T>(f);
			}
			return default;
		}

		/// <summary>
		/// Reads the project JSON, then attaches the sidecar data found in the same folder.
		/// </summary>
		private static async Task<ProjectFile?> DeserializeAsync(LTSFile f)
		{
			var deserializedProject = await DataStorage.DeserializeJsonData<ProjectFile>(f);

			if (deserializedProject == null)
				return null;
			
			// A stored Modified time older than the file's own timestamp is raised to that
			// timestamp, so edits made directly to the file still count; a missing Modified value
			// is left as it is.
			DateTime fileUpdated = f.UtcDateTime.LocalDateTime;
			if (deserializedProject.Modified.Value is { } valueOfModified && valueOfModified < fileUpdated)
				deserializedProject.Modified.Set(fileUpdated, enforce: true);

			var lazyFolder = await f.GetParentAsync();

			// Setting the file also fills LazyFolder through OnLazyFileChangedAsync.
			await deserializedProject.SetLazyFileAsync(f);

			// LocalData is replaced with a new extension, so any transfer progress is gone and
			// readers fall back to the defaults until GetTransferProgressService creates a record;
			// a null private.info result is replaced by an empty PrivateExtension through that
			// property's validator.
			LocalDataExtension lde = new();
			var shareInfo = await DeserializeInfoAsync<ShareInfo>(lazyFolder.LazyOpen("share.info"));

			lde.ShareInfo.Set(shareInfo, enforce: true);

			var privateInfo = await DeserializeInfoAsync<PrivateExtension>(lazyFolder.LazyOpen("private.info"));

			lde.PrivateData.Set(privateInfo, enforce: true);

			deserializedProject.LocalData.Set(lde, enforce: true);

			return deserializedProject;
		}

		/// <summary>
		/// A non-null object is written to name plus ".info", replacing the old file; a null one
		/// deletes that file instead, and a failed delete is only logged.
		/// </summary>
		private static async Task SerializeInfoAsync<T>(LTSFolder folder, string name, T info)
			where T : class
		{
			if (info != null)
			{
				var file = await folder.CreateFileAsync(name + ".info", CreationCollisionOption.ReplaceExisting);
				await DataStorage.SerializeJsonDataAsync(file, info);
			}
			else
			{
				try
				{
					await folder.DeleteFileAsync(name + ".info");
				}
				catch (Exception ex) { RunningLog.Instance.LogException(ex); }
			}
		}

		/// <summary>
		/// The Modified stamp is set before writing, so the new time is part of the saved JSON.
		/// </summary>
		private static async Task SerializeAsync(ProjectFile p, bool setModified)
		{
			if (setModified)
				p.Modified.Set(DateTime.Now, enforce: true);
			var result = await DataStorage.SerializeJsonDataAsync(p.LazyFile.Value, p);

			// A failed project write is reported in a message box, but the .info files are still
			// written afterwards.
			if (!result.Success)
			{
				_ = await MessageBox.ShowOkAsync(Resources.GetString("Warning"),
					Resources.GetString("ErrorSerializationFailed", p.Name.Value), new DialogID());
			}

			LTSFolder folder = p.LazyFolder.Value;
			// LocalData is never null thanks to its validator, and PrivateData likewise; a null
			// ShareInfo removes share.info.
			await SerializeInfoAsync(folder, "private", p.LocalData.Value.PrivateData.Value);
			await SerializeInfoAsync(folder, "share", p.LocalData.Value.ShareInfo.Value);
		}

		private static async Task<PortalResult> UpdateProjectAsync(ProjectFile p, Configuration? worktypeDefinition, bool setModified)
		{
			try
			{
				// The definition is written first and RepairIDs then aligns the treatment Ids with
				// it, so the serialized project refers to the definition just saved.
				if (worktypeDefinition != null)
				{
					await WriteWorktypeDefinitionAsync(p.LazyFolder.Value, worktypeDefinition);
					p.RepairIDs(worktypeDefinition);
				}
				
				await SerializeAsync(p, setModified);

				return new PortalResult { ServerResult = EResult.Success };
			}
			catch (Exception exception)
			{
				RunningLog.Instance.LogException(exception);
				return new PortalResult { ServerResult = EResult.ClientError, Message = exception.Message };
			}
		}

		/// <summary>
		/// Loads the specified database file.
		/// </summary>
		/// <param name="lazy">The LTSFile to load.</param>
		/// <returns>Async: A <see cref="Task"/> with a <see cref="PortalResult"/> as value containing the result of the process and the loaded
		/// <see cref="ProjectFile">, iff the load was successful.</returns>
		public static async Task<PortalResult<ProjectFile>> Load(LTSFile lazy)
		{
			// Success with the project, NotFound when deserialization yields null, or ClientError
			// with the exception message; exceptions never escape.
			var result = new PortalResult<ProjectFile>();
			try
			{
				result.Data = await DeserializeAsync(lazy);
				if (result.Data != null)
				{
					await result.Data.SetLazyFileAsync(lazy);
					result.ServerResult = EResult.Success;
				}
				else
					result.ServerResult = EResult.NotFound;
			}
			catch (Exception ex)
			{
				result.ServerResult = EResult.ClientError;
				result.Message = ex?.Message ?? string.Empty;
			}
			return result;
		}

		/// <summary>
		/// Gets the <see cref="ProjectFile"/> and the project id from the LTSFile. Used for comparing the scan ids for 3Shape projects.
		/// </summary>
		/// <param name="file">The <see cref="LTSFile"/> representing a <see cref="ProjectFile"/> that should be loaded.</param>
		/// <returns>Async: A <see cref="Task"/> returning a <see cref="Tuple"/> containing a <see cref="ProjectFile"> and a <see cref="Guid"/>.
		/// This will be the identified <see cref="ProjectFile"/> and its Id or null and an empty <see cref="Guid"/>.</returns>
		public static async Task<Tuple<ProjectFile?, Guid>> GetProjectIdFromLTSFile(LTSFile file)
		{
			// Returns the deserialized project, if any, with its Id; on a null result the Id stays
			// Guid.Empty. Exceptions from deserialization are not caught here.
			Guid projectId = Guid.Empty;
			var projectFile = await DeserializeAsync(file);

			if (projectFile != null)
				projectId = projectFile.Id.Value;

			return new Tuple<ProjectFile?, Guid>(projectFile, projectId);
		}

		public override int GetHashCode()
		{
			// Hash code built from LocalId, which is not copied between instances.
			return LocalId.Value.GetHashCode();
		}

		public async Task<global::Dental.Utils.Portal.ProjectFile> ToServerProjectFile()
		{
			// Packs the project file with the media type "application/json" and the label
			// "projectdata".
			return await DataStorage.AsProjectFileAsync(this.LazyFile.Value, "application/json", "projectdata", true);
		}

		#endregion
		#region Search service

		public bool MatchSearch(ISearchHost host)
		{
			// A project matches when either its name or its description matches the search host.
			return Name.MatchSearch(host)
				|| Description.MatchSearch(host);
		}

		#endregion
		#region File Transfer service

		public TransferProgress GetTransferProgressService()
		{
			// Creates a transfer record on first use, with the same defaults the constructor uses
			// (finished, 0 percent, empty custom message), and stores it in LocalData so later
			// calls return the same instance.
			var transfer = LocalData.Value.TransferProgressData.Value;
			if (transfer == null)
			{
				TransferProgress newTransfer = new TransferProgress();
				newTransfer.IsFinished.Set(true, enforce: true);
				newTransfer.PercentComplete.Set(0f, enforce: true);
				newTransfer.CustomProgressMessage.Set(string.Empty, enforce: true);
				LocalData.Value.TransferProgressData.Set(newTransfer, enforce: true);
				transfer = newTransfer;
			}
			return transfer;
		}

		#endregion
		#region OData importing

		/*
		 * People requested to duplicate and delete any serverprojects that get imported from the server.
		 * I disregarded the deletion part since deleting a server project does not solve the problem of duplicating those projects.
		 * I then preferred to unbind such projects from the server, so that they can be properly (re)uploaded without messing up the server data.
		 */

		public async Task UnbindFromServerAndSaveAsync()
		{
			// Runs inside PerformIOAsync, so file watching is stopped during the save. The save
			// gets no root folder, so it succeeds only for a project that already has a file; its
			// result is not checked, and exceptions are logged.
			await PerformIOAsync(async sf =>
			{
				try
				{
					UnbindFromServer();
					await sf(this, null, null, true);
				}
				catch (Exception ex) { RunningLog.Instance.LogException(ex); }
			});
		}

		public void UnbindFromServer()
		{
			// A new Id runs the Id change handler and FixNotifications; dropping ShareInfo makes
			// IsUploaded false, so IsOwner becomes true.
			Id.Set(Guid.NewGuid(), enforce: true);
			LocalData.Value.ShareInfo.Set(null, enforce: true);
			ClearFilesList();
		}

		protected override bool CopyFieldsTo(IPropertyChanged dst)
		{
			// Besides the base copy, copies the members that are not managed properties: work
			// objects, associated files, the two text fields value by value into the target's own
			// instances, and the color properties. Returns true whenever the target is a
			// ProjectFile.
			bool replaced = base.CopyFieldsTo(dst);
			if (dst is ProjectFile other)
			{
				// The target's work objects are replaced by this project's items, not merged.
				other.WorkObjects.UIAddRange(WorkObjects, replaceExisting: true);
				var list = AssociatedFilesSnapshot;
				other.SetAssociatedFiles(list);

				other.AntagonistType.Id = this.AntagonistType.Id;
				other.AntagonistType.RuleId = this.AntagonistType.RuleId;
				other.AntagonistType.ShortName = this.AntagonistType.ShortName;
				other.AntagonistType.Value = this.AntagonistType.Value;
				other.JawMotion.Id = this.JawMotion.Id;
				other.JawMotion.RuleId = this.JawMotion.RuleId;
				other.JawMotion.ShortName = this.JawMotion.ShortName;
				other.JawMotion.Value = this.JawMotion.Value;
				other.ColorScheme.Set(this.ColorScheme.Value, enforce: true);
				other.ToothColor.Set(this.ToothColor.Value, enforce: true);
				replaced = true;
			}
			return replaced;
		}

		#endregion
		#region ProjectFile extensions

		/// <summary>
		/// Called when the project is being unbinded from the server and the user is saving.
		/// Currently this only clears lists that should be uploaded only for the new server project.
		/// </summary>
		public void ClearFilesList()
		{
			// Null-conditional access: with no private data there is nothing to clear.
			LocalData.Value?.PrivateData.Value?.UploadedFiles.Clear();
			LocalData.Value?.PrivateData.Value?.FilteredFiles.Clear();
		}

		#endregion
		#region Project State

		public void SetProjectState()
		{
			// Runs only in MGR mode, and only while the order has not moved past the step that
			// GetOrderStep returns for its order type (a null OrderState also passes). With no
			// associated files nothing changes. Model or CAD files set the state "Designed" with
			// sequence -2; otherwise scan files set "Scanned" with -3. Example: only scan files
			// found gives Scanned, HasScanOrDesignData true and IsHidden false.
			var files = AssociatedFilesSnapshot;
			if (Resources.AppModeProperty.Value == EAppMode.MGR)
			{
				if (!((OrderState.HasValue) && (OrderState.Value.SequenceNumber.Value > OrderFlowDataService.Instance.GetOrderStep(null, OrderState.Value.OrderType.Value).SequenceNumber.Value)))
				{
					if (files.Any())
					{
						// Each bundle is looked up by its exact name with First.
						bool hasModelFiles = LibraryLoader.Current.FileFilterLibrary.FilterBundles.First(o => o.Name.Value == "ModelData").HasExistingFiles(files);
						bool hasCADFiles = LibraryLoader.Current.FileFilterLibrary.FilterBundles.First(o => o.Name.Value == "CadData").HasExistingFiles(files);

						bool hasScanFiles = LibraryLoader.Current.FileFilterLibrary.FilterBundles.First(o => o.Name.Value == "ScannerData").HasExistingFiles(files);

						// True when any file opens in a listed custom application whose AppMode is
						// TRX, T4A or PRS, compared ignoring case.
						bool hasExoFiles = LibraryLoader.Current.CustomSoftwareLibrary.CustomSoftwareList.Any(s => (string.Equals(s.AppMode, EAppMode.TRX.ToString(), StringComparison.OrdinalIgnoreCase)
							|| string.Equals(s.AppMode, EAppMode.T4A.ToString(), StringComparison.OrdinalIgnoreCase)
							|| string.Equals(s.AppMode, EAppMode.PRS.ToString(), StringComparison.OrdinalIgnoreCase))
							&& s.OpenFilters.Any(b => files.Any(b.Matches)));

						OrderStepDataModel step = new();
						if (hasModelFiles || hasCADFiles)
						{
							step.Name.Set("Designed");
							step.SequenceNumber.Set(-2);
							OrderState.Set(step);
						}
						else if (hasScanFiles)
						{
							step.Name.Set("Scanned");
							step.SequenceNumber.Set(-3);
							OrderState.Set(step);
						}

						// Model files alone do not count here; only scan or CAD files do.
						this.HasScanOrDesignData.Set(hasScanFiles || hasCADFiles);

						// With none of the three kinds of files, an existing order state is reset
						// to the step returned for its order type.
						if (Resources.AppModeProperty.Value == EAppMode.MGR && !hasScanFiles && !(hasModelFiles || hasCADFiles) && OrderState.HasValue)
                            OrderState.Set(OrderFlowDataService.Instance.GetOrderStep(null, OrderState.Value.OrderType.Value));

                        // Hidden only when the files belong to those applications and there is no
                        // model, CAD or scan data.
                        IsHidden.Set(hasExoFiles && !(hasModelFiles || hasCADFiles || hasScanFiles));
					}
				}
			}
		}

		public Task AssociatedFilesProcAsync()
		{
			// Both steps run synchronously; the task is returned already completed.
			SetProjectState();
			LoadThumbnail();
			return Task.CompletedTask;
		}

		/// <summary>
		/// A new array is built on each access, so callers can change their copy without affecting
		/// others.
		/// </summary>
		public static string[] EnumerateSecondaryExtensions => new[]
			{
				Constants.CONSTRUCTION_INFO_FILEEXTENSION,
				Constants.IMPLANT_POSITION_FILEEXTENSION,
				Constants.MODEL_INFO_FILEEXTENSION,
				Constants.IMPLANTPLANNING_INFO_FILEEXTENSION,
				Constants.WORKTYPE_DEFINITION_EXTENSION,
				Constants.DEFAULT_THUMBNAIL_FILEEXTENSION,
				".stl", ".ply", ".obj", ".off", ".dcm", ".hdpp", ".dentalcad", ".trx", ".prs", ".bds", ".cut", ".gna",
				Constants.THREESHAPEORDERFILE_INFO_FILEEXTENSION
			};

		public async Task AcquireSecondaryFilesAsync()
		{
			var lazyFolder = LazyFolder.Value;
			if (lazyFolder == null)
			{
				return;
			}

			// Only files directly inside the project folder are listed. The sync helper gets a
			// callback that edits the list under its lock and a callback that recomputes the state
			// and thumbnail afterwards.
			var secondary = await lazyFolder.GetFilesAsync(FolderDepth.Shallow, EnumerateSecondaryExtensions);
			await ManagedExtendedIOWatcher<ProjectFile>.SyncSecondaryFilesAsync(this, secondary,
				(p, a) => p.SyncAssociatedFiles(a), p => p.AssociatedFilesProcAsync());
		}

		#endregion
		#region Seriailzation logic

		/// <summary>
		/// Empty string when there is no project file.
		/// </summary>
		[JsonIgnore]
		public string LazyFilePath => LazyFile.Value?.Path ?? string.Empty;

		// Associated files here will filter some files out
		[JsonIgnore]
		private readonly List<LTSFile> _associatedFiles = [];

		/// <summary>
		/// The list is replaced under the lock; the state is recomputed after the lock is released,
		/// from a fresh snapshot.
		/// </summary>
		public void SetAssociatedFiles(IReadOnlyList<LTSFile> fs)
		{
			lock (_associatedFiles)
			{
				_associatedFiles.Clear();
				_associatedFiles.AddRange(fs);
			}
			SetProjectState();
		}

		/// <summary>
		/// Runs the action while holding the lock, so it may edit the list in place; reads through
		/// AssociatedFilesSnapshot wait until it is done.
		/// </summary>
		public void SyncAssociatedFiles(Action<List<LTSFile>> a)
		{
			lock (_associatedFiles) { a(_associatedFiles); }
		}

		[JsonIgnore]
		public List<LTSFile> AssociatedFilesSnapshot
		{
			// Returns a copy taken under the lock, so callers can enumerate it while other threads
			// change the list.
			get { lock (_associatedFiles) return _associatedFiles.ToList(); }
		}

		public async Task<List<LTSFile>> GetAssociatedFilesSnapshotAsync()
		{
			// Refreshes the secondary files from disk before copying.
			await AcquireSecondaryFilesAsync();

			// Important NOTE: this method must return a NEW instance for every invocation!
			// Do not let these lists be part of the listeners framework, since otherwise
			// WatchedSecondaryFiles/_uploadedFiles/_filteredFiles are duplicating their entries!
			List<LTSFile> lazyAssociatedFiles = new List<LTSFile>();
			foreach (var ltsFile in AssociatedFilesSnapshot)
			{
				lazyAssociatedFiles.Add(ltsFile);
			}

			return lazyAssociatedFiles;
		}

		public async Task<List<LTSFile>> GetExtendedAssociatedFilesSnapshotAsync()
		{
			var result = await GetAssociatedFilesSnapshotAsync();
			// Adds the project file itself to the refreshed list.
			result.Add(LazyFile.Value);
			return result;
		}

		public async Task SetLazyFileAsync(LTSFile file)
		{
			await LazyFile.SetAsync(file, enforce: true);
		}

		#endregion
		#region Handling IO

		/// <summary>
		/// One dispatcher for all projects, so every operation passed through PerformIOAsync or
		/// PerformAsync runs on it and is awaited until done.
		/// </summary>
		private static readonly AsyncTaskDispatcher Dispatcher = new();

		private async Task OnLazyFileChangedAsync(bool enforce, UIPropertyBase<LTSFile> self)
		{
			// The value is the project file; its parent folder becomes LazyFolder, and a null file
			// clears the folder.
			LTSFile newFolder = self.Value;
			if (newFolder == null)
				LazyFolder.Set(null, enforce: true);
			else
				LazyFolder.Set(await newFolder.GetParentAsync());
		}

		/// <summary>
		/// Static hooks run around each PerformIOAsync operation; while unset they act as completed
		/// tasks.
		/// </summary>
		public static Func<Task> StopWatchingIOAsync = null;
		public static Func<Task> StartWatchingIOAsync = null;

		public static async Task PerformIOAsync(Func<Func<ProjectFile, LTSFolder?, Configuration?, bool, Task<PortalResult>>, Task> operationAsync)
		{
			// The three steps run in order: stop watching, the operation, start watching again.
			// The operation gets SaveAsync as its save function; its exceptions are logged and
			// swallowed, so the watching step still runs.
			await Dispatcher.AddAndWaitUntilFinishedAsync(
				(_, __) => StopWatchingIOAsync?.Invoke() ?? Task.CompletedTask,
				async (_, __) =>
				{
					try
					{
						await operationAsync(SaveAsync);
					}
					catch (Exception ex) { RunningLog.Instance.LogException(ex); }
				},
				(_, __) => StartWatchingIOAsync?.Invoke() ?? Task.CompletedTask);
		}

		public static async Task<T?> PerformIOAsync<T>(Func<Func<ProjectFile, LTSFolder?, Configuration?, bool, Task<PortalResult>>, Task<T>> operationAsync)
		{
			// Same sequence as the overload without a result; when the operation throws, the
			// logged exception leaves the result at default(T).
			T? result = default;
			await Dispatcher.AddAndWaitUntilFinishedAsync(
				(_, __) => StopWatchingIOAsync?.Invoke() ?? Task.CompletedTask,
				async (_, __) =>
				{
					try
					{
						result = await operationAsync(SaveAsync);
					}
					catch (Exception ex) { RunningLog.Instance.LogException(ex); }
				},
				(_, __) => StartWatchingIOAsync?.Invoke() ?? Task.CompletedTask);
			return result;
		}

		public static async Task<T?> PerformAsync<T>(Func<Func<ProjectFile, LTSFolder?, Configuration?, bool, Task<PortalResult>>, Task<T>> operationAsync)
		{
			T? result = default;
			// Runs on the same dispatcher but without stopping or restarting file watching.
			await Dispatcher.AddAndWaitUntilFinishedAsync(async (_, __) =>
			{
				try
				{
					result = await operationAsync(SaveAsync);
				}
				catch (Exception ex) { RunningLog.Instance.LogException(ex); }
			});
			return result;
		}
		
		public static Action<string, EFileChange> IgnoreChangesProc = null;

		public static void IgnoreChanges(string file, EFileChange change)
		{
			// Forwards to the static hook; does nothing while it is unset.
			IgnoreChangesProc?.Invoke(file, change);
		}

		#endregion

		/// <summary>
		/// Runtime-only data for a project, filled from share.info and private.info by
		/// DeserializeAsync. PrivateData is never null because its validator replaces null with an
		/// empty PrivateExtension, while ShareInfo and TransferProgressData may be null.
		/// </summary>
		public class LocalDataExtension : PropertyChangedBase
		{
			[JsonIgnore]
			public readonly UIPropertyC<ShareInfo> ShareInfo;

			[JsonIgnore]
			public readonly UIPropertyC<PrivateExtension> PrivateData;

			[JsonIgnore]
			public readonly UIPropertyC<TransferProgress> TransferProgressData;

			public LocalDataExtension()
			{
				PrivateExtension ValidatePrivateData(PrivateExtension value, PropertyBase<PrivateExtension> self)
				{
					return value ?? new PrivateExtension();
				}

				ShareInfo = new UIPropertyC<ShareInfo>(UID("ShareInfo"), null, false);
				PrivateData = new UIPropertyC<PrivateExtension>(UID("PrivateData"), new UIPropertyCA<PrivateExtension>(ValidatePrivateData, new PrivateExtension(), null, null), false);
				TransferProgressData = new UIPropertyC<TransferProgress>(UID("TransferProgressData"), null, false);
			}
		}
	}
}

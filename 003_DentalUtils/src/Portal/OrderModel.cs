/*
 * Defines two view-model records whose values are held in UI property wrappers: OrderCadFile and
 * OrderLog. OrderCadFile keeps five picture slots, a selection index clamped to 0..4 and a picture
 * computed from that index. It derives Name from FileName by dropping the last extension, and
 * keeps ChargeNumber and NoChargeNumber in step through paired callbacks. Each constructor creates
 * a property before any computed property that receives it, because UIAutoCompute.Get is handed
 * the instances themselves. Properties marked JsonProperty go to Newtonsoft.Json, while derived
 * ones are marked JsonIgnore.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;
using System;

namespace Dental.Utils.Portal
{
    /// <summary>
    /// All getters are read-only, so callers change state only through the wrapper objects the
    /// constructor creates; replacing a wrapper is not possible after construction.
    /// </summary>
    public class OrderCadFile : PropertyChangedBase
    {
        #region ...[Construction]................................................
        public OrderCadFile()
        {
            ID = new UIPropertyS<Guid>(UID(nameof(ID)));

            // Each slot passes nameof(PictureIDs) to its UIPropertyCA; PictureIDs is the array
            // read from these five slots in the order a, b, c, d, e.
            PictureIDa = new UIPropertyN<Guid>(UID(nameof(PictureIDa)), 
                new UIPropertyCA<Guid?>(null, null, new[] { nameof(PictureIDs) }));
            PictureIDb = new UIPropertyN<Guid>(UID(nameof(PictureIDb)),
                                            new UIPropertyCA<Guid?>(null, null, new[] { nameof(PictureIDs) }));
            PictureIDc = new UIPropertyN<Guid>(UID(nameof(PictureIDc)),
                                            new UIPropertyCA<Guid?>(null, null, new[] { nameof(PictureIDs) }));
            PictureIDd = new UIPropertyN<Guid>(UID(nameof(PictureIDd)),
                                            new UIPropertyCA<Guid?>(null, null, new[] { nameof(PictureIDs) }));
            PictureIDe = new UIPropertyN<Guid>(UID(nameof(PictureIDe)),
                                            new UIPropertyCA<Guid?>(null, null, new[] { nameof(PictureIDs) }));

            HasMissingScreenshots = new UIPropertyS<bool>(UID(nameof(HasMissingScreenshots)));
            
            // ValidateSelectedPictureID is handed to this property's UIPropertyCA, so the index it
            // checks is the one ComputeSelectedPicture later uses to index the five-slot array.
            SelectedPictureID = new UIPropertyS<int>(UID(nameof(SelectedPictureID)), 
                new UIPropertyCA<int>(ValidateSelectedPictureID));
            // Must come after the five slots and SelectedPictureID: UIAutoCompute.Get receives
            // those instances, and any still unassigned here would be passed as null.
            SelectedPicture = new UIPropertyN<Guid>(UID(nameof(SelectedPicture)),
                UIAutoCompute.Get(PictureIDa, PictureIDb, PictureIDc, PictureIDd, PictureIDe, SelectedPictureID, ComputeSelectedPicture));

            FileID = new UIPropertyN<Guid>(UID(nameof(FileID)));
            FileName = new UIPropertyC<string>(UID(nameof(FileName)), dependencies: null, javascriptUpdates: false);
            // Same ordering rule as SelectedPicture: FileName has to exist before it is handed to
            // UIAutoCompute.Get for Name.
            Name = new UIPropertyC<string>(UID(nameof(Name)), UIAutoCompute.Get(FileName, ComputeName), false);

            // When ChargeNumber becomes null its callback marks NoChargeNumber true; any non-null
            // value, including an empty string, marks it false.
            ChargeNumber = new UIPropertyC<string>(UID(nameof(ChargeNumber)), 
                                                   new UIPropertyCA<string>(callback: (enforce, self) =>
                                                   {
                                                       // The lambda reads NoChargeNumber when it runs, not
                                                       // when it is built, so it may name the property
                                                       // assigned in the next statement.
                                                       NoChargeNumber.Set(self.Value == null, enforce: false);
                                                   }), javascriptUpdates: false);
            // The reverse direction: setting NoChargeNumber true clears ChargeNumber to null, and
            // setting it false keeps the current number or, if there is none, puts an empty string
            // in its place.
            NoChargeNumber = new UIPropertyS<bool>(UID(nameof(NoChargeNumber)),
                                                   new UIPropertyCA<bool>(callback: (enforce, self) =>
                                                   {
                                                       // Example: with ChargeNumber null, NoChargeNumber
                                                       // set to false writes an empty string;
                                                       // ChargeNumber's callback then sees a non-null value
                                                       // and writes false back, so both callbacks agree and
                                                       // a cascade settles.
                                                       ChargeNumber.Set(self.Value ? null : ChargeNumber.Value ?? string.Empty,
                                                                        enforce: false);
                                                   }));
            Weight = new UIPropertyN<decimal>(UID(nameof(Weight)));

            QCCorrectPart = new UIPropertyN<bool>(UID(nameof(QCCorrectPart)));
            QCFitAnalog = new UIPropertyN<bool>(UID(nameof(QCFitAnalog)));
            QCColor = new UIPropertyN<bool>(UID(nameof(QCColor)));
            QCAttachment = new UIPropertyN<bool>(UID(nameof(QCAttachment)));
            QCFlawsGaps = new UIPropertyN<bool>(UID(nameof(QCFlawsGaps)));
            QCScrewFit = new UIPropertyN<bool>(UID(nameof(QCScrewFit)));
            QCSheffield = new UIPropertyN<bool>(UID(nameof(QCSheffield)));
            QCConformity = new UIPropertyN<bool>(UID(nameof(QCConformity)));
            QCConfirmed = new UIPropertyS<bool>(UID(nameof(QCConfirmed)));

            // Each QC flag above has a matching Guid property here, paired by name in the Client
            // API region below.
            QCCorrectPartByID = new UIPropertyN<Guid>(UID(nameof(QCCorrectPartByID)));
            QCFitAnalogByID = new UIPropertyN<Guid>(UID(nameof(QCFitAnalogByID)));
            QCColorByID = new UIPropertyN<Guid>(UID(nameof(QCColorByID)));
            QCAttachmentByID = new UIPropertyN<Guid>(UID(nameof(QCAttachmentByID)));
            QCFlawsGapsByID = new UIPropertyN<Guid>(UID(nameof(QCFlawsGapsByID)));
            QCScrewFitByID = new UIPropertyN<Guid>(UID(nameof(QCScrewFitByID)));
            QCSheffieldByID = new UIPropertyN<Guid>(UID(nameof(QCSheffieldByID)));
            QCConformityByID = new UIPropertyN<Guid>(UID(nameof(QCConformityByID)));

            QCConfirmedBy = new UIPropertyC<string>(UID(nameof(QCConfirmedBy)), dependencies: null, javascriptUpdates: false);
            QCConfirmedByID = new UIPropertyN<Guid>(UID(nameof(QCConfirmedByID)));
            QCConfirmedBySignatureID = new UIPropertyN<Guid>(UID(nameof(QCConfirmedBySignatureID)));
            QCConfirmedUTC = new UIPropertyN<DateTime>(UID(nameof(QCConfirmedUTC)));

            // These mirror FileName, FileID and the five picture slots but are plain properties,
            // not tied to PictureIDs or SelectedPicture.
            VAFileName = new UIPropertyC<string>(UID(nameof(VAFileName)), dependencies: null, javascriptUpdates: false);
            VAFileID = new UIPropertyN<Guid>(UID(nameof(VAFileID)));
            VAPictureIDa = new UIPropertyN<Guid>(UID(nameof(VAPictureIDa)));
            VAPictureIDb = new UIPropertyN<Guid>(UID(nameof(VAPictureIDb)));
            VAPictureIDc = new UIPropertyN<Guid>(UID(nameof(VAPictureIDc)));
            VAPictureIDd = new UIPropertyN<Guid>(UID(nameof(VAPictureIDd)));
            VAPictureIDe = new UIPropertyN<Guid>(UID(nameof(VAPictureIDe)));

            HandlingTime = new UIPropertyN<int>(UID(nameof(HandlingTime)));
            CadFileModified = new UIPropertyS<bool>(UID(nameof(CadFileModified)));
        }
        #endregion

        #region ...[Computation].................................................
        /// <summary>
        /// Clamps any input into 0..4, the valid indexes of the five-entry PictureIDs array: 7
        /// becomes 4, -2 becomes 0, 3 stays 3.
        /// </summary>
        private int ValidateSelectedPictureID(int value, PropertyBase<int> self)
        {
            return Math.Min(Math.Max(0, value), 4);
        }

        /// <summary>
        /// Reads the current slot values through PictureIDs rather than its parameters; the
        /// parameters only match the properties passed to UIAutoCompute.Get. Example: index 2
        /// returns PictureIDc.Value, which may be null.
        /// </summary>
        public Guid? ComputeSelectedPicture(Guid? pictureIDa, Guid? pictureIDb, Guid? pictureIDc, Guid? pictureIDd, Guid? pictureIDe, int selectedPictureID)
        {
            return PictureIDs[selectedPictureID];
        }

        /// <summary>
        /// Strips only the last extension: "crown.v2.stl" gives "crown.v2", "crown" is returned
        /// unchanged, ".stl" gives an empty string because the dot is at position 0, and null or
        /// empty input gives an empty string.
        /// </summary>
        public string ComputeName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return string.Empty;

            var dotPos = fileName.LastIndexOf('.');
            return dotPos >= 0 ? fileName.Substring(0, dotPos) : fileName;
        }
        #endregion

        #region ...[Client API]..................................................
        [JsonProperty]
        public UIPropertyS<Guid> ID { get; }

        [JsonProperty]
        public UIPropertyN<Guid> PictureIDa { get; }
        [JsonProperty]
        public UIPropertyN<Guid> PictureIDb { get; }
        [JsonProperty]
        public UIPropertyN<Guid> PictureIDc { get; }
        [JsonProperty]
        public UIPropertyN<Guid> PictureIDd { get; }
        [JsonProperty]
        public UIPropertyN<Guid> PictureIDe { get; }

        [JsonProperty]
        public UIPropertyS<bool> HasMissingScreenshots { get; }

        /// <summary>
        /// Builds a new array on every read, so writing into the returned array does not change any
        /// slot; its index matches SelectedPictureID.
        /// </summary>
        [JsonIgnore]
        public Guid?[] PictureIDs => new[] { PictureIDa.Value, PictureIDb.Value, PictureIDc.Value, PictureIDd.Value, PictureIDe.Value };

        [JsonProperty]
        public UIPropertyS<int> SelectedPictureID { get; }
        /// <summary>
        /// Left out of JSON because its value follows from the picture slots and SelectedPictureID.
        /// </summary>
        [JsonIgnore]
        public UIPropertyN<Guid> SelectedPicture { get; }


        [JsonProperty]
        public UIPropertyN<Guid> FileID { get; }

        [JsonProperty]
        public UIPropertyC<string> FileName { get; }

        /// <summary>
        /// Left out of JSON because it derives from FileName through ComputeName.
        /// </summary>
        [JsonIgnore]
        public UIPropertyC<string> Name { get; }

        [JsonProperty]
        public UIPropertyC<string> ChargeNumber { get; }

        /// <summary>
        /// Left out of JSON; its value is kept in step with ChargeNumber by the constructor
        /// callbacks.
        /// </summary>
        [JsonIgnore]
        public UIPropertyS<bool> NoChargeNumber { get; }

        [JsonProperty]
        public UIPropertyN<decimal> Weight { get; }

        [JsonProperty]
        public UIPropertyN<bool> QCCorrectPart { get; }
        [JsonProperty]
        public UIPropertyN<Guid> QCCorrectPartByID { get; }

        [JsonProperty]
        public UIPropertyN<bool> QCFitAnalog { get; }
        [JsonProperty]
        public UIPropertyN<Guid> QCFitAnalogByID { get; }

        [JsonProperty]
        public UIPropertyN<bool> QCColor { get; }
        [JsonProperty]
        public UIPropertyN<Guid> QCColorByID { get; }

        [JsonProperty]
        public UIPropertyN<bool> QCAttachment { get; }
        [JsonProperty]
        public UIPropertyN<Guid> QCAttachmentByID { get; }

        [JsonProperty]
        public UIPropertyN<bool> QCFlawsGaps { get; }
        [JsonProperty]
        public UIPropertyN<Guid> QCFlawsGapsByID { get; }

        [JsonProperty]
        public UIPropertyN<bool> QCScrewFit { get; }
        [JsonProperty]
        public UIPropertyN<Guid> QCScrewFitByID { get; }

        [JsonProperty]
        public UIPropertyN<bool> QCSheffield { get; }
        [JsonProperty]
        public UIPropertyN<Guid> QCSheffieldByID { get; }

        [JsonProperty]
        public UIPropertyN<bool> QCConformity { get; }
        [JsonProperty]
        public UIPropertyN<Guid> QCConformityByID { get; }

        [JsonProperty]
        public UIPropertyS<bool> QCConfirmed { get; }
        [JsonProperty]
        public UIPropertyN<Guid> QCConfirmedByID { get; }
        [JsonProperty]
        public UIPropertyC<string> QCConfirmedBy { get; }
        [JsonProperty]
        public UIPropertyN<Guid> QCConfirmedBySignatureID { get; }
        [JsonProperty]
        public UIPropertyN<DateTime> QCConfirmedUTC { get; }

        [JsonProperty]
        public UIPropertyC<string> VAFileName { get; } 
        [JsonProperty]
        public UIPropertyN<Guid> VAFileID { get; }
        [JsonProperty]
        public UIPropertyN<Guid> VAPictureIDa { get; }
        [JsonProperty]
        public UIPropertyN<Guid> VAPictureIDb { get; }
        [JsonProperty]
        public UIPropertyN<Guid> VAPictureIDc { get; }
        [JsonProperty]
        public UIPropertyN<Guid> VAPictureIDd { get; }
        [JsonProperty]
        public UIPropertyN<Guid> VAPictureIDe { get; }

        [JsonProperty]
        public UIPropertyN<int> HandlingTime { get; }
        [JsonProperty]
        public UIPropertyS<bool> CadFileModified { get; }

        #endregion
    }

    /// <summary>
    /// Holds one log entry: the name in Field, the old and new bool values, a UTC time stamp and
    /// the user as both ID and display string.
    /// </summary>
    public class OrderLog : PropertyChangedBase
    {
        #region ...[Construction]................................................
        public OrderLog()
        {
            ID = new UIPropertyS<Guid>(UID(nameof(ID)));

            Field = new UIPropertyC<string>(UID(nameof(Field)), dependencies: null, javascriptUpdates: false);
            // Old and new values are stored as a pair so one entry records a single bool change of
            // the field named in Field.
            OldBoolValue = new UIPropertyN<bool>(UID(nameof(OldBoolValue)));
            NewBoolValue = new UIPropertyN<bool>(UID(nameof(NewBoolValue)));

            TimeStampUTC = new UIPropertyS<DateTime>(UID(nameof(TimeStampUTC)));
            UserID = new UIPropertyS<Guid>(UID(nameof(UserID)));

            User = new UIPropertyC<string> (UID(nameof(User)), dependencies: null, javascriptUpdates: false);
        }
        #endregion

        #region ...[Client API]..................................................
        [JsonProperty]
        public UIPropertyS<Guid> ID { get; }
        [JsonProperty]
        public UIPropertyC<string> Field { get; }
        [JsonProperty]
        public UIPropertyN<bool> OldBoolValue { get; }
        [JsonProperty]
        public UIPropertyN<bool> NewBoolValue { get; }
        [JsonProperty]
        public UIPropertyS<DateTime> TimeStampUTC { get; }
        [JsonProperty]
        public UIPropertyS<Guid> UserID { get; }
        [JsonProperty]
        public UIPropertyC<string> User { get; }
        #endregion
    }
}

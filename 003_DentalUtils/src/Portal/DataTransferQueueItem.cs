/*
 * Describes one queued file transfer to or from the portal, serialized through its DataContract
 * members. The direction follows from Folder: only the LTSFolder constructor sets it, so only that
 * constructor yields a download, while the other two leave Folder null and yield uploads. Every
 * public constructor funnels into the private one, which also derives a unique TemporaryFilename
 * from a counter shared by all instances. FileType classifies the transfer by substrings of the
 * request path. The generic subclass adds an arbitrary Payload to the same data.
 */
using Dental.Utils.Core.IO;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading;
using System.Runtime.Serialization;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Portal
{
    /// <summary>
    /// Pairs the server-side and client-side GUIDs of a project file; the setters are private, so
    /// values are fixed at construction.
    /// </summary>
    [DataContract]
    public struct ProjectFileID
    {
        public ProjectFileID(Guid server, Guid client)
        {
            Server = server;
            Client = client;
        }

        [DataMember]
        public Guid Server { get; private set; }
        [DataMember]
        public Guid Client { get; private set; }
    }

    [DataContract]
    public class DataTransferQueueItem
    {
        /// <summary>
        /// Process-wide counter, seeded from the clock at type load so that counter values differ
        /// between program runs.
        /// </summary>
        private static long _seed;

        /// <summary>
        /// Has no DataMember attribute, so it is not part of the serialized contract.
        /// </summary>
        public bool Aborted;

        static DataTransferQueueItem()
        {
            _seed = DateTime.Now.Ticks;
        }

        public bool IsUpload => Folder == null;
        public bool IsDownload => !IsUpload;
        public bool SuppressNotification { get; set; }

        public EDataTransferQueueItemType FileType
        {
            get
            {
                // The checks run in order and the first hit wins. For example,
                // "/Group/VarianceAnalysisUpload" must be tested before the general "/Group/"
                // test, or it would be reported as Worktype. A request containing
                // "/Group/OrderDownload" but with no ProjectFileID falls through to Worktype.
                if (ProjectFileID != null)
                {
                    if (Request.Contains("/Project/Upload") || Request.Contains("/Project/Download"))
                        return EDataTransferQueueItemType.Project;
                }

                if (ProjectFileID != null && Request.Contains("/Group/OrderDownload"))
                    return EDataTransferQueueItemType.OrderDownload;

                if (ProjectFileID != null && Request.Contains("/Project/OrderUpload"))
                    return EDataTransferQueueItemType.OrderUpload;

                if (Request.Contains("/Group/VarianceAnalysisUpload"))
                    return EDataTransferQueueItemType.VarianceAnalysisUpload;

                if (Request.Contains("/Group/"))
                    return EDataTransferQueueItemType.Worktype;

                if (Request.Contains("/Feedback/"))
                    return EDataTransferQueueItemType.Feedback;

                return EDataTransferQueueItemType.Unknown;
            }
        }

        [DataMember]
        public Guid ID { get; private set; }
        [DataMember]
        public ProjectFileID? ProjectFileID { get; private set; }
        [DataMember]
        public int GroupPosition { get; set; } = 0;
        [DataMember]
        public int GroupLength { get; set; } = 1;
        [DataMember]
        public string DisplayName { get; private set; }
        [DataMember]
        public string Request { get; private set; }
        [DataMember]
        public string Folder { get; private set; }
        [DataMember]
        public string Filename { get; private set; }
        [DataMember]
        public string SubFolder { get; private set; }
        [DataMember]
        public ulong FileSize { get; private set; }
        [DataMember]
        public string TemporaryFilename { get; private set; }

        [IgnoreDataMember]
        public bool HighPriority => ProjectFile.HighPriorityFiles.Any(ext => Filename.EndsWith(ext, StringComparison.InvariantCultureIgnoreCase));

        [IgnoreDataMember]
        public ISyncPropertyByType<float?> Progress { get; set; }

        private DataTransferQueueItem(string request, Guid id, ProjectFileID? projectFileID, string filename, string subFolder, string displayName, int pos, int count, ulong fileSize, string folder, bool suppressNotification)
        {
            Request = request;
            ID = id;
            Filename = filename;
            ProjectFileID = projectFileID;
            SubFolder = subFolder;
            FileSize = fileSize;
            GroupPosition = pos;
            GroupLength = count;
            DisplayName = displayName;
            Folder = folder;
            SuppressNotification = suppressNotification;

            // The extension comes from the last dot, and the hex counter goes after it. For id G,
            // "scan.stl" and counter 0x1A2B, this gives "G.stl1A2B". A name with no dot gives
            // "G1A2B". Interlocked.Increment keeps counter values distinct across threads.
            TemporaryFilename = id.ToString() + (filename.LastIndexOf('.') >= 0 ? filename.Substring(filename.LastIndexOf('.')) : string.Empty) + Interlocked.Increment(ref _seed).ToString("X");
        }


        /// <summary>
        /// Upload form: no folder and a file size of zero.
        /// </summary>
        public DataTransferQueueItem(string request, Guid id, ProjectFileID? projectFileID, string filename, string subFolder, string displayName, int pos = 0, int count = 1, bool suppressNotification = false)
            : this(request, id, projectFileID, filename, subFolder, displayName, pos, count, 0, null, suppressNotification)
        { }
        public DataTransferQueueItem(string request, Guid id, ProjectFileID? projectFileID, LTSFile file, string subFolder, string displayName, int pos = 0, int count = 1, bool suppressNotification = false)
            : this(request, id, projectFileID, file.Name, subFolder, displayName, pos, count, 0, null, suppressNotification)
        { }
        /// <summary>
        /// Download form: the folder path and the expected file size are recorded, which makes
        /// IsUpload false.
        /// </summary>
        public DataTransferQueueItem(string request, Guid id, ProjectFileID? projectFileID, LTSFolder folder, string filename, string subFolder, ulong filesize, string displayName, int pos = 0, int count = 1, bool suppressNotification = false)
            : this(request, id, projectFileID, filename, subFolder, displayName, pos, count, filesize, folder.Path, suppressNotification)
        { }
    }

    [DataContract]
    public class DataTransferQueueItemWithPayload<T> : DataTransferQueueItem
    {
        public DataTransferQueueItemWithPayload(string request, Guid id, ProjectFileID? projectFileID, string filename, string subFolder, string displayName, T payload, int pos = 0, int count = 1, bool suppressNotification = false)
            : base(request, id, projectFileID, filename, subFolder, displayName, pos, count, suppressNotification)
        {
            Payload = payload;
        }
        public DataTransferQueueItemWithPayload(string request, Guid id, ProjectFileID? projectFileID, LTSFile file, string subFolder, string displayName, T payload, int pos = 0, int count = 1, bool suppressNotification = false)
            : base(request, id, projectFileID, file, subFolder, displayName, pos, count, suppressNotification)
        {
            Payload = payload;

        }
        public DataTransferQueueItemWithPayload(string request, Guid id, ProjectFileID? projectFileID, LTSFolder folder, string filename, string subFolder, ulong filesize, string displayName, T payload, int pos = 0, int count = 1, bool suppressNotification = false)
            : base(request, id, projectFileID, folder, filename, subFolder, filesize, displayName, pos, count, suppressNotification)
        {
            Payload = payload;
        }

        public T Payload { get; set; }
    }
}

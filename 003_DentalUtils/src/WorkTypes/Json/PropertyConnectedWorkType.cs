/*
 * Extends ConfigObject<string> with a work-type Guid and a connection-type string, both written
 * through the base Set helper. The copy constructor, CopyTo and Reset each call the base version
 * first and then handle these two fields. Copying carries both values across, while Reset only
 * returns WorkTypeId to Guid.Empty.
 */
using Newtonsoft.Json;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils.WorkTypes.Json
{
    /// <summary>
    /// Represents a work type that is connected to a property through a reference ID.
    /// Inherits from ConfigObject<string> and serves as a data model for managing various configuration settings.
    /// </summary>
    public class PropertyConnectedWorkType : ConfigObject<string>
    {
        #region Constructor
        public PropertyConnectedWorkType() { }

        /// <summary>
        /// The base constructor copies the inherited state first, then the two fields are copied.
        /// </summary>
        public PropertyConnectedWorkType(PropertyConnectedWorkType source) : base(source)
        {
            WorkTypeId = source.WorkTypeId;
            ConnectType = source.ConnectType;
        }
        #endregion
        #region StorageMembers

        private Guid _workTypeId = Guid.Empty;
        /// <summary>
        /// New instances start with "ImplantType" as the connection type.
        /// </summary>
        private string _connectType = "ImplantType";
        #endregion
        #region PublicProperties
        public Guid WorkTypeId
        {
            get => _workTypeId;
            set => Set(ref _workTypeId, value);
        }
        public string ConnectType
        {
            get => _connectType;
            set => Set(ref _connectType, value);
        }
        #endregion

        #region ConfigObject Members

        /// <summary>
        /// Only copies the two extra fields when the destination is also a
        /// PropertyConnectedWorkType; other ConfigObject&lt;string&gt; targets get just the base
        /// copy.
        /// </summary>
        public override void CopyTo(ConfigObject<string> destination)
        {
            base.CopyTo(destination);
            if (destination is PropertyConnectedWorkType obj)
            {
                obj.WorkTypeId = WorkTypeId;
                obj.ConnectType = ConnectType;
            }
        }
        /// <summary>
        /// ConnectType keeps its current value here.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            WorkTypeId = Guid.Empty;
        }
        #endregion

    }
}

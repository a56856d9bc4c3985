using System;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;


namespace Dental.Utils.Models
{
    /// <summary>
    /// A base class for messages that can be sent between activities of different applications.
    /// </summary>
    public class NotificationBaseModel : PropertyChangedBase
    {
        /// <summary>
        /// Whether the processing of this message was successful.
        /// </summary>
        public UIPropertyS<bool> Success { get; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public NotificationBaseModel()
        {
            Success = new UIPropertyS<bool>(UID());
            // Each instance gets a freshly generated id as its default. It is nullable, so it can
            // be cleared or replaced when a message is restored.
            ID = new UIPropertyN<Guid>(UID(), new UIPropertyCA<Guid?>(defaultValue: Guid.NewGuid()));
            // Created starts at default(DateTime). Nothing in this constructor stamps the current
            // time.
            Created = new UIPropertyS<DateTime>(UID());
            Pending = new UIPropertyS<bool>(UID());
        }

        /// <summary>
        /// A unique id for each work order.
        /// </summary>
        public UIPropertyN<Guid> ID { get; }

        /// <summary>
        /// The local time when the message was created.
        /// </summary>
        public UIPropertyS<DateTime> Created { get; }

        /// <summary>
        /// <c>true</c> if the processing of the message is pending, <c>false</c> otherwise.
        /// </summary>
        public UIPropertyS<bool> Pending { get; }
    }
}

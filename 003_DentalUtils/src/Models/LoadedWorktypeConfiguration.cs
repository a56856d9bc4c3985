using System;
using System.Linq;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.WorkTypes.Json;


namespace Dental.Utils.Models
{
    /// <summary>
    /// A wrapper class for a work type configuration and information about its enabled/disabled state.
    /// </summary>
    public class LoadedWorktypeConfiguration : PropertyChangedBase
    {
        /// <summary>
        /// Guid defining the id of the work type configuration.
        /// </summary>
        public readonly UIPropertyS<Guid> Id;

        /// <summary>
        /// The timestamp when the work type configuration has been created.
        /// </summary>
        public readonly UIPropertyS<DateTime> Created;

        /// <summary>
        /// The display name of the work type configuration.
        /// </summary>
        public UIPropertyC<string> DisplayName { get; }

        /// <summary>
        /// The family name of the work type configuration.
        /// </summary>
        public UIPropertyC<string> FamilyName { get; }

        /// <summary>
        /// The work type configuration.
        /// </summary>
        public readonly UIPropertyC<Configuration> Configuration;

        /// <summary>
        /// Whether to hide away the work type configuration from certain user interfaces.
        /// </summary>
        public readonly UIPropertyS<bool> HiddenFromUser;

        /// <summary>
        /// Whether the work type configuration is in use (true), or not (false).
        /// </summary>
        public UIPropertyS<bool> IsEnabled;

        /// <summary>
        /// Flags the work type configuration as permanent (true), or as transient (false).
        /// Permanent work types will never be removed, transient ones may be removed at some point.
        /// </summary>
        public readonly UIPropertyS<bool> IsPermanent;

        /// <summary>
        /// Whether the work type configuration was loaded from an external location.
        /// </summary>
        public UIPropertyS<bool> IsExternal { get; }

        /// <summary>
        /// Whether at least one working type of the work type configuration supports multi-die mode.
        /// </summary>
        public readonly UIPropertyS<bool> HasMultiDie;

        /// <summary>
        /// Creates a <see cref="LoadedWorktypeConfiguration"/> instance initialized with a work type configuration id.
        /// </summary>
        /// <param name="id">The work type configuration id.</param>
        public LoadedWorktypeConfiguration(Guid id)
        {
            Id = new UIPropertyS<Guid>(UID());
            Created = new UIPropertyS<DateTime>(UID());
            DisplayName = new UIPropertyC<string>(UID());
            FamilyName = new UIPropertyC<string>(UID());
            HiddenFromUser = new UIPropertyS<bool>(UID());
            IsExternal = new UIPropertyS<bool>(UID());
            // Configurations are treated as permanent unless explicitly set otherwise.
            IsPermanent = new UIPropertyS<bool>(UID(), new UIPropertyCA<bool>(defaultValue: true));
            HasMultiDie = new UIPropertyS<bool>(UID());
            Configuration = new UIPropertyC<Configuration>(UID());

            Id.Set(id);
            // IsEnabled starts false. Neither constructor enables a configuration.
            IsEnabled = new UIPropertyS<bool>(UID());
        }

        /// <summary>
        /// Creates a <see cref="LoadedWorktypeConfiguration"/> instance initialized with a work type configuration.
        /// </summary>
        /// <param name="workTypeModel">The work type configuration.</param>
        public LoadedWorktypeConfiguration(Configuration workTypeModel) : this(workTypeModel.Id)
        {
            DisplayName.Set(workTypeModel.DisplayName.Value);
            FamilyName.Set(workTypeModel.FamilyName.Value);
            Configuration.Set(workTypeModel);
            HiddenFromUser.Set(workTypeModel.IsHidden);
            // True if at least one work type is not excluded from multi-die mode. An empty work
            // type list gives false.
            HasMultiDie.Set(workTypeModel.WorkTypes.Any(o => !o.ExcludeFromMultiDieMode));
        }

        /// <summary>
        /// Compares the <see cref="Id"/> equality of two instances.
        /// </summary>
        /// <param name="other">The instance to compare with.</param>
        public override bool Equals(object other)
        {
            // Identity depends only on Id, so two wrappers for the same configuration are equal
            // even when names or flags differ. Objects of other types fall back to reference
            // equality.
            return other is LoadedWorktypeConfiguration wt
                ? wt.Id.Value.Equals(Id.Value)
                : base.Equals(other);
        }

        /// <summary>
        /// Compares the <see cref="Id"/> equality of two instances.
        /// </summary>
        /// <param name="other">The other instance to compare with.</param>
        protected bool Equals(LoadedWorktypeConfiguration other)
        {
            // Throws if other is null.
            return Id.Value.Equals(other.Id.Value);
        }

        /// <summary>
        /// Computes the hash code of the instance based on the <see cref="Id"/> field.
        /// </summary>
        public override int GetHashCode()
        {
            // Hashes the Id so the result stays consistent with Equals. Id should not change while
            // an instance sits in a hashed collection.
            return Id.Value.GetHashCode();
        }
    }
}

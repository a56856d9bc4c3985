/*
 * Defines a carving preset with value equality over its name, flags, kind and four numeric
 * parameters, and a singleton manager that stores such presets in carvings.json. Edits go through
 * CarvingPresetManager.PatchAsync. It deletes, replaces or adds depending on whether the old or
 * new preset is built in or locked. It then always passes the same pair on to PrintStudioCore so
 * that it can react to the change.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.Logic;
using Dental.Utils.Managing;
using System;
using System.Numerics;
using System.Text.Json;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Dental.CAD.Logic.PrSt
{
    public class CarvingPreset : CarvingPresetBase, IEquatable<CarvingPreset>
    {
        [JsonConstructor]
        public CarvingPreset()
            : this(string.Empty, false, false, ECarving.Undefined, default, default, default, default) { }
        public CarvingPreset(string name, bool builtIn, bool locked, ECarving kind, float anglePhase, float area, float percentage, float height) : base(name, builtIn, locked, kind, anglePhase, area, percentage, height)
        {
        }

        /// <summary>
        /// Returns a new copy with the given name, marked locked and not built in; the original is
        /// left as it is.
        /// </summary>
        public CarvingPreset Lock(string newName)
            => new(newName, false, true, Kind, AnglePhase, Area, Percentage, Height);

        public bool Equals(CarvingPreset other)
        {
            // This == goes through the overloaded operator. That operator calls object.Equals, so
            // the null test does not recurse back into this method.
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // The float fields use Equals rather than ==, so two NaN values count as equal, which
            // keeps this consistent with GetHashCode.
            return Name == other.Name && BuiltIn == other.BuiltIn && Locked == other.Locked && Kind.Equals(other.Kind)
                   && AnglePhase.Equals(other.AnglePhase) && Area.Equals(other.Area) && Percentage.Equals(other.Percentage) && Height.Equals(other.Height);
        }
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((CarvingPreset)obj);
        }

        public override int GetHashCode()
        {
            // Combines the same eight fields that Equals compares, so equal presets get equal
            // hashes; a null Name contributes 0.
            var hashCode = Name != null ? Name.GetHashCode() : 0;
            hashCode = (hashCode * 397) ^ BuiltIn.GetHashCode();
            hashCode = (hashCode * 397) ^ Locked.GetHashCode();
            hashCode = (hashCode * 397) ^ Kind.GetHashCode();
            hashCode = (hashCode * 397) ^ AnglePhase.GetHashCode();
            hashCode = (hashCode * 397) ^ Area.GetHashCode();
            hashCode = (hashCode * 397) ^ Percentage.GetHashCode();
            hashCode = (hashCode * 397) ^ Height.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(CarvingPreset left, CarvingPreset right)
            => Equals(left, right);
        public static bool operator !=(CarvingPreset left, CarvingPreset right)
            => !Equals(left, right);
    }

    [Dental.Utils.Core.Singleton]
    public class CarvingPresetManager : DataManager<CarvingPreset>
    {
        /// <summary>
        /// The empty static constructor stops the runtime from running the field initializer early,
        /// so the instance is created on first access to Instance.
        /// </summary>
        private class Nested
        {
            static Nested() { }

            internal static readonly CarvingPresetManager SingletonInstance = new();
        }

        private CarvingPresetManager() : base("carvings.json", true) { }

        public override async Task PatchAsync(CarvingPreset old, CarvingPreset @new)
        {
            // Cases: if new is built in, old is deleted and nothing is added. If old is neither
            // built in nor locked, it is replaced in place, and this is skipped when both are the
            // same object. If old is built in or locked and new is not built in, new is added and
            // old stays.
            if(@new.BuiltIn) await DeleteAsync(old);
            else if(!old.BuiltIn && !old.Locked)
            {
                if(!ReferenceEquals(old, @new)) await ReplaceAsync(old, @new);
            }
            else
            {
                await AddAsync(@new);
            }

            await PrintStudioCore.Instance.PatchAsync(old, @new);
        }

        public static CarvingPresetManager Instance => Nested.SingletonInstance;
    }
}

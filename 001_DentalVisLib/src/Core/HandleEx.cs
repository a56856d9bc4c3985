/*
 * Wraps one eDentalObject handle with its own set of lowercase attributes, the set of handles it
 * depends on, a time stamp and a source string, and answers grammar attribute tests against it.
 * Attribute changes are mirrored into StateMachine.Instance.ObjectAttributeExistences, and
 * dependencies are resolved through StateMachine.Instance.GetHandleExOf, so the state machine must
 * already know the related handles. Serialize and the string constructor form a round trip in
 * which sections are separated by a NUL character and the items within a section by U+0002. Once
 * Invalidate or Dispose has run, attribute queries return false or null and attribute edits are
 * ignored.
 */
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.VisLib.Core;
using Dental.VisLib.Grammar;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Core.Algorithm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Dental.VisLib.Core
{
    public class HandleEx : Term, IDisposable
    {
        /// <summary>
        /// Default comparison method for attributes, if not otherwise specified.
        /// </summary>
        public const StringComparison AttributeComparison = StringComparison.OrdinalIgnoreCase;

        #region Null object singleton.

        /// <summary>
        /// Created by the static constructor with eDentalObject.Null, which leaves its attribute
        /// lock unset.
        /// </summary>
        public static readonly HandleEx Null;

        #endregion

        #region Hooks.

        public delegate bool CheckCF(string a);

        /// <summary>
        /// Optional callback for attributes with the 'cf$' prefix. TestAttribute passes it the name
        /// with the prefix removed, and when no hook is set such names fall through to the plain
        /// attribute set.
        /// </summary>
        public static CheckCF CheckCFHook;

        #endregion

        #region Construction and services.

        /// <summary>
        /// Guards _attributes. It is null for the Null handle, which is why Invalidate checks it
        /// before use.
        /// </summary>
        private readonly ReaderWriterLockSlim _attribLock;

        /// <summary>
        /// Collection of all attributes applicable to this handle. 
        /// </summary>
        private readonly HashSet<string> _attributes = new HashSet<string>();

        /// <summary>
        /// Collection of dependencies - items that can invalidate 
        /// this object.
        /// </summary>
        private readonly HashSet<HandleEx> _dependsOn = new HashSet<HandleEx>();

        /// <summary>
        /// Stack trace of where this object is created, for
        /// investigation purpose.
        /// </summary>
        private readonly string _ctorStackTrace;

        private readonly eDentalObject _handle;

        /// <summary>
        /// An SRC reference, used for some object, to avoid cyclic references.
        /// </summary>
        public bool DoNotSave = false;

        /// <summary>
        /// True if object need not be unloaded (comes from a state)
        /// </summary>
        public readonly bool Fixed;

        /// <summary>
        /// A flag set if this object is no longer valid.
        /// </summary>
        private bool _invalid;

        /// <summary>
        /// A data to be added by mesh algos for loop detection
        /// </summary>
        private long _time = 0;

        /// <summary>
        /// Handles for which this is true are never linked by AddDependencyOn and are skipped when
        /// dependencies are serialized.
        /// </summary>
        public bool CustomLifetimeManagement => DoNotSave || Fixed;

        /// <summary>
        /// Invalidates all attributes applicable to this object.
        /// </summary>
        public void Invalidate()
        {
            // A second call returns here, so the state machine entries are cleared only once.
            if (_invalid) 
                return;
            _invalid = true;
            // The Null handle has no lock and no attributes, so only the flag is set.
            if (_attribLock == null)
                return;

            // The attributes are copied and cleared under the write lock, and the state machine is
            // updated afterwards, so its callbacks run without the lock held.
            var attribs = new List<string>();
            _attribLock.EnterWriteLock();
            try
            {
                attribs = _attributes.ToList();
                _attributes.Clear();
            }
            finally
            {
                _attribLock.ExitWriteLock();
            }
            // Each former attribute is set to null in the state machine's existence table, which
            // differs from the false that RemoveAttribute writes.
            foreach(var attr in attribs)
                StateMachine.Instance.ObjectAttributeExistences.SetIfExists(
                    _handle,
                    d => d.SetIfExists(attr, p => p.Set(null)));
        }


        /// <summary>
        /// Invalidates first, while the lock still exists, then releases the lock. Later attribute
        /// calls return early on the invalid flag instead of touching the disposed lock.
        /// </summary>
        public void Dispose()
        {
            Invalidate();
            _attribLock?.Dispose();
        }


        #endregion

        /// <summary>
        /// The Null handle gets no lock. Because &amp;&amp; binds tighter than ||, DoNotSave is set
        /// either when the value is not a named enum member and carries both CF_SRC__Komposition
        /// and CF_SRC__Scan, or when the handle is null.
        /// </summary>
        public HandleEx(eDentalObject handle, bool @fixed= false)
        {
            Fixed = @fixed;
            _handle = handle;
            _ctorStackTrace = string.Empty;
            _attribLock = handle == eDentalObject.Null
                ? null
                : new ReaderWriterLockSlim();

            if (!Enum.IsDefined(typeof(eDentalObject), handle) &&
                handle.HasFlag(eDentalObject.CF_SRC__Komposition) &&
                handle.HasFlag(eDentalObject.CF_SRC__Scan) ||
                handle.IsNull())
                DoNotSave = true;
        }

        /// <summary>
        /// Call stack of where handle is constructed. This is a
        /// debug information only.
        /// </summary>
        public string CtorStackTrace => _ctorStackTrace;

        /// <summary>
        /// Handle of this entity.
        /// </summary>
        public eDentalObject Handle => _handle;

        /// <summary>
        /// Return a resource name of this handle
        /// </summary>
        public string ResourceName => _handle.DisplayName();

        #region Serialization.

        public const string StateMachineAttributePrefix = "sm$";
        public const string ConfigurationAttributePrefix = "cf$";

        private const char Delimiter = '\0';
        private const char SubDelimiter = '\u0002';

        /// <summary>
        /// Rebuilds a handle from Serialize output. Section 0 is the handle, section 1 is the stack
        /// trace, and every later section goes to ProcessSubSection. The split drops empty
        /// sections, which is why Serialize writes 'N/A' for an empty trace: that keeps the handle
        /// and the trace at positions 0 and 1.
        /// </summary>
        public HandleEx(string content)
        {
            if (string.IsNullOrEmpty(content))
                throw new ArgumentNullException(nameof(content));

            var sections = content.Split(new[] {Delimiter}, StringSplitOptions.RemoveEmptyEntries);
            _handle = sections[0].ParseAseDentalObject();
            if (_handle.IsNull())
            {
                // A handle that does not parse is passed as an unsigned number to
                // migrateDentalObject, or as 0 when it is not numeric. If migration fails, the
                // handle stays null and the object is marked invalid.
                if (Core3D_WinRT.API.migrateDentalObject(sections[0].AsUInt() ?? 0, out ulong newHandle) == eStatus.Success)
                {
                    _handle = newHandle.Cast();
                }
                else
                {
                    _invalid = true;
                }
            }
            _ctorStackTrace = sections.Length > 1 ? sections[1] : string.Empty;

            // Sub-sections are processed before the lock is created, so attributes go into the set
            // without locking.
            for (var i = 2; i < sections.Length; ++i)
                ProcessSubSection(sections[i]);

            _attribLock = _handle == eDentalObject.Null
                ? null
                : new ReaderWriterLockSlim();
        }

        public const string AttributesSection = "attr";
        public const string DependenciesSection = "dep";
        public const string TimeSection = "time";
        public const string SourceSection = "src";


        /// <summary>
        /// Dispatches one section by its first item, the section name, compared case-insensitively.
        /// Unknown names are ignored. For attributes, each item is lowercased, added and marked
        /// true in the state machine.
        /// </summary>
        private void ProcessSubSection(string content)
        {
            var subSections = content.Split(new[] {SubDelimiter}, StringSplitOptions.RemoveEmptyEntries);
            switch (subSections[0].ToLowerInvariant())
            {
                case AttributesSection:
                    for (var i = 1; i < subSections.Length; ++i)
                    {
                        
                        var attr = subSections[i].ToLowerInvariant();

                        _attributes.Add(attr);
                        StateMachine.Instance.ObjectAttributeExistences.SetIfExists(
                            _handle,
                            d => d.SetIfExists(attr, p => p.Set(true)));
                    }

                    break;

                // A dependency is linked only if the state machine already holds a HandleEx for
                // it. Otherwise it is logged and skipped.
                case DependenciesSection:
                    for (var i = 1; i < subSections.Length; ++i)
                    {
                        var h =  subSections[i].ParseAseDentalObject();
                        var depHandle = StateMachine.Instance.GetHandleExOf(h);
                        if (null == depHandle)
                        {
                            RunningLog.Instance.WriteLine(
                                "{0} *** Handle of {1} is not found to be originator of {2}",
                                nameof(HandleEx),
                                h.FriendlyNameOf(),
                                _handle.FriendlyNameOf());
                            continue;
                        }

                        _dependsOn.Add(depHandle);
                    }

                    break;

                // Items are read as hex and the last one that parses wins, so the item '1F' sets
                // 31. If none parses, the time is 0. The state machine hash table then receives
                // time.GetHashCode().
                case TimeSection:
                    var time = 0L;
                    for (var i = 1; i < subSections.Length; ++i)
                    {
                        if (subSections[i].AsHexLong() is long t)
                            time = t;
                        
                    }

                    Interlocked.Exchange(ref _time, time);
                    StateMachine.Instance.ObjectHashCodes.SetIfExists(_handle, p => p.Set(time.GetHashCode()));

                    break;

                // The last item becomes the source. A 'src' section with no item gives an empty
                // string.
                case SourceSection:
                    var file = string.Empty;
                    for (var i = 1; i < subSections.Length; ++i)
                        file = subSections[i];

                    _source = file;
                    break;
            }
        }


        /// <summary>
        /// Writes the sections in the order the string constructor reads them: handle, stack trace
        /// or 'N/A', attributes read under the read lock, dependencies, time in upper-case hex, and
        /// source.
        /// </summary>
        public string Serialize()
        {
            var sb = new StringBuilder();
            sb.Append(_handle.Serialize());

            sb.Append(Delimiter);
            sb.Append(string.IsNullOrEmpty(_ctorStackTrace) ? "N/A" : _ctorStackTrace);


            sb.Append(Delimiter);
            sb.Append(AttributesSection);
            _attribLock.EnterReadLock();
            try
            {
                foreach (var attr in _attributes)
                {
                    sb.Append(SubDelimiter);
                    sb.Append(attr);
                }
            }
            finally
            {
                _attribLock.ExitReadLock();
            }

            sb.Append(Delimiter);
            sb.Append(DependenciesSection);
            foreach (var h in _dependsOn)
            {
                // Custom-lifetime dependencies are left out of the saved links.
                if (h.CustomLifetimeManagement) 
                    continue;
                sb.Append(SubDelimiter);
                sb.Append(h.Handle.Serialize());
            }

            sb.Append(Delimiter);
            sb.Append(TimeSection);
            sb.Append(SubDelimiter);
            sb.Append(_time.ToString("X"));

            sb.Append(Delimiter);
            sb.Append(SourceSection);
            sb.Append(SubDelimiter);
            sb.Append(_source);

            return sb.ToString();
        }

        #endregion

        /// <summary>
        /// Creates Null first, then inverts Extensions.Mapper so that lowercased display names map
        /// back to their enum value. Dictionary.Add throws if two values differ only by case.
        /// </summary>
        static HandleEx()
        {
            Null = new HandleEx(eDentalObject.Null);
            Mapper = new Dictionary< string, eDentalObject>();
            foreach (var o2A in Extensions.Mapper)
                Mapper.Add(o2A.Value.ToLowerInvariant(), o2A.Key);
        }

        private static readonly Dictionary<string, eDentalObject> Mapper;

        /// <summary>
        /// Test if current handle contains presents attributes.
        /// </summary>
        /// <param name="a">Attribute to test.</param>
        /// <returns>
        /// True if attribute 'a' is present, false if otherwise.
        /// </returns>
        public override bool TestAttribute(string a)
        {
            // Checks run in a fixed order: built-in names, display names from Mapper, exact enum
            // names, the 'sm$' and 'cf$' prefixes, and only then the object's own attribute set.
            // An own attribute named like a built-in is therefore never reported by this method.
            if (_invalid)
                return false;

            if (_handle.IsNull())
                return false;

            a = a.ToLowerInvariant();
            switch (a)
            {
                case LowerAttrib:
                    return _handle.IsLower();
                case UpperAttrib:
                    return _handle.IsUpper();
                case "left":
                    return _handle.IsLeft();
                case "right":
                    return _handle.IsRight();
                case "closed":
                    return _handle.HasFlag(eDentalObject.Closed);
                case "inner":
                    return _handle.HasFlag(eDentalObject.Inner);
                case "outer":
                    return _handle.HasFlag(eDentalObject.Outer);
                case "front":
                    return _handle.HasFlag(eDentalObject.Front);

                case "marker":
                    return _handle.HasFlag(eDentalObject.Marker);
                case "mesh":
                    return _handle.HasFlag(eDentalObject.Mesh);
                case "plane":
                    return _handle.HasFlag(eDentalObject.Plane);
                case "polyline":
                    return _handle.HasFlag(eDentalObject.Polyline);
                case "point":
                    return _handle.HasFlag(eDentalObject.Point);
                case "polylinepoint":
                    return _handle.HasFlag(eDentalObject.PolylinePoint);
                case "everything":
                    return true;
                default:
                    if (Mapper.ContainsKey(a))
                        return _handle.HasIndexType(Mapper[a]);

                    // An enum name matches only when it is exactly this handle.
                    if (a.AsEnum<eDentalObject>() is eDentalObject p1)
                        return p1 == _handle;


                    // 'sm$' asks the global state machine instead of this object, so 'sm$foo'
                    // becomes a test of 'foo' there.
                    if (a.StartsWith(StateMachineAttributePrefix, StringComparison.OrdinalIgnoreCase))
                        return StateMachine.Instance.TestAttribute(a.Replace(StateMachineAttributePrefix, String.Empty));
                    if (a.StartsWith(ConfigurationAttributePrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        // The hook is copied to a local so that it cannot change between the null
                        // check and the call.
                        var hook = CheckCFHook;
                        if (hook != null)
                            return hook(a.Replace(ConfigurationAttributePrefix, String.Empty));
                    }


                    // The read lock is taken only if this thread does not already hold it, so the
                    // test also works inside a read-locked section.
                    var readLock = !_attribLock.IsReadLockHeld;
                    try
                    {
                        if (readLock)
                            _attribLock.EnterReadLock(); 
                        return _attributes.Contains(a);
                    }
                    finally
                    {
                        if (readLock)
                            _attribLock.ExitReadLock(); 
                    }
            }
        }

        /// <summary>
        /// Returns the rest of the first attribute that starts with the given prefix. For example,
        /// the prefix 'shade=' with the attribute 'shade=a2' gives 'a2'. It returns null when
        /// nothing matches or the object is invalid. With several matches, the pick depends on
        /// HashSet order, and Replace strips every occurrence of the prefix.
        /// </summary>
        public string TestIncompleteAttribute(string a)
        {
            if (_invalid)
                return null;

            if (_handle.IsNull())
                return null;

            a = a.ToLowerInvariant();
            var readLock = !_attribLock.IsReadLockHeld;
            try
            {
                if (readLock)
                    _attribLock.EnterReadLock();
                var attrib = _attributes.FirstOrDefault(attr => attr.StartsWith(a, StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrWhiteSpace(attrib))
                    attrib = attrib.Replace(a, string.Empty, StringComparison.OrdinalIgnoreCase);
                return attrib;
            }
            finally
            {
                if (readLock)
                    _attribLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Adds the lowercased name under the write lock, then marks it true in this handle's
        /// existence table. Adding a name that is already present leaves the set unchanged.
        /// </summary>
        public void AddAttribute(string a)
        {
            if (_invalid)
                return;

            if (Handle.IsNull())
                return;

            var lc = a.ToLowerInvariant();
            try
            {
                _attribLock.EnterWriteLock();
                _attributes.Add(lc);
            }
            finally
            {
                _attribLock.ExitWriteLock();
            }

            StateMachine.Instance.ObjectAttributeExistences.SetIfExists(
                _handle,
                d => d.SetIfExists(lc, p => p.Set(true)));
        }

        /// <summary>
        /// Mirrors AddAttribute: it removes the lowercased name and records false, not null, in the
        /// state machine.
        /// </summary>
        public void RemoveAttribute(string a)
        {
            if (_invalid)
                return;

            if (Handle.IsNull())
                return;

            var lc = a.ToLowerInvariant();

            try
            {
                _attribLock.EnterWriteLock();
                _attributes.Remove(lc);
            }
            finally
            {
                _attribLock.ExitWriteLock();
            }

            StateMachine.Instance.ObjectAttributeExistences.SetIfExists(
                _handle,
                d => d.SetIfExists(lc, p => p.Set(false)));
        }

        /// <summary>
        /// Identity is the handle alone. Two instances with the same handle are equal whatever
        /// their attributes, so a HashSet&lt;HandleEx&gt; holds one entry per handle.
        /// </summary>
        public override int GetHashCode()
        {
            return _handle.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Null, or anything that is not a HandleEx, compares unequal.
            return (obj as HandleEx)?._handle == _handle;
        }

        /// <summary>
        /// Prints three flag letters (i for invalid, f for fixed, d for do-not-save, '-' when
        /// unset), then the name and each attribute with a leading ', '. With attributes a and b,
        /// the tail is ': , a, b'.
        /// </summary>
        public override string ToString()
        {
            return (_invalid ? "i" : "-") +
                   (Fixed ? "f" : "-") +
                   (DoNotSave ? "d" : "-") +
                   _handle.FriendlyNameOf() + ": " + _attributes.Aggregate(string.Empty, (s, e) => s + ", " + e);
        }

        public HashSet<HandleEx> DependsOn => _dependsOn;


        /// <summary>
        /// Builds a fresh set on each call from the direct dependencies and, recursively, theirs.
        /// The cycle check in AddDependencyOn keeps this recursion finite for links made there.
        /// </summary>
        public IEnumerable<HandleEx> CompleteDependencies
        {
            get
            {
                var h = new HashSet<HandleEx>(_dependsOn);
                foreach (var o in _dependsOn)
                    h.UnionWith(o.CompleteDependencies);

                return h;
            }
        }

        public bool Invalid => _invalid;

        /// <summary>
        /// Links this handle to o and to everything o already depends on, flattening the chain: if
        /// B depends on C, adding B to A gives A the set {B, C}. A null handle is ignored.
        /// Self-links and cycles throw ArgumentException, an unknown handle throws
        /// ArgumentNullException, and custom-lifetime handles are not linked.
        /// </summary>
        public void AddDependencyOn(eDentalObject o)
        {

            if (o.IsNull())
                return;

            if (o == _handle)
            {
                throw new ArgumentException("Circular reference detected!");
            }

            var h = StateMachine.Instance.GetHandleExOf(o);
            if (null == h)
                throw new ArgumentNullException(nameof(o));

            if (h.CustomLifetimeManagement)
                return;

            if (h.CompleteDependencies.Contains(this))
                throw new ArgumentException("Circular reference detected!");

            _dependsOn.Add(h);
            _dependsOn.UnionWith(h.CompleteDependencies);
        }

        /// <summary>
        /// Atomic write of the time stamp that Serialize writes and GetNiceHash reads.
        /// </summary>
        public void SetTime(long time)
        {
            Interlocked.Exchange(ref _time, time);
        }

        string _source = string.Empty;
        /// <summary>
        /// May return quoted or unquoted string!
        /// </summary>
        public string Source => _source;

        public void SetSource(string value)
        {
            _source = value ?? string.Empty;
        }

        /// <summary>
        /// Strips '#CUSTOM:', everything up to the last backslash and the last extension, so
        /// '#CUSTOM:a\b\c.d.e' gives 'c.d'. A name without a dot is kept whole.
        /// </summary>
        public string FileName
        {
            get
            {
                var s = _source;
                if (string.IsNullOrEmpty(s))
                {
                    return s;
                }
                s = s.Replace("#CUSTOM:", string.Empty);
                s = s.Substring(s.LastIndexOf('\\') + 1);
                if (s.Contains("."))
                {
                    s = s.Substring(0, s.LastIndexOf('.'));
                }
                return s;
            }
        }
        public long Time => _time;


        /// <summary>
        /// The source without the '#CUSTOM:' marker, or an empty string when no source is set.
        /// </summary>
        public string FileSource => _source?.Replace("#CUSTOM:", string.Empty) ?? string.Empty;


        public string SourceUI => _source?.Replace("#CUSTOM:", string.Empty) ?? string.Empty;

        #region HashCode.

        /// <summary>
        /// Derived from the time stamp only, not from the handle.
        /// </summary>
        public int GetNiceHash() { return HashCodes.Create(Time).NiceHashCode; }

        #endregion
    }
}

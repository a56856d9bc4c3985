/*
 * Derived property that keeps its dependencies as getter functions and resolves them into concrete
 * source properties on each Link. The first non-null target passed to Link is recorded. Link then
 * re-resolves the sources, registers its Link handler in the BackLinks of newly resolved ones and
 * removes it from replaced or dropped ones. _links holds the current resolved sources and is also
 * the lock object.
 */
using System;
using System.Collections.Generic;
using Dental.Utils.Core;

namespace Dental.Utils.MVVM.ManagedProperties.Chains.Multi
{
    public class UIMultiChainImpl<T> : UIPropertyCA<T>, IAutoCompute<T>
    {
        private readonly Func<IProperty>[] _dependsOn;
        private readonly IProperty[] _links;
        private ISyncPropertyByType<T> _target;

        internal UIMultiChainImpl(Func<IProperty>[] dependsOn, PropertyBase<T>.Validator validator) : base(
            validator,
            default
        )
        {
            _dependsOn = dependsOn;
            _links = new IProperty[_dependsOn.Length];
        }

        internal UIMultiChainImpl(Func<IProperty>[] dependsOn, PropertyBase<T>.Validator validator,
            UIPropertyBase<T>.OnChanged callback) : base(callback, validator, default)
        {
            _dependsOn = dependsOn;
            _links = new IProperty[_dependsOn.Length];
        }

        internal UIMultiChainImpl(Func<IProperty>[] dependsOn, PropertyBase<T>.Validator validator, UIPropertyBase<T>.OnChangedEx callback) : base(callback, validator, default)
        {
            _dependsOn = dependsOn;
            _links = new IProperty[_dependsOn.Length];
        }

        public void Link(ISyncPropertyByType<T> p)
        {
            ISyncPropertyByType<T> t;

            lock (_links)
            {
                if (_target == null)
                {
                    _target = p;
                }
                else if (_target != p && p != null)
                {
                    // A second, different target is only logged; the first target stays in place.
                    RunningLog.Instance.WriteLine("{0} *** The target property is modified", nameof(Link));
                }

                if (_target == null) return;

                t = _target;

                var j = 0;
                List<IProperty> newLinks = [];

                foreach (var dep in _dependsOn)
                {
                    IProperty link;

                    try
                    {
                        link = dep();
                    }
                    catch (NullReferenceException ex)
                    {
                        RunningLog.Instance.LogException(ex);
                        link = null;
                    }

                    // Null sources are skipped without advancing j, so resolved links are packed
                    // at the front of _links and a dropped source shifts later ones down a slot.
                    if (link == null) continue;

                    var oldLink = _links[j];

                    if (link != oldLink)
                    {
                        if (oldLink != null)
                            oldLink.BackLinks.Remove(Link);
                        newLinks.Add(link);
                        _links[j] = link;
                    }

                    j++;
                }

                // Slots past the last resolved source are unsubscribed and cleared. For example,
                // three getters with one returning null give j = 2, so slot 2 is emptied.
                for (; j < _links.Length; j++)
                {
                    _links[j]?.BackLinks.Remove(Link);
                    _links[j] = null;
                }

                // Additions run after all removals, so a property that leaves one slot and enters
                // another ends with an Add as its last change.
                foreach (var newLink in newLinks)
                {
                    newLink.BackLinks.Add(Link);
                }
            }

            // Only the null-argument path refreshes the target, using the copy taken under the
            // lock, so UpdateSelfAndDependent runs without holding it.
            if (p == null)
            {
                t.UpdateSelfAndDependent();
            }
        }

        public void Update()
        {
            Link(null);
        }

        private void Link(IProperty source)
        {
            Link(null);
        }
    }
}

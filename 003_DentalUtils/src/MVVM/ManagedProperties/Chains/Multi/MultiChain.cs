/*
 * Builds derived properties whose value is computed from one to eight source properties, and keeps
 * their change subscriptions in step with those sources. Each Get overload wraps the source
 * getters in a Func<IProperty> array and builds a validator lambda that reads every source through
 * GetV and passes the values to the compute function. MultiChainImpl holds that array and attaches
 * to a single target property on the first non-null Link call. Each later Link call re-resolves
 * the getters, moves its back-link handler from old source properties to new ones, and then asks
 * the target to update itself and its dependents.
 */
using System;
using System.Collections.Generic;
using Dental.Utils.Core;

namespace Dental.Utils.MVVM.ManagedProperties.Chains.Multi
{
    public static class MultiChain
    {
        /// <summary>
        /// Reads one source for the compute lambdas. A getter that returns null yields default(T),
        /// and a getter that throws NullReferenceException (for example, because an intermediate
        /// object on its path is null) is logged and also yields default(T), so one broken source
        /// never stops the computation.
        /// </summary>
        private static T GetV<T> (Func<IPropertyByType<T>> f)
        {
            try
            {
                var p = f ();
                return p != null ? p.ReadonlyValue : default;
            } 
            catch(NullReferenceException e)
            {
                RunningLog.Instance.LogException(e);
                return default;
            }
        }

        /// <summary>
        /// Single-source form with no compute function: the chain's value is the source's value as
        /// is.
        /// </summary>
        public static MultiChainImpl<T> Get<T>(Func<IPropertyByType<T>> p1)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1 }, (value, self) => GetV<T>(p1));
        }

        /// <summary>
        /// The validator ignores its value and self arguments and always recomputes from the
        /// sources. The 2 to 8 source overloads below follow the same pattern, and the order of the
        /// getter array matches the order of the compute arguments.
        /// </summary>
        public static MultiChainImpl<T> Get<T,T1>(Func<IPropertyByType<T1>> p1, Func<T1 ,T> compute)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1 }, (value, self) => compute (GetV<T1> (p1)));
        }

        public static MultiChainImpl<T> Get<T,T1,T2>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<T1,T2,T> compute)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1,p2 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2)));
        }

        public static MultiChainImpl<T> Get<T, T1, T2, T3>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func <IPropertyByType<T3>> p3, Func<T1,T2,T3, T> compute)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2, p3 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3)));
        }

        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<T1, T2, T3,T4,T> compute)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2, p3,p4 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3),GetV<T4>(p4)));
        }
     

        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4,T5>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5,Func<T1, T2, T3, T4,T5,T> compute)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2, p3, p4, p5 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4),GetV<T5>(p5)));
        }


        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5,T6>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<IPropertyByType<T6>> p6, Func<T1, T2, T3, T4, T5,T6, T> compute)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2, p3, p4, p5, p6 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5), GetV<T6>(p6)));
        }


        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6,T7>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<IPropertyByType<T6>> p6, Func<IPropertyByType<T7>> p7, Func<T1, T2, T3, T4, T5, T6, T7, T> compute)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2, p3, p4, p5, p6, p7 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5), GetV<T6>(p6), GetV<T7>(p7)));
        }

        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6,T7,T8>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<IPropertyByType<T6>> p6, Func<IPropertyByType<T7>> p7, Func<IPropertyByType<T8>> p8, Func<T1, T2, T3, T4, T5, T6,T7,T8, T> compute)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2, p3, p4, p5, p6, p7, p8 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5), GetV<T6>(p6), GetV<T7>(p7), GetV<T8>(p8)));
        }




        /// <summary>
        /// Same overloads as above, with an OnChanged callback passed through to the base property.
        /// </summary>
        public static MultiChainImpl<T> Get<T>(Func<IPropertyByType<T>> p1, Property<T>.OnChanged callback)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1 }, (value, self) => GetV<T>(p1), callback);
        }

        public static MultiChainImpl<T> Get<T, T1>(Func<IPropertyByType<T1>> p1, Func<T1, T> compute, Property<T>.OnChanged callback)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1 }, (value, self) => compute(GetV<T1>(p1)), callback);
        }

        public static MultiChainImpl<T> Get<T, T1, T2>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<T1, T2, T> compute, Property<T>.OnChanged callback)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2)), callback);
        }

        public static MultiChainImpl<T> Get<T, T1, T2, T3>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<T1, T2, T3, T> compute, Property<T>.OnChanged callback)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2, p3 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3)), callback);
        }

        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<T1, T2, T3, T4, T> compute, Property<T>.OnChanged callback)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2, p3, p4 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4)), callback);
        }


        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<T1, T2, T3, T4, T5, T> compute, Property<T>.OnChanged callback)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2, p3, p4, p5 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5)), callback);
        }


        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<IPropertyByType<T6>> p6, Func<T1, T2, T3, T4, T5, T6, T> compute, Property<T>.OnChanged callback)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2, p3, p4, p5, p6 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5), GetV<T6>(p6)), callback);
        }


        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6, T7>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<IPropertyByType<T6>> p6, Func<IPropertyByType<T7>> p7, Func<T1, T2, T3, T4, T5, T6, T7, T> compute, Property<T>.OnChanged callback)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2, p3, p4, p5, p6, p7 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5), GetV<T6>(p6), GetV<T7>(p7)), callback);
        }

        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6, T7, T8>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<IPropertyByType<T6>> p6, Func<IPropertyByType<T7>> p7, Func<IPropertyByType<T8>> p8, Func<T1, T2, T3, T4, T5, T6, T7, T8, T> compute, Property<T>.OnChanged callback)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2, p3, p4, p5, p6, p7, p8 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5), GetV<T6>(p6), GetV<T7>(p7), GetV<T8>(p8)), callback);
        }


        /// <summary>
        /// Same overloads again, with an OnChangedEx callback.
        /// </summary>
        public static MultiChainImpl<T> Get<T>(Func<IPropertyByType<T>> p1, Property<T>.OnChangedEx callback)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1 }, (value, self) => GetV<T>(p1), callback);
        }

        public static MultiChainImpl<T> Get<T, T1>(Func<IPropertyByType<T1>> p1, Func<T1, T> compute, Property<T>.OnChangedEx callback)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1 }, (value, self) => compute(GetV<T1>(p1)), callback);
        }

        public static MultiChainImpl<T> Get<T, T1, T2>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<T1, T2, T> compute, Property<T>.OnChangedEx callback)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2)), callback);
        }

        public static MultiChainImpl<T> Get<T, T1, T2, T3>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<T1, T2, T3, T> compute, Property<T>.OnChangedEx callback)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2, p3 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3)), callback);
        }

        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<T1, T2, T3, T4, T> compute, Property<T>.OnChangedEx callback)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2, p3, p4 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4)), callback);
        }


        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<T1, T2, T3, T4, T5, T> compute, Property<T>.OnChangedEx callback)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2, p3, p4, p5 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5)), callback);
        }


        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<IPropertyByType<T6>> p6, Func<T1, T2, T3, T4, T5, T6, T> compute, Property<T>.OnChangedEx callback)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2, p3, p4, p5, p6 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5), GetV<T6>(p6)), callback);
        }


        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6, T7>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<IPropertyByType<T6>> p6, Func<IPropertyByType<T7>> p7, Func<T1, T2, T3, T4, T5, T6, T7, T> compute, Property<T>.OnChangedEx callback)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2, p3, p4, p5, p6, p7 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5), GetV<T6>(p6), GetV<T7>(p7)), callback);
        }

        public static MultiChainImpl<T> Get<T, T1, T2, T3, T4, T5, T6, T7, T8>(Func<IPropertyByType<T1>> p1, Func<IPropertyByType<T2>> p2, Func<IPropertyByType<T3>> p3, Func<IPropertyByType<T4>> p4, Func<IPropertyByType<T5>> p5, Func<IPropertyByType<T6>> p6, Func<IPropertyByType<T7>> p7, Func<IPropertyByType<T8>> p8, Func<T1, T2, T3, T4, T5, T6, T7, T8, T> compute, Property<T>.OnChangedEx callback)
        {
            return new MultiChainImpl<T>(new Func<IProperty>[] { p1, p2, p3, p4, p5, p6, p7, p8 }, (value, self) => compute(GetV<T1>(p1), GetV<T2>(p2), GetV<T3>(p3), GetV<T4>(p4), GetV<T5>(p5), GetV<T6>(p6), GetV<T7>(p7), GetV<T8>(p8)), callback);
        }
    }

    /// <summary>
    /// Chain property that keeps one back-link on each currently resolved source property. A change
    /// in any source re-runs Link, which re-resolves the sources and refreshes the target.
    /// </summary>
    public class MultiChainImpl<T> : PropertyCA<T>, IAutoCompute<T>
    {
        /// <summary>
        /// Source getters. They are evaluated again on every Link call, so a source reached through
        /// a changing object path is picked up once that path changes.
        /// </summary>
        private readonly Func<IProperty>[] _dependsOn;
        /// <summary>
        /// Resolved sources, compacted to the front with trailing nulls. Its length equals
        /// _dependsOn.Length. It also serves as the lock object for Link.
        /// </summary>
        private readonly IProperty[] _links;
        /// <summary>
        /// Set by the first non-null Link argument and not replaced afterwards.
        /// </summary>
        private ISyncPropertyByType<T> _target;


        /// <summary>
        /// The three constructors differ only in which callback, if any, they pass to the base
        /// class.
        /// </summary>
        internal MultiChainImpl(Func<IProperty>[] dependsOn, PropertyBase<T>.Validator validator) : base (validator, default)
        {
            _dependsOn = dependsOn;
            _links = new IProperty[_dependsOn.Length];
        }

        internal MultiChainImpl(Func<IProperty>[] dependsOn, PropertyBase<T>.Validator validator, Property<T>.OnChanged callback) : base(callback, validator, default)
        {
            _dependsOn = dependsOn;
            _links = new IProperty[_dependsOn.Length];
        }

        internal MultiChainImpl(Func<IProperty>[] dependsOn, PropertyBase<T>.Validator validator, Property<T>.OnChangedEx callback) : base(callback, validator, default)
        {
            _dependsOn = dependsOn;
            _links = new IProperty[_dependsOn.Length];
        }



#pragma warning disable VSTHRD110, VSTHRD002
        //Обновление связей
        public void Link (ISyncPropertyByType<T> p)
        {
            ISyncPropertyByType<T> target; //если здесь будет P то тогда тут копия значения может быть затерта старым Target
            // Serialises re-linking so that concurrent source changes cannot interleave their
            // edits to _links and the BackLinks collections.
            lock (_links)
            {
                //первый вызов устанавливает мишень и дальше она остается неизменной
                if (_target == null)
                {
                    _target = p;
                }
                else if (_target != p && p != null )
                {
                    // The new target is only logged. _target keeps the first property it was
                    // given.
                    RunningLog.Instance.WriteLine("{0} *** The target property is modified", nameof(Link));
                }
   

                // Until a target has been supplied, Link(null) from Update or a back-link does
                // nothing.
                if (_target == null) return;
                // Copied under the lock so that the update call after the lock uses the same
                // target that was linked.
                target = _target;
                var cnt = 0; //счетчик активных ссылок. Попутно собирает новые ссылки из депенденсов
                var newLinks = new List<IProperty>();
                foreach (var d in _dependsOn)
                {
                    IProperty pd;
                    try
                    {
                        // A getter that throws NullReferenceException counts as an unresolved
                        // source and is skipped like a null one.
                        pd = d();
                    }
                    catch(NullReferenceException e)
                    {
                        RunningLog.Instance.LogException(e);
                        pd = null;
                    }

                    // Null sources take no slot. With getters [A, null, C], _links becomes [A, C,
                    // null], so slot indexes do not match getter indexes.
                    if (pd != null)
                    {

                        var p0 = _links[cnt]; //если эти две ссылки различаются то ссылка в _links была создана или изменена.
                        // A slot changes when the resolved property at that position differs from
                        // the last run. Only changed slots touch BackLinks, so stable sources keep
                        // their single subscription.
                        if (pd != p0)
                        {
                            p0?.BackLinks.Remove(Link); //удаляем связь в старом
                            newLinks.Add(pd);
                            _links[cnt] = pd;
                        }

                        cnt++;
                    }
                }

                // Clears slots left over when fewer sources resolve than last time, for example
                // when [A, C] shrinks to [A].
                for (;cnt < _links.Length; cnt++) //удаляем лишние 
                {
                    _links[cnt]?.BackLinks.Remove(Link);
                    _links[cnt] = null;
                }

                // Adding runs only after all removals. A property that moved to another slot (from
                // [A, C] to [B, A, C], A loses its link at slot 0) therefore gets its link back
                // here and is not left unsubscribed.
                foreach(var l in newLinks) //добавляем связи ко всем новым
                {
                    l.BackLinks.Add(Link);
                }
            }
            // Runs outside the lock and only for refresh calls (p == null). The first attach with
            // a real target only wires the links and does not push an update.
            if (p == null) target.UpdateSelfAndDependent();
        }
#pragma warning restore VSTHRD110, VSTHRD002

        /// <summary>
        /// Re-resolves the sources and recomputes the target. It does nothing before a target has
        /// been linked.
        /// </summary>
        public void Update()
        {
            Link(null);
        }

        /// <summary>
        /// Back-link handler registered on each source. It ignores which property fired and runs a
        /// full refresh.
        /// </summary>
        private void Link(IProperty a)
        {
            Link(null);
        }
    }

}

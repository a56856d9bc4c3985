/*
 * Keeps undo and redo stacks of snapshots, each an array of TIn converted from TOut items plus a
 * UTC stamp and a caption. BackupData pushes a snapshot and clears redo history, both here and
 * through the shared AllUndoRedoProviders hook. UndoImplAsync pops a snapshot and, for each entry,
 * finds the live object with BackConversion, records its current state with Actualize into a new
 * snapshot, then applies the stored state with SyncDataAsync; the new snapshot goes onto the redo
 * stack, and RedoImplAsync mirrors this. The _inTransition flag stops overlapping steps, and after
 * each stack change the CanUndo, CanRedo and caption properties are refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core.Sync;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Core.UndoRedo
{
    public abstract class UndoRedoProviderBase<TIn, TOut> : IUndoRedoProvider
        where TOut : class
    {
        /// <summary>
        /// Stays set through all awaits of an undo or redo, so a backup raised during SyncDataAsync
        /// is refused and a second undo or redo throws instead of interleaving.
        /// </summary>
        bool _inTransition = false;


        abstract protected TOut BackConversion(TIn src);
        abstract protected TIn Conversion(TOut src);
        abstract protected TIn Actualize(TOut src1, TIn src2);
        abstract protected Task SyncDataAsync(TOut dst, TIn src, bool undo);



        /// <summary>
        /// Each entry holds the snapshot, its creation stamp and its caption; the stamp and caption
        /// stay the same as the entry moves between stacks.
        /// </summary>
        protected readonly Stack<Tuple<TIn[], DateTime/*propagation stamp*/, string>> redos = new();
        protected readonly Stack<Tuple<TIn[], DateTime/*propagation stamp*/, string>> undos = new();

        /// <summary>
        /// Prefix of the resource keys, giving UndoRedoAction_Undo and UndoRedoAction_Redo; a
        /// subclass may change it.
        /// </summary>
        protected string UndoRedoCaptionBase = "UndoRedoAction_";

        protected UndoRedoProviderBase()
        {
            // Caption text is the top entry's stamp in ticks as hex, the literal #SEP#, then the
            // resource text built with that entry's caption; an empty stack gives an empty string.
            UndoCaption = new Property<string>(AutoCompute.Get(
                () =>
                {
                    return
                        undos.Any() ?
                            $"{UndoTimestampUTC().Ticks.ToString("X")}#SEP#{Resources.GetString($"{UndoRedoCaptionBase}Undo", undos.Peek().Item3 ?? string.Empty)}" :
                            string.Empty;
                }
            ));
            RedoCaption = new Property<string>(AutoCompute.Get(
                () =>
                {
                    return
                        redos.Any() ?
                            $"{RedoTimestampUTC().Ticks.ToString("X")}#SEP#{Resources.GetString($"{UndoRedoCaptionBase}Redo", redos.Peek().Item3 ?? string.Empty)}" :
                            string.Empty;
                }
            ));

            CanUndo = new Property<bool>(AutoCompute.Get(
                () =>
                {
                    return undos.Any();
                }
            ));
            CanRedo = new Property<bool>(AutoCompute.Get(
                () =>
                {
                    return redos.Any();
                }
            ));

            // Derived from CanUndo and CanRedo: true only when some history exists and the
            // subclass reports it as not saved in history.
            NoHistoryEvents = new Property<bool>(AutoCompute.Get(
                CanUndo,
                CanRedo,
                (canUndo, canRedo) =>
                    {
                        return (canUndo || canRedo) && NotSavedInHistory();
                    }
                ));
        }



        public Property<bool> CanUndo { get; }
        public Property<bool> CanRedo { get; }
        public Property<string> UndoCaption { get; }
        public Property<string> RedoCaption { get; }

        public async Task UndoAsync()
        {
            await UndoImplAsync();
        }
        public async Task RedoAsync()
        {
            await RedoImplAsync();
        }

        /// <summary>
        /// Each stack change here and below is followed by refreshing the properties that read the
        /// stacks.
        /// </summary>
        public virtual void CleanHistory()
        {
            undos.Clear();
            redos.Clear();

            CanUndo.UpdateSelfAndDependent();
            CanRedo.UpdateSelfAndDependent();
            UndoCaption.UpdateSelfAndDependent();
            RedoCaption.UpdateSelfAndDependent();
        }
        /// <summary>
        /// An empty undo stack reports MinValue and an empty redo stack MaxValue.
        /// </summary>
        public DateTime UndoTimestampUTC()
        {
            return
                undos.Any() ?
                    undos.Peek().Item2 :
                    DateTime.MinValue;
        }
        public DateTime RedoTimestampUTC()
        {
            return
                redos.Any() ?
                    redos.Peek().Item2 :
                    DateTime.MaxValue;
        }
        /// <summary>
        /// Moves entries between the stacks without changing any data. Example: undos stamped 1, 2,
        /// 3 with 3 on top, start = 2 and end = 2; the first loop moves 3 then 2 to redos and stops
        /// at 1; the second moves 2 back and stops at 3, leaving undos 1, 2 and redos 3.
        /// </summary>
        public void BalanceByTimeUTC(DateTime start, DateTime end)
        {
            while (true)
            {
                if (!undos.TryPeek(out var item) || item.Item2 < start)
                {
                    break;
                }

                undos.Pop();
                redos.Push(item);
            }

            while (true)
            {
                if (!redos.TryPeek(out var item) || item.Item2 > end)
                {
                    break;
                }

                redos.Pop();
                undos.Push(item);
            }

            CanUndo.UpdateSelfAndDependent();
            CanRedo.UpdateSelfAndDependent();
            UndoCaption.UpdateSelfAndDependent();
            RedoCaption.UpdateSelfAndDependent();
        }



        public async Task<List<TOut>> UndoImplAsync()
        {
            // Throws if another undo or redo on this provider is still running.
            if (_inTransition)
            {
                throw new Exception("Invalid sequence of calls is detected");
            }



            List<TOut> r = new();

            // An empty history returns an empty list and leaves the flag untouched.
            if (!undos.Any())
            {
                return r;
            }



            try
            {
                _inTransition = true;


                // The pop and its property refresh happen before any data moves, so CanUndo
                // already reflects it while the undo runs.
                var undo = undos.Pop();
                CanUndo.UpdateSelfAndDependent();
                UndoCaption.UpdateSelfAndDependent();
                // Filled with each object's current state, so the redo entry restores what this
                // undo is about to overwrite.
                var redo = new TIn[undo.Item1.Length];



                // Envelope lets a subclass wrap the whole step; by default it just runs it. If the
                // step throws, the popped entry goes onto neither stack.
                await Envelope(
                    async () =>
                    {
                        for (int i = 0; i < undo.Item1.Length; ++i)
                        {
                            await MoveDataAsync(undo.Item1, i, redo, true, r);
                        }

                        await AfterMovingDataAsync(undo.Item1);
                    }
                );

                // The redo entry keeps the original stamp and caption, so captions and
                // BalanceByTimeUTC see the same step on either stack.
                redos.Push(new Tuple<TIn[], DateTime, string>(redo, undo.Item2, undo.Item3));

                CanRedo.UpdateSelfAndDependent();
                RedoCaption.UpdateSelfAndDependent();


                return r;
            }
            finally
            {
                _inTransition = false;
            }
        }
        /// <summary>
        /// Mirror of UndoImplAsync: pops from redo, captures current states into a new undo entry,
        /// and passes false as the undo flag to SyncDataAsync.
        /// </summary>
        public async Task<List<TOut>> RedoImplAsync()
        {
            if (_inTransition)
            {
                throw new Exception("Invalid sequence of calls is detected");
            }



            List<TOut> r = new();

            if (!redos.Any())
            {
                return r;
            }


            try
            {
                _inTransition = true;


                var redo = redos.Pop();
                CanRedo.UpdateSelfAndDependent();
                RedoCaption.UpdateSelfAndDependent();
                var undo = new TIn[redo.Item1.Length];



                await Envelope(
                    async () =>
                    {
                        for (int i = 0; i < redo.Item1.Length; ++i)
                        {
                            await MoveDataAsync(redo.Item1, i, undo, false, r);
                        }

                        await AfterMovingDataAsync(redo.Item1);
                    }
                );

                undos.Push(new Tuple<TIn[], DateTime, string>(undo, redo.Item2, redo.Item3));

                CanUndo.UpdateSelfAndDependent();
                UndoCaption.UpdateSelfAndDependent();


                return r;
            }
            finally
            {
                _inTransition = false;
            }
        }



        /// <summary>
        /// When BackConversion gives null the entry is skipped: dst[i] keeps its default and
        /// nothing is added to r. Otherwise Actualize captures the current state before
        /// SyncDataAsync applies the stored one; reversing the two would capture the state just
        /// restored.
        /// </summary>
        protected async Task MoveDataAsync(TIn[] src, int i, TIn[] dst, bool undo, List<TOut> r)
        {
            var src0 = src[i];
            var current = BackConversion(src0);

            if (current is null)
            {
                return;
            }

            r.Add(current);


            dst[i] = Actualize(current, src0);
            await SyncDataAsync(current, src0, undo);
        }

        /// <summary>
        /// Returns false and records nothing while a step is running, when any converted entry is
        /// reported Missing, or when no entry maps back to a live object; since All is true on an
        /// empty array, an empty list also returns false.
        /// </summary>
        public bool BackupData(IList<TOut> items, string caption)
        {
            if (_inTransition)
            {
                return false;
            }



            var backup = new TIn[items.Count];
            for (int i = 0; i < items.Count; ++i)
            {
                backup[i] = Conversion(items[i]);
            }

            if (backup.Any(Missing))
            {
                return false;
            }

            if (backup.All(i => BackConversion(i) is null))
            {
                return false;
            }



            undos.Push(new Tuple<TIn[], DateTime, string>(backup, DateTime.UtcNow, caption));
            CanUndo.UpdateSelfAndDependent();
            UndoCaption.UpdateSelfAndDependent();


            // A new step makes the redo history invalid, here and through the shared
            // AllUndoRedoProviders.CleanRedo hook when one is set.
            CleanRedo();
            AllUndoRedoProviders.CleanRedo?.Invoke();


            return true;
        }



        /// <summary>
        /// By default no entry counts as missing.
        /// </summary>
        protected virtual bool Missing(TIn data)
        {
            return false;
        }

        protected virtual Task Envelope(Func<Task> t)
        {
            return t();
        }



        /// <summary>
        /// With the default false, HasUnsavedHistory always returns false.
        /// </summary>
        public virtual bool IsHistoryAware => false;

        public Property<bool> NoHistoryEvents { get; }

        public virtual bool NotSavedInHistory()
        {
            return false;
        }

        public void CleanRedo()
        {
            redos.Clear();
            CanRedo.UpdateSelfAndDependent();
            RedoCaption.UpdateSelfAndDependent();
        }
        /// <summary>
        /// True when the provider is history aware and any undo entry is stamped at or after
        /// stampUtc; an entry stamped exactly at stampUtc counts.
        /// </summary>
        public bool HasUnsavedHistory(DateTime stampUtc)
        {
            return
                IsHistoryAware &&
                undos.Any(u => u.Item2 >= stampUtc);
        }



        /// <summary>
        /// Called inside Envelope after every entry of a step has moved, with the snapshot that was
        /// applied.
        /// </summary>
        protected virtual Task AfterMovingDataAsync(TIn[] items)
        {
            return Task.CompletedTask;
        }
    }
}

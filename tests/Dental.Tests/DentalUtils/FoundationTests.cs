/*
 * Works through the Dental.Utils building blocks one job at a time: layered dependency ordering,
 * the async dispatcher's stop path, merge sorting, e-mail checks, computed and cast properties,
 * the part file's margin XML, index selection bound to a collection, managed lists, replace
 * events, retained fields under contention, and collection watchers. Each test builds its own
 * objects, so nothing is shared between tests. Several tests have a callback call back into the
 * object under test while it is still busy, and then check that the object stays consistent.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.Dispatching;
using Dental.Utils.Core.Sync;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Nito.AsyncEx;
using Xunit;

namespace Dental.Tests.DentalUtils;

/// <summary>
/// The foundation jobs: ordering services by what they depend on, sorting, checking an e-mail
/// address before it is sent to the portal, computed properties, and the milling machine's part file.
/// </summary>
public class FoundationTests
{
    /// <summary>
    /// Equals is not overridden, so two nodes with the same name are still distinct graph items;
    /// the name only feeds the assertions through ToString.
    /// </summary>
    private sealed class Node(string name)
    {
        public override string ToString() => name;
    }

    [Fact]
    public void DependencyGraph_PutsEveryItemAfterWhatItDependsOn()
    {
        Node a = new("a"), b = new("b"), c = new("c"), d = new("d");
        var graph = new DependencyGraph<Node>();
        graph.AddDependency(b, a);
        graph.AddDependency(c, b);
        graph.AddDependency(d, a);

        // The input is given out of order, so the layers cannot come from input order: layer 0
        // holds a, which has no dependencies; layer 1 holds b and d, which need only a; layer 2
        // holds c, which needs b.
        var layers = graph.BuildGraph([c, d, b, a]);

        Assert.Equal(new[] { "a" }, layers[0].Select(n => n.ToString()));
        // Order() is used because the test fixes which items are in layer 1 but not the order of b
        // and d within it.
        Assert.Equal(new[] { "b", "d" }, layers[1].Select(n => n.ToString()).Order());
        Assert.Equal(new[] { "c" }, layers[2].Select(n => n.ToString()));
        // The dependencies of c include a, which c reaches only through b, so GetDependenciesOf
        // follows the chain and not just direct edges.
        Assert.Equal(new[] { "a", "b" }, graph.GetDependenciesOf(c).Select(n => n.ToString()).Order());
    }

    /// <summary>
    /// GetHashCode is overridden but Equals is not, so nodes with equal hashes still compare
    /// unequal; this gives two different sets the same combined hash.
    /// </summary>
    private sealed class HashedNode(string name, int hash)
    {
        public override int GetHashCode() => hash;
        public override string ToString() => name;
    }

    [Fact]
    public void DependencyGraph_SetsWithTheSameHashGetTheirOwnLayers()
    {
        // {a, b} and {c, d} hash alike (1 ^ 2 both times), yet each set is ordered on its own.
        HashedNode a = new("a", 1), b = new("b", 2), c = new("c", 1), d = new("d", 2);
        var graph = new DependencyGraph<HashedNode>();
        graph.AddDependency(b, a);
        graph.AddDependency(c, d);

        // Both calls run on one graph, one after the other; the second must still answer from c
        // and d, where d comes first because c depends on d.
        Assert.Equal(new[] { "a" }, graph.BuildGraph([a, b])[0].Select(n => n.ToString()));
        Assert.Equal(new[] { "d" }, graph.BuildGraph([c, d])[0].Select(n => n.ToString()));
    }

    [Fact]
    public void DependencyGraph_MissingDependenciesAreLeftOutUnlessAskedFor()
    {
        Node a = new("a"), b = new("b");
        var graph = new DependencyGraph<Node>();
        graph.AddDependency(b, a);

        // With only b requested, a is left out and b has nothing left to wait for, so there is one
        // layer; with includeMissing, a is pulled in and two items come out.
        Assert.Single(graph.BuildGraph([b]));
        Assert.Equal(2, graph.BuildGraph([b], includeMissing: true).SelectMany(l => l).Count());
    }

    [Fact]
    public void DependencyGraph_RefusesCycles()
    {
        Node a = new("a"), b = new("b"), c = new("c");
        var graph = new DependencyGraph<Node>();
        graph.AddDependency(b, a);
        // A direct two-item cycle is refused when the edge is added; Assert.Throws matches the
        // exact type, so this must be a plain Exception.
        Assert.Throws<Exception>(() => graph.AddDependency(a, b));

        graph.AddDependency(c, b);
        graph.AddDependency(a, c);
        // The three-item cycle (a needs c, c needs b, b needs a) passes AddDependency one edge at
        // a time and is caught only when BuildGraph orders the set, as an ArgumentException.
        Assert.Throws<ArgumentException>(() => graph.BuildGraph([a, b, c]));
    }

    [Fact]
    public async Task TaskDispatcher_StopDuringAGroupsSetupStillRunsItsTeardown()
    {
        var dispatcher = new AsyncTaskDispatcher();
        var inSetup = new TaskCompletionSource();
        var release = new TaskCompletionSource();
        var tornDown = false;
        // The delegates are setup, action and teardown; the setup signals that it has started and
        // then blocks on release, so the stop request lands mid-setup.
        dispatcher.Add(
            async (_, _) => { inSetup.SetResult(); await release.Task; },
            (_, _) => Task.CompletedTask,
            (_, _) => { tornDown = true; return Task.CompletedTask; });

        await inSetup.Task;
        // StopAsync is called before the setup is let go; it must still finish, and the teardown
        // must still run for a group stopped during its setup.
        var stop = dispatcher.StopAsync();
        release.SetResult();

        // WhenAny returns whichever task finished, so a hang shows up as the 5-second delay and
        // fails Assert.Same instead of blocking the run.
        Assert.Same(stop, await Task.WhenAny(stop, Task.Delay(5000)));
        Assert.True(tornDown);
        dispatcher.Dispose();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void MergeSort_SortsByTheComparer(bool parallel)
    {
        // The keys are (i * 7919) % 13, so they lie in 0 to 12 and repeat hundreds of times; Index
        // records each item's starting position.
        var items = Enumerable.Range(0, 5000).Select(i => (Key: (i * 7919) % 13, Index: i)).ToArray();
        var sorter = new MergeSortHelper<(int Key, int Index)>(Comparer<(int Key, int Index)>.Create((x, y) => x.Key.CompareTo(y.Key)));

        sorter.MergeSort(items, parallel: parallel);

        // The keys must match LINQ's ordering of the same values, and every starting index 0 to
        // 4999 must remain once, so the sort only reorders items.
        Assert.Equal(Enumerable.Range(0, 5000).Select(i => (i * 7919) % 13).Order(), items.Select(x => x.Key));
        Assert.Equal(Enumerable.Range(0, 5000), items.Select(x => x.Index).Order());
    }

    /// <summary>
    /// Rejected cases include a valid address followed by extra text, so the check must match the
    /// whole string and not just find an address inside it.
    /// </summary>
    [Theory]
    [InlineData("lab@example.com", true)]
    [InlineData("first.last+tag@sub.example.org", true)]
    [InlineData("", false)]
    [InlineData("no-at-sign.example.com", false)]
    [InlineData("two@@example.com", false)]
    [InlineData("lab@example.com, nothing else", false)]
    public void IsValidEmail_AcceptsOnlyAddresses(string address, bool valid)
        => Assert.Equal(valid, RegexUtilities.IsValidEmail(address));

    [Fact]
    public void AutoCompute_FollowsItsSources()
    {
        // The first PropertyCA argument takes a validator, as in the index test below, and is null
        // here; the second is the starting value.
        var a = new Property<int>(new PropertyCA<int>(null, 2));
        var b = new Property<int>(new PropertyCA<int>(null, 3));
        var sum = new Property<int>(AutoCompute.Get(a, b, (x, y) => x + y));
        Assert.Equal(5, sum.Value);

        // After a.Set(10) the sum reads 13 without being set again, so the computed value follows
        // changes to its sources.
        a.Set(10);
        Assert.Equal(13, sum.Value);
    }

    [Fact]
    public void MachinePartFile_ReadsMarginPointsInFileOrder()
    {
        // The part file's margins, as they stand under <restauration>; the part itself is not read
        // here, as its creator entry asks the Windows package for the program version.
        const string xml = """<margin type="alveolarridge"><points><p>1 2 3</p><p>4.5 -5 6.25</p></points></margin>""";
        // XmlRootAttribute("margin") lets XMLMargin be read straight from the bare margin element,
        // outside the elements that enclose it in a part file.
        var margin = (XMLMargin)new XmlSerializer(typeof(XMLMargin), new XmlRootAttribute("margin")).Deserialize(new StringReader(xml))!;

        Assert.Equal(XMLMargin.ALVEOLARRIDGE, margin.Type);
        // The points are flattened in file order, three floats per point.
        Assert.Equal(new[] { 1f, 2f, 3f, 4.5f, -5f, 6.25f }, margin.PointsAsFloatArray());
        // Each coordinate gets at most four decimals with no trailing zeros: 1.23456 rounds to
        // 1.2346, while 2.5 and 2 stay short.
        Assert.Equal("1.2346 2.5 2", new XMLPoint(1.23456f, 2.5f, 2f).XMLPointText);
    }

    [Fact]
    public async Task IndexSelection_FollowsTheCollection()
    {
        var items = new ObservableCollection<string> { "a", "b", "c" };
        // The index starts at -1, the same value the test later expects when nothing is selected;
        // the validator is built from the collection itself.
        var index = new Property<int>(new PropertyCA<int>(Extensions.GetIndexValidatorWithNoSelection(items), -1));
        var selected = new Property<string>();
        // The returned helper keeps the index, the selected value and the collection in step,
        // whether a change comes from a selection or from the collection.
        var helper = items.BindIndexAndCollectionC(index, selected);

        await helper.SelectAsync(x => x == "c");
        Assert.Equal(2, index.Value);
        Assert.Equal("c", selected.Value);

        // The selected item goes: the index falls back onto the new last item.
        items.RemoveAt(2);
        Assert.Equal(1, index.Value);
        Assert.Equal("b", helper.Selected.Value.Value);

        // Nothing matches: no selection.
        await helper.SelectAsync(x => x == "z");
        // A predicate that matches nothing clears the selection instead of keeping the old one:
        // the index goes to -1 and GetValue returns null.
        Assert.Equal(-1, index.Value);
        Assert.Null(helper.GetValue());
    }

    [Fact]
    public void ManagedList_RemoveAllCleansTheRemovedItems()
    {
        var cleaned = new List<string>();
        // The second argument is a cleanup callback; here it records each item it receives, so the
        // test can see which items were cleaned.
        var list = new ManagedList<string>(() => string.Empty, cleaned.Add);
        list.AddRange(["a", "b", "c", "bb"]);

        // RemoveAll returns the number of items removed (b and bb) and passes both to the cleanup,
        // while a and c keep their order.
        Assert.Equal(2, list.RemoveAll(s => s.StartsWith('b')));

        Assert.Equal(new[] { "a", "c" }, list.ToArray());
        Assert.Equal(new[] { "b", "bb" }, cleaned.Order());
    }

    [Fact]
    public void TypeCast_KeepsSyncingAfterAValueItCannotConvert()
    {
        var number = new Property<int>(new PropertyCA<int>(null, 1));
        var text = new Property<string>();
        // Values sync both ways, through ToString from number to text and int.Parse back; the
        // instance is discarded, yet the later Set shows the sync still runs.
        _ = new TypeCast<int, string>(number, text, n => n.ToString(), int.Parse);

        // The FormatException from int.Parse comes out of Set; the following Set("7") shows that
        // the failed conversion did not leave the sync stuck.
        Assert.ThrowsAny<FormatException>(() => text.Set("x"));

        text.Set("7");
        Assert.Equal(7, number.Value);
    }

    [Fact]
    public void CollectionWithReplacement_SettingAnItemRaisesOneReplace()
    {
        var items = new ObservableCollectionWithReplacement<string> { "a", "b" };
        var changes = new List<NotifyCollectionChangedEventArgs>();
        items.CollectionChanged += (_, e) => changes.Add(e);

        // Assigning to an existing slot must raise a single Replace event carrying the old and new
        // items, not a remove followed by an add.
        items[1] = "c";

        var change = Assert.Single(changes);
        Assert.Equal(NotifyCollectionChangedAction.Replace, change.Action);
        Assert.Equal("b", change.OldItems[0]);
        Assert.Equal("c", change.NewItems[0]);
        Assert.Equal(new[] { "a", "c" }, items);
    }

    [Fact]
    public void AsyncRetainedField_AReleaseWaitingOnTheLockLetsNoSecondCallerMakeTheValue() => AsyncContext.Run(async () =>
    {
        // One thread: a caller waiting on the lock goes on only when the test awaits it.
        AsyncRetainedField<object> field = null!;
        Task<object> waitingRelease = null!;
        Task gate = Task.CompletedTask;
        var made = 0;
        // The factory counts the values it makes and awaits gate before returning; on its first
        // run the release callback starts a second release while it still holds the lock, and ??=
        // keeps later runs from replacing that task.
        field = new(async () => { made++; await gate; return new object(); },
                    _ => { waitingRelease ??= field.AccessAsync(false); return Task.CompletedTask; });

        // Acquiring makes the first value (made = 1); releasing it runs the callback, which queues
        // the waiting release.
        await field.AccessAsync(true);
        await field.AccessAsync(false);
        var open = new TaskCompletionSource();
        // The lambda reads gate when it runs, so swapping in an unfinished task makes the next
        // value wait until open.SetResult.
        gate = open.Task;
        // first starts making a value and pauses on gate; the waiting release then gets its turn,
        // and second asks while that value is still unmade.
        var first = field.AccessAsync(true);
        await waitingRelease;
        var second = field.AccessAsync(true);
        open.SetResult();

        // Both callers get the same object and only two values were ever made, so the waiting
        // release let second share the value first was making.
        Assert.Same(await first, await second);
        Assert.Equal(2, made);
    });

    [Fact]
    public void RetainedField_AReleaseWaitingOnTheLockLetsNoOtherCallerIn()
    {
        RetainedField<object> field = null!;
        Thread waitingRelease = null!, late = null!;
        int inside = 0, most = 0, made = 0;
        // Enter counts the callbacks running at the same moment and keeps the peak in most;
        // Interlocked keeps the count right across threads.
        void Enter() => most = Math.Max(most, Interlocked.Increment(ref inside));
        field = new(() =>
        {
            Enter();
            // On the second value made, still inside the factory, the waiting release and then a
            // late caller each get up to 100 ms; if either got in, the count of running callbacks
            // would reach 2.
            if (Interlocked.Increment(ref made) == 2)
            {
                // While this value is made, the waiting release has its turn and a late caller asks.
                waitingRelease.Join(100);
                late = new Thread(() => field.Access(true));
                late.Start();
                late.Join(100);
            }
            Interlocked.Decrement(ref inside);
            return new object();
        }, _ =>
        {
            Enter();
            // The first release starts another release on a new thread and spins until that thread
            // is blocked, so it is already waiting for the lock before this release returns.
            if (waitingRelease == null)
            {
                // A second release asks while this one holds the lock.
                waitingRelease = new Thread(() => field.Access(false));
                waitingRelease.Start();
                while ((waitingRelease.ThreadState & ThreadState.WaitSleepJoin) == 0)
                    Thread.Yield();
            }
            Interlocked.Decrement(ref inside);
        });

        // Acquire, release (which creates the waiting release), then acquire again, which makes
        // the second value and runs the checks inside the factory.
        field.Access(true);
        field.Access(false);
        field.Access(true);
        // Both helper threads are joined so that all their callbacks have finished before most is
        // read.
        late.Join();
        waitingRelease.Join();

        // A peak of 1 means no factory or release call ever overlapped another.
        Assert.Equal(1, most);
    }

    [Fact]
    public void CollectionWatcher_AnItemAskedAboutDuringAnUpdateDoesNotBreakIt()
    {
        var items = new ObservableCollection<int>();
        // Contains(1) is asked before 1 is in the collection; its Value must follow the collection
        // from then on.
        var watcher = new CollectionWatcher<int>(items);
        var one = watcher.Contains(1);
        // The update pass refreshes "1", and that refresh asks about a new item.
        one.BindLazyEvent(this, new LazyFakeEvent(_ => watcher.Contains(2)));

        // Adding 1 runs the update pass, and during it the lazy event asks for Contains(2); the
        // pass must still complete, with 1 found and 2 absent.
        items.Add(1);

        Assert.True(one.Value);
        Assert.False(watcher.Contains(2).Value);
    }

    [Fact]
    public void CollectionWatcher_AResponseRemovedDuringAnUpdateLeavesTheOthersRunning()
    {
        var items = new ObservableCollection<int>();
        var watcher = new CollectionWatcher<int>(items);
        var later = 0;
        // Declared before it is assigned so the lambda can name itself when it removes itself.
        CollectionWatcher<int>.Response first = null;
        // The first response takes itself out once the collection has items.
        first = c => { if (c.Count > 0) watcher.RemoveResponse(first); };
        watcher.AddResponse(first);
        // Both responses run on the same change; the first removes itself during that pass, and
        // the second must still run and see a count of 1.
        watcher.AddResponse(c => later = c.Count);

        items.Add(1);

        Assert.Equal(1, later);
    }
}

using System;
using System.Linq;
using Dental.Utils.Core;
using Xunit;

namespace Dental.Tests.DentalUtils;

/// <summary>
/// The foundation jobs: ordering services by what they depend on, sorting, and checking an e-mail
/// address before it is sent to the portal.
/// </summary>
public class FoundationTests
{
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

        var layers = graph.BuildGraph([c, d, b, a]);

        Assert.Equal(new[] { "a" }, layers[0].Select(n => n.ToString()));
        Assert.Equal(new[] { "b", "d" }, layers[1].Select(n => n.ToString()).Order());
        Assert.Equal(new[] { "c" }, layers[2].Select(n => n.ToString()));
        Assert.Equal(new[] { "a", "b" }, graph.GetDependenciesOf(c).Select(n => n.ToString()).Order());
    }

    [Fact]
    public void DependencyGraph_MissingDependenciesAreLeftOutUnlessAskedFor()
    {
        Node a = new("a"), b = new("b");
        var graph = new DependencyGraph<Node>();
        graph.AddDependency(b, a);

        Assert.Single(graph.BuildGraph([b]));
        Assert.Equal(2, graph.BuildGraph([b], includeMissing: true).SelectMany(l => l).Count());
    }

    [Fact]
    public void DependencyGraph_RefusesCycles()
    {
        Node a = new("a"), b = new("b"), c = new("c");
        var graph = new DependencyGraph<Node>();
        graph.AddDependency(b, a);
        Assert.Throws<Exception>(() => graph.AddDependency(a, b));

        graph.AddDependency(c, b);
        graph.AddDependency(a, c);
        Assert.Throws<ArgumentException>(() => graph.BuildGraph([a, b, c]));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void MergeSort_SortsByTheComparer(bool parallel)
    {
        var items = Enumerable.Range(0, 5000).Select(i => (Key: (i * 7919) % 13, Index: i)).ToArray();
        var sorter = new MergeSortHelper<(int Key, int Index)>(Comparer<(int Key, int Index)>.Create((x, y) => x.Key.CompareTo(y.Key)));

        sorter.MergeSort(items, parallel: parallel);

        Assert.Equal(Enumerable.Range(0, 5000).Select(i => (i * 7919) % 13).Order(), items.Select(x => x.Key));
        Assert.Equal(Enumerable.Range(0, 5000), items.Select(x => x.Index).Order());
    }

    [Theory]
    [InlineData("lab@example.com", true)]
    [InlineData("first.last+tag@sub.example.org", true)]
    [InlineData("", false)]
    [InlineData("no-at-sign.example.com", false)]
    [InlineData("two@@example.com", false)]
    public void IsValidEmail_AcceptsOnlyAddresses(string address, bool valid)
        => Assert.Equal(valid, RegexUtilities.IsValidEmail(address));
}

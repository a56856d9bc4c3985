/*
 * Builds a four-tooth alphabet and slots with boolean conditions over tooth attributes, then runs
 * Match.MakeMatch over them. Each slot's constructor sets its condition, count, resolution and
 * default text, then parses them in that order. MakeMatch assigns terms to slots in sequence, so
 * terms an earlier slot took are not offered to later ones. A condition can refer to an earlier
 * slot's matched terms by index with a quantor. The tests cover counts, resolution, defaults and
 * malformed input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dental.VisLib.Grammar;
using Xunit;

namespace Dental.Tests.DentalVisLib;

public class GrammarMatchTests
{
    private sealed class Tooth : Term
    {
        public readonly string Name;
        private readonly HashSet<string> _attributes;
        /// <summary>
        /// Attributes are held in a set, so TestAttribute is an exact, case-sensitive membership
        /// check.
        /// </summary>
        public Tooth(string name, params string[] attributes) { Name = name; _attributes = new HashSet<string>(attributes); }
        public override bool TestAttribute(string a) => _attributes.Contains(a);
    }

    private sealed class Teeth : Alphabet<Tooth>
    {
        public readonly Tooth[] All =
        {
            new("u11", "upper", "incisor"), new("u16", "upper", "molar"),
            new("l31", "lower", "incisor"), new("l36", "lower", "molar"),
        };
        /// <summary>
        /// Null is one shared instance, named "null", with no attributes.
        /// </summary>
        public static readonly Tooth Null = new("null");
        public override IReadOnlyCollection<Tooth> EnumerateTerms() => All;
        public override Tooth NullT => Null;
    }

    private sealed class Slot : Match<Tooth>
    {
        private readonly Teeth _teeth;
        /// <summary>
        /// Each protected field is set before the parse call that reads it, and Tokenize runs
        /// before Parse.
        /// </summary>
        public Slot(Teeth teeth, string conditions, int matches = -1, string resolveAs = null, string defaults = null)
        {
            _teeth = teeth;
            _conditions = conditions;
            _matches = matches;
            Tokenize();
            Parse();
            _resolveAs = resolveAs;
            ParseResolveAs();
            _default = defaults;
            ParseDefault();
        }
        /// <summary>
        /// A default term is found by exact tooth name, and a name that does not exist gives null.
        /// </summary>
        protected override Tooth GetDefaultOf(string term) => _teeth.All.FirstOrDefault(t => t.Name == term);
    }

    /// <summary>
    /// Names are sorted so that the assertions do not depend on the order of the matched terms.
    /// </summary>
    private static string[] Names(Match<Tooth> m) => m.Inputs.Select(t => t.Name).OrderBy(n => n).ToArray();

    [Fact]
    public void SlotsTakeTheTermsTheirConditionsSelect()
    {
        var teeth = new Teeth();
        var first = new Slot(teeth, "upper and molar");
        // Slot #0 matches only u16, which is upper, so "#0.all.upper" holds. Because u16 is
        // already taken, the only molar left is l36.
        var second = new Slot(teeth, "molar and #0.all.upper");
        var third = new Slot(teeth, "incisor or (lower and molar)");

        Assert.True(Match<Tooth>.MakeMatch(new[] { first, second, third }, teeth, _ => true));
        Assert.Equal(new[] { "u16" }, Names(first));
        Assert.Equal(new[] { "l36" }, Names(second));
        // Terms taken by an earlier slot are not offered again.
        Assert.Equal(new[] { "l31", "u11" }, Names(third));
    }

    [Fact]
    public void CountResolutionAndDefaultsDecideTheMatch()
    {
        var teeth = new Teeth();
        // Only two incisors exist, so a demand for 3 cannot be met. The match fails and the
        // following slot stays undetermined.
        var two = new Slot(teeth, "incisor", matches: 3);
        var after = new Slot(teeth, "molar");
        Assert.False(Match<Tooth>.MakeMatch(new[] { two, after }, teeth, _ => true));
        Assert.False(two.Matched);
        Assert.True(after.NotDetermined);

        // "molar" alone fits two teeth, and the resolution "lower" narrows it to l36.
        var resolved = new Slot(teeth, "molar", resolveAs: "lower");
        Assert.True(Match<Tooth>.MakeMatch(new[] { resolved }, teeth, _ => true));
        Assert.Equal(new[] { "l36" }, Names(resolved));

        var byDefault = new Slot(teeth, "upper", defaults: "u11 l31");
        // With useDefaultMatch, the default list "u11 l31" does not satisfy "upper" and the match
        // fails. With "any" in front, the slot takes u11, the only listed default that is upper.
        Assert.False(Match<Tooth>.MakeMatch(new[] { byDefault }, teeth, _ => true, useDefaultMatch: true));
        var anyDefault = new Slot(teeth, "upper", defaults: "any u11 l31");
        Assert.True(Match<Tooth>.MakeMatch(new[] { anyDefault }, teeth, _ => true, useDefaultMatch: true));
        Assert.Equal(new[] { "u11" }, Names(anyDefault));
    }

    [Fact]
    public void MalformedConditionsAndSourcesAreRejected()
    {
        var teeth = new Teeth();
        // Unbalanced parentheses are rejected as soon as the slot is built.
        Assert.Throws<ArgumentException>(() => new Slot(teeth, "(upper and molar"));
        Assert.Throws<ArgumentException>(() => new Slot(teeth, "upper) and molar"));
        // This condition and the two below are accepted at construction and rejected only by
        // MakeMatch. Here the combination of useDefaultMatch and generics is refused.
        Assert.Throws<ArgumentException>(() => Match<Tooth>.MakeMatch(new[] { new Slot(teeth, "upper") }, teeth, _ => true,
            useDefaultMatch: true, generics: new[] { teeth.All }));
        Assert.Throws<ArgumentException>(() => Match<Tooth>.MakeMatch(new[] { new Slot(teeth, "upper molar") }, teeth, _ => true));
        Assert.Throws<ArgumentException>(() => Match<Tooth>.MakeMatch(new[] { new Slot(teeth, "upper"), new Slot(teeth, "#0.some.upper") }, teeth, _ => true));
    }

    [Fact]
    public void ATermIsTestedAloneUnlessAQuantorNeedsTheMatchList()
    {
        var u16 = new Tooth("u16", "upper", "molar");
        // Match takes the condition in postfix form, with "&" combining the two attributes before
        // it.
        Assert.True(u16.Match(new[] { "upper", "molar", "&" }));
        Assert.False(u16.Match(new[] { "lower", "molar", "&" }));
        // A quantor reference needs the other slots' matches, so it cannot be tested on a lone
        // term and throws.
        Assert.Throws<ArgumentException>(() => u16.Match(new[] { "#0.all.upper" }));
    }
}

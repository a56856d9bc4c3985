/*
 * Compiles a textual condition into postfix form and applies it, rule by rule, to the terms of an
 * alphabet. Tokenize splits _conditions into operands and operators, and Parse reorders them with
 * the shunting-yard algorithm into _evaluator. ParseDefault and ParseResolveAs turn the _default
 * and _resolveAs strings into flags, and all four must have run before matching. The static
 * MakeMatch walks an ordered list of rules; each rule picks candidate terms, keeps those that
 * Term.Match accepts for _evaluator, and then narrows them by its resolve-as settings. Later rules
 * see the inputs of earlier ones, both to skip terms already taken and to evaluate #n references.
 */
using Dental.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Dental.VisLib.Grammar
{
    /// <summary>
    /// Subclasses fill _conditions, _default, _resolveAs and _matches, supply GetDefaultOf and call
    /// the parsing methods; all matching state below is cleared and rebuilt on each MakeMatch call.
    /// </summary>
    public abstract class Match<T> where T : Term
    {
        #region Base members
        [XmlIgnore] public const string CastNullResolution = "castnull";

        /// <summary>
        /// When set, MakeMatch replaces null candidates with the alphabet's null term, and a null
        /// among the candidates lets "same" matching skip its count-equality checks.
        /// </summary>
        [XmlIgnore] protected bool CastNull;

        [XmlIgnore] private const string NullValueResolution = "null";
        [XmlIgnore] private const string AnyDefaultValueString = "any";
        [XmlIgnore] private const string KeepNullValueString = "keepnull";
        [XmlIgnore] private const string AllDefaultValueString = "all";
        [XmlIgnore] private const string ReduceDefaultValueString = "reduce";

        [XmlIgnore] public const string VisibleDefaultValueString = "visible";
        [XmlIgnore] public const string ExcludeSameSideValueResolution = "exclude";
        [XmlIgnore] public const string GlobalResolution = "global";
        [XmlIgnore] protected string _conditions;
        [XmlIgnore] protected string _default;
        [XmlIgnore] protected string[] _defaults;
        /// <summary>
        /// Expected number of inputs for a successful match; -1 means any non-empty result, and
        /// MakeMatch also trims surplus inputs down to this count.
        /// </summary>
        [XmlIgnore] protected int _matches;
        [XmlIgnore] protected string _resolveAs;
        [XmlIgnore] private bool _matched;
        [XmlIgnore] private bool _notDetermined;
        /// <summary>
        /// Lower-cased, separator-split words of _resolveAs, or null when it is empty; a non-null
        /// value also makes "same" conditions fail at once.
        /// </summary>
        [XmlIgnore] private string[] _resolveAsItems;
        [XmlIgnore] private bool _excludeSameSideResolution;
        [XmlIgnore] private bool _reduceToOneResolution;
        [XmlIgnore] private bool _global;
        [XmlIgnore] private bool _anyDefaultValue;
        [XmlIgnore] private bool _allDefaultValue;
        [XmlIgnore] private bool _visibleDefaultValue;
        [XmlIgnore] private bool _keepNullValue;
        [XmlIgnore] private static readonly char[] OperatorTokens = { '!', '&', '|', '^', '=', '(', ')' };
        [XmlIgnore] public static readonly char[] SeparationTokens = { ' ', '\t', '\r', '\n', ',' };
        /// <summary>
        /// Postfix (RPN) token list built by Parse and evaluated per term by Term.Match; an empty
        /// list makes every term match.
        /// </summary>
        [XmlIgnore] protected readonly List<string> _evaluator = new List<string>();

        /// <summary>
        /// Final matched terms after resolve-as narrowing and trimming; later rules read this
        /// through Inputs.
        /// </summary>
        [XmlIgnore] private readonly HashSet<T> _inputs = new HashSet<T>();

        /// <summary>
        /// Union of the inputs gathered before resolve-as narrowing and trimming, so it can hold
        /// more terms than _inputs.
        /// </summary>
        [XmlIgnore] private readonly HashSet<T> _allInputs = new HashSet<T>();

        // used for also getting back the nulls
        [XmlIgnore] private readonly List<T> _inputsWithNull = new List<T>();

        /// <summary>
        /// List counterpart of _allInputs; as a list it keeps every repeated null-term entry, which
        /// the set collapses into one.
        /// </summary>
        [XmlIgnore] private readonly List<T> _allInputsWithNull = new List<T>();

        // used during parsing
        [XmlIgnore] private readonly List<string> _tokens = new List<string>();

        /// <summary>
        /// Maps a default term name from _default to its term; used for plain defaults and for
        /// global resolution.
        /// </summary>
        protected abstract T GetDefaultOf(string term);

        #region Inputs access methods
        /// <summary>
        /// Keeps the set and the list in step; later steps in MakeMatch that edit _inputs directly
        /// leave _inputsWithNull unchanged.
        /// </summary>
        protected void InputsAdd(T t)
        {
            _inputs.Add(t);
            _inputsWithNull.Add(t);
        }
        protected void InputsRemove(T t)
        {
            _inputs.Remove(t);
            _inputsWithNull.Remove(t);
        }
        protected void InputsClear()
        {
            _inputs.Clear();
            _inputsWithNull.Clear();
        }

        protected void AllInputsAdd(T t)
        {
            _allInputs.Add(t);
            _allInputsWithNull.Add(t);
        }
        protected void AllInputsRemove(T t)
        {
            _allInputs.Remove(t);
            _allInputsWithNull.Remove(t);
        }
        protected void AllInputsClear()
        {
            _allInputs.Clear();
            _allInputsWithNull.Clear();
        }

        [XmlIgnore]
        public IReadOnlyCollection<T> Inputs
        {
            get { return _inputs; }
        }
        [XmlIgnore]
        public IReadOnlyCollection<T> AllInputs
        {
            get { return _allInputs; }
        }

        [XmlIgnore]
        public IReadOnlyCollection<T> InputsWithNull
        {
            get { return _inputsWithNull; }
        }
        [XmlIgnore]
        public IReadOnlyCollection<T> AllInputsWithNull
        {
            get { return _allInputsWithNull; }
        }
        #endregion

        [XmlIgnore]
        public bool Matched
        {
            get { return _matched; }
        }

        [XmlIgnore]
        public bool NotDetermined
        {
            get { return _notDetermined; }
        }
        #endregion Base members

        #region Parsing: Tokenization
        /// <summary>
        /// Example: "upper and !(molar,front)" yields the tokens upper, &amp;, !, (, molar, front,
        /// ). Operator characters end the running token and become tokens of their own, while
        /// separators only end it.
        /// </summary>
        protected void Tokenize()
        {
            _tokens.Clear();

            var runningToken = new StringBuilder();
            foreach (var t in _conditions)
            {
                if (-1 == Array.IndexOf(OperatorTokens, t))
                {
                    if (-1 == Array.IndexOf(SeparationTokens, t))
                    {
                        // is no separation char either - accumulate
                        runningToken.Append(t);
                    }
                    else
                    {
                        // is separation char - add token and reinit
                        AddToken(runningToken);
                    }
                }
                else
                {
                    // is operator - add previous token, add operator and reinit
                    AddToken(runningToken);
                    _tokens.Add(t.ToString());
                }
            }
            AddToken(runningToken);
        }
        private void AddToken(StringBuilder runningToken)
        {
            // Skips empty text, so runs of separators or an operator right after a separator add
            // no empty tokens.
            if (0 == runningToken.Length) return;
            // add the running token to tokens list
            _tokens.Add(ReplaceConditionals(runningToken.ToString()));
            // reinit runningToken
            runningToken.Length = 0;
        }
        /// <summary>
        /// Only exact lower-case words are replaced; "AND" or "Not" stay operands and are later
        /// tested as attributes.
        /// </summary>
        private static string ReplaceConditionals(string runningToken)
        {
            // replace the conditional descriptors with their tokens
            return runningToken switch
            {
                "not" => "!",
                "and" => "&",
                "or" => "|",
                "xor" => "^",
                "equ" => "=",
                _ => runningToken,
            };
        }
        #endregion Parsing: Tokenization

        #region Parsing: Shunting-Yard Algorithm (Reverse Polish Notation)
        /// <summary>
        /// Binary &amp;, | and ^ share the lowest level, so they group left to right; "=" and "!"
        /// bind tighter. Any other token, "(" included, gets 0 and is therefore never popped by an
        /// operator.
        /// </summary>
        public int Precedence(string o)
        {
            switch (o)
            {
                case "|":
                case "&":
                case "^":
                    {
                        return 1;
                    }
                case "!":
                case "=":
                    {
                        return 2;
                    }
            }
            return 0;
        }
        /// <summary>
        /// Only "!" is right-associative, so consecutive "!" tokens stay on the stack and nest as
        /// prefix operators.
        /// </summary>
        public bool LeftAssociate(string o)
        {
            switch (o)
            {
                case "|":
                case "&":
                case "^":
                case "=":
                    {
                        return true;
                    }
                case "!":
                    {
                        return false;
                    }
            }
            return true;
        }
        /// <summary>
        /// Example: tokens upper, &amp;, !, molar produce upper, molar, !, &amp;: "!" is pushed
        /// above "&amp;" because its precedence 2 is higher, and both pop at the end in reverse
        /// order.
        /// </summary>
        protected void Parse()
        {
            _evaluator.Clear();

            var stack = new Stack<string>();
            foreach (string c in _tokens)
            {
                // Classification looks only at the first character, so a token such as
                // "#0.same.lower" counts as an operand.
                if (-1 == Array.IndexOf(OperatorTokens, c[0]))
                {
                    _evaluator.Add(c);
                }
                else if (c == "(")
                {
                    stack.Push(c);
                }
                else if (c == ")")
                {
                    // Stays true when the stack empties without reaching "(", meaning a ")" had no
                    // partner.
                    bool isPar = true;
                    while (stack.Count > 0)
                    {
                        string tcc = stack.Pop();
                        if (tcc == "(")
                        {
                            isPar = false;
                            break;
                        }
                        _evaluator.Add(tcc);
                    }
                    if (isPar)
                    {
                        throw new ArgumentException("Mismatched parentheses @ expression " + _conditions);
                    }
                }
                else
                {
                    int cp = Precedence(c);
                    while (stack.Count > 0)
                    {
                        string ts = stack.Peek();
                        // Pops while the stack top binds tighter, or equally tight and
                        // left-associative; "(" has precedence 0, so it stops the loop for every
                        // operator.
                        if (!(Precedence(ts) > cp
                            || (Precedence(ts) == cp
                                && LeftAssociate(ts)
                                && ts != "(")))
                            break;
                        ts = stack.Pop();
                        _evaluator.Add(ts);
                    }
                    stack.Push(c);
                }
            }
            // Any "(" left over at the end had no closing ")" and is rejected.
            while (stack.Count > 0)
            {
                string tt = stack.Pop();
                if (tt == "(")
                    throw new ArgumentException("Mismatched parentheses @ expression " + _conditions);
                _evaluator.Add(tt);
            }
        }
        #endregion Parsing: Shunting-Yard Algorithm (Reverse Polish Notation)

        #region Matching: From Here - for Column (constructor) or SlidingWindow
        // this one is returning if this match was done on all terms or not (or broken)
        private bool MakeMatch(List<Match<T>> matches,
            IReadOnlyCollection<T> terms,
            bool useDefaultMatch,
            IReadOnlyList<T> generic,
            T nullT,
            Predicate<T> visibility)
        {
            // adjusting
            _notDetermined = false;
            // matches holds the rules already processed in this pass, terms the whole alphabet,
            // generic an optional fixed candidate list, nullT the alphabet's null term and
            // visibility the filter used by "visible" defaults.
            _matched = false;
            // Working copy of the expected count: resolve-as "null" can lower it to 0 so that an
            // empty result counts as success.
            int inputsLength = _matches;

            // setting up failsafe
            bool nullEvaluation = false;

            // cleanup
            InputsClear();
            AllInputsClear();

            // The finally block records the inputs gathered so far even when one of the early
            // returns below ends the evaluation.
            try
            {
                // do the magic per evaluation, calculation in postfix notation
                T[] localInputs;
                // check that there was a provided default or take the all terms
                string[] defaults = null;
                // Defaults are only used on the default path; otherwise defaults stays null and
                // the global branch intersects with an empty set.
                if (useDefaultMatch)
                {
                    // The flags "any", "all", "visible" and "keepnull" were already removed from
                    // _defaults by ParseDefault, so only term names remain.
                    defaults = _defaults;
                }
                // select all the terms that match the provided evaluation, which is done in Match<T>.MakeMatch
                if (generic != null || useDefaultMatch)
                {
                    // Global resolution keeps only the named defaults that also occur among all
                    // terms, ignoring what earlier rules took.
                    if (_global)
                    {
                        // take defaults | terms
                        localInputs = terms
                            .Intersect(defaults?.Select(GetDefaultOf) ?? Array.Empty<T>())
                            .ToArray();
                    }
                    else if (_visibleDefaultValue)
                    {
                        // take all terms which are not already matching the match (needed for unique "simple teeth" showing)
                        localInputs = terms.Where(h => visibility(h))
                            .Except(matches
                                .Where(match => match.Matched)
                                .SelectMany(match => match.Inputs))
                            .ToArray();
                    }
                    else if (_allDefaultValue)
                    {
                        // take all terms which are not already matching the match (needed for unique "simple teeth" showing)
                        localInputs = terms
                            .Except(matches
                                .Where(match => match.Matched)
                                .SelectMany(match => match.Inputs))
                            .ToArray();
                    }
                    else
                    {
                        // take defaults true as is from subterms of terms
                        localInputs = defaults?.Select(GetDefaultOf).ToArray() ?? new T[] { };
                    }
                    // A supplied generic list replaces whatever the default branches chose, minus
                    // terms already held by matched earlier rules.
                    if (generic != null)
                    {
                        // take defaults true as is from subterms of terms
                        localInputs = generic
                            .Except(
                                matches
                                    .Where(match => match.Matched)
                                    .SelectMany(match => match.Inputs))
                            .ToArray();
                        defaults = null;
                    }
                    // null term casting
                    if (CastNull)
                    {
                        // check and take out the bool
                        nullEvaluation = localInputs.Any(t => t == null || nullT == t);
                        // Null entries become nullT, and nullEvaluation records that a null was
                        // present so the "same" count checks below can be relaxed.
                        localInputs = localInputs
                            .Select(t =>
                            {
                                T r = t;
                                if (null == t)
                                {
                                    r = nullT;
                                }
                                return r;
                            }).ToArray();
                    }
                    else if (_keepNullValue)
                    {
                        // these will keep the null term in the solution space
                    }
                    else if (_anyDefaultValue)
                    {
                        // strip out any null terms
                        localInputs = localInputs
                            .Except(new[] { default(T) })
                            .ToArray();
                    }
                    else
                    {
                        // Without a null-handling flag, null candidates are removed only when
                        // resolve-as asks for null, exclude or reduce handling; otherwise a single
                        // null fails the whole rule.
                        int nullIndex = Array.IndexOf(localInputs, default(T));
                        if (_resolveAsItems != null
                            && (_resolveAsItems.Contains(NullValueResolution)
                                || _excludeSameSideResolution
                                || _reduceToOneResolution))
                        {
                            // strip out any null terms
                            localInputs = localInputs
                                .Except(new[] { default(T) })
                                .ToArray();
                        }
                        else if (-1 != nullIndex)
                        {
                            // failsafe return
                            return _matched;
                        }
                    }
                }
                else
                {
                    // take defaults from terms
                    localInputs = terms
                        .Except(matches
                            .Where(match => match.Matched)
                            .SelectMany(match => match.Inputs))
                        .ToArray();
                }

                #region Evaluation of type of matching: Same, former is all
                // Substring test, so any condition containing "same", e.g. a "#0.same.lower"
                // token, takes the positional path where each earlier rule's input lists are
                // compared index by index.
                if (_conditions.Contains("same"))
                {
                    // user-defined resolution for failed same matching
                    if (_resolveAsItems != null)
                    {
                        // failsafe return
                        return _matched;
                    }

                    if (0 == matches.Count)
                    {
                        // failsafe return
                        return _matched;
                    }
                    else
                    {
                        // All earlier rules must hold the same number of inputs. Example: counts 2
                        // and 3 fail the rule, unless CastNull is set and a null was seen, which
                        // forces them equal.
                        int minCount = matches.Min(match => match.Inputs.Count);
                        int maxCount = matches.Max(match => match.Inputs.Count);
                        if (nullEvaluation && CastNull)
                        {
                            maxCount = minCount;
                        }
                        if (minCount != maxCount)
                        {
                            // failsafe return
                            return _matched;
                        }
                        // One slot per position: for slot i the first candidate accepted with
                        // matchPos equal to the current input count is added, else nullT fills the
                        // slot. Example: minCount 2 and no candidate fitting slot 0 gives nullT
                        // then the fit for slot 1.
                        for (int i = 0; i < minCount; i++)
                        {
                            // need to handle empty list by inserting null
                            bool hadMatch = false;
                            foreach (T t in localInputs)
                            {
                                // check the defaults of the same kind for the conditions
                                if (t.Match(_evaluator, matches.Select(match => match.Inputs.Cast<Term>().ToList()).ToList(), _inputs.Count))
                                {
                                    InputsAdd(t);
                                    hadMatch = true;
                                    break;
                                }
                            }

                            // needed for sewCount to be kept consistent for sameMatches
                            if (!hadMatch)
                            {
                                InputsAdd(nullT);
                            }
                        }
                    }
                }
                #endregion Evaluation of type of matching: Same, former is all
                else
                {
                    // Null candidates become nullT, matching ones are added, and non-matching ones
                    // either add nullT (keepnull), fail the rule (plain default lists) or are
                    // skipped.
                    for (int i = 0, j = localInputs.Length; i < j; i++)
                    {
                        var term = localInputs[i];
                        if (null == term)
                        {
                            // need to handle empty list by inserting null
                            InputsAdd(nullT);
                        }
                        else if (term.Match(_evaluator, matches.Select(match => match.Inputs.Cast<Term>().ToList()).ToList()))
                        {
                            InputsAdd(term);
                        }
                        else if (_keepNullValue)
                        {
                            // needed for sewCount to be kept consistent for sameMatches
                            InputsAdd(nullT);
                        }
                        else if (useDefaultMatch
                            && !_anyDefaultValue
                            && !_allDefaultValue
                            && !_visibleDefaultValue)
                        {
                            // evaluate only for this arch with a non passing match
                            // failsafe return
                            return _matched;
                        }
                    }
                }
            }
            finally
            {
                // save all matched results
                _allInputs.UnionWith(_inputs);
                // The with-null list grows by AddRange, so duplicates from both lists are kept.
                _allInputsWithNull.AddRange(_inputsWithNull);
            }

            // resolveAs part
            if (_resolveAsItems != null)
            {
                // Collects inputs carrying each resolve-as attribute in item order, then keeps
                // only the first lower and the first upper candidate. Example: lower A, lower B
                // and upper C leave A and C.
                if (_excludeSameSideResolution)
                {
                    var choices = new List<T>();
                    foreach (var resolveAsItem in _resolveAsItems)
                    {
                        choices.AddRange(_inputs.Where(term => term.TestAttribute(resolveAsItem)));
                    }
                    bool addedLower = false, addedUpper = false;
                    _inputs.Clear();
                    foreach (var candidate in choices)
                    {
                        if (candidate.TestAttribute(Term.LowerAttrib))
                        {
                            if (!addedLower)
                            {
                                _inputs.Add(candidate);
                            }
                            addedLower = true;
                        }
                        if (candidate.TestAttribute(Term.UpperAttrib))
                        {
                            if (!addedUpper)
                            {
                                _inputs.Add(candidate);
                            }
                            addedUpper = true;
                        }
                    }
                    // only for the use case when only one of the sides is visible
                    if (0 == _inputs.Count
                        && _resolveAsItems.Contains(NullValueResolution))
                    {
                        // With "null" listed, an empty result after exclusion becomes a success
                        // because the expected count drops to 0.
                        inputsLength = 0;
                    }
                }
                else
                {
                    // Items are tried in order and the first attribute found among the inputs
                    // narrows them to those terms. A "null" item clears the inputs and sets the
                    // expected count to 0, so "upper null" keeps the upper terms if any, and
                    // otherwise succeeds with nothing.
                    foreach (var resolveAsItem in _resolveAsItems)
                    {
                        if (resolveAsItem.Equals(NullValueResolution, StringComparison.OrdinalIgnoreCase))
                        {
                            inputsLength = 0;
                            _inputs.Clear();
                        }
                        var choice = _inputs.Where(term => term.TestAttribute(resolveAsItem)).ToArray();
                        if (choice.Any())
                        {
                            _inputs.Clear();
                            _inputs.UnionWith(choice);
                            break;
                        }
                    }
                }
                // Repeatedly removes the first element of the set until only one remains.
                if (_reduceToOneResolution)
                {
                    while (_inputs.Count > 1)
                    {
                        _inputs.Remove(_inputs.First());
                    }
                }
            }

            // note: if no match could be... well, nothing matches...

            // reduce to same count as sew-structure
            // for "same" matches which had empty list, fill this
            if (_conditions.Contains("same"))
            {
                // A "same" rule that gets here had no resolve-as items and at least one earlier
                // rule, so Min has a non-empty source; the final input count must equal the
                // smallest earlier count.
                int minCount = matches.Min(match => match.Inputs.Count);
                int bottomCount = _inputs.Count;
                if (nullEvaluation && CastNull)
                {
                    bottomCount = minCount;
                }
                if (minCount != bottomCount)
                {
                    // failsafe return
                    return _matched;
                }
            }

            // Outside default and generic matching, surplus inputs are removed from the end of the
            // set. Example: _matches 2 with 5 inputs removes 3.
            if (!useDefaultMatch
                && generic == null
                && -1 != inputsLength)
            {
                // only used for preset patterns with leading left or right sides
                // cut down as necessary
                for (int i = Math.Max(_inputs.Count - inputsLength, 0); i > 0; i--)
                {
                    _inputs.Remove(_inputs.LastOrDefault());
                }
            }

            // Example: expected 2 with 2 inputs matches and with 1 does not; expected -1 needs at
            // least one input, except on the default path, where -1 always matches.
            _matched = (-1 == inputsLength ? _inputs.Count > 0 : _inputs.Count == inputsLength)
                || (useDefaultMatch && -1 == inputsLength);

            return _matched;
        }
        /// <summary>
        /// Evaluates the rules in list order, passing each the rules before it, and returns true
        /// only if every rule matched. The i-th generics list, when given, fixes the candidates of
        /// rule i.
        /// </summary>
        public static bool MakeMatch(IReadOnlyList<Match<T>> matches,
            Alphabet<T> alphabet,
            Predicate<T> visibility,
            bool useDefaultMatch = false,
            IReadOnlyList<IReadOnlyList<T>> generics = null)
        {
            // used for and IsNullValue nullT and CastNull resolution
            var terms = alphabet.EnumerateTerms();

            // Default matching and generic candidate lists exclude each other.
            if (useDefaultMatch && generics != null)
            {
                throw new ArgumentException("generics");
            }

            int? brokenMatch = null;
            var newMatches = new List<Match<T>>();

            for (int i = 0; i < matches.Count; i++)
            {
                var match = matches[i];
                // line match doesn't use defaults
                if (!match
                    .MakeMatch(newMatches, terms, useDefaultMatch, generics?[i],
                        alphabet.NullT, visibility))
                {
                    // mark the match and its successors for evaluation
                    brokenMatch = i;
                    // brokenMatch ends up as the last failing index; after a failure the remaining
                    // rules ignore their generic lists and match against the alphabet instead.
                    generics = null; // eliminate as possibility for evaluation
                    if (useDefaultMatch)
                    {
                        // no sense of continuing since all likewise this is not defined
                        break;
                    }
                }
                newMatches.Add(match);
            }

            // no fail, all is fine
            if (null == brokenMatch)
            {
                return true;
            }

            // not all could be matched - reset the remaining
            for (int i = brokenMatch.Value; i < matches.Count; i++)
            {
                // From the failing rule on, every rule is marked unmatched; those after it are
                // also marked not determined, including ones skipped by the break on the default
                // path.
                matches[i]._matched = false;
                if (i > brokenMatch)
                {
                    matches[i]._notDetermined = true;
                }
            }

            return false;
        }
        /// <summary>
        /// Must run before MakeMatch whenever _resolveAs changes.
        /// </summary>
        protected void ParseResolveAs()
        {
            _resolveAsItems = null;
            if (!string.IsNullOrEmpty(_resolveAs))
            {
                _resolveAsItems = _resolveAs.ToLowerInvariant().Split(SeparationTokens, StringSplitOptions.RemoveEmptyEntries);
            }

            // These flags use a case-insensitive substring search on the raw string, so the word
            // inside a longer token also sets them.
            _excludeSameSideResolution = _resolveAs?.Contains(ExcludeSameSideValueResolution, StringComparison.InvariantCultureIgnoreCase) ?? false;
            _reduceToOneResolution = _resolveAs?.Contains(ReduceDefaultValueString, StringComparison.InvariantCultureIgnoreCase) ?? false;
            _global = _resolveAs?.Contains(GlobalResolution, StringComparison.InvariantCultureIgnoreCase) ?? false;
        }

        /// <summary>
        /// Must run before MakeMatch whenever _default changes. The words any, all, visible and
        /// keepnull are matched exactly and case-sensitively, turned into flags and removed, so
        /// _defaults ends up holding only term names.
        /// </summary>
        protected void ParseDefault()
        {
            _defaults = null;
            _anyDefaultValue = false;
            _allDefaultValue = false;
            _visibleDefaultValue = false;
            _keepNullValue = false;
            if (!string.IsNullOrEmpty(_default))
            {
                _defaults = _default.Split(SeparationTokens, StringSplitOptions.RemoveEmptyEntries);
                _anyDefaultValue = _defaults.Contains(AnyDefaultValueString);
                if (_anyDefaultValue)
                {
                    _defaults = _defaults.Where(s => !string.Equals(s, AnyDefaultValueString)).ToArray();
                }

                _allDefaultValue = _defaults.Contains(AllDefaultValueString);
                if (_allDefaultValue)
                {
                    _defaults = _defaults.Where(s => !string.Equals(s, AllDefaultValueString)).ToArray();
                }

                _visibleDefaultValue = _defaults.Contains(VisibleDefaultValueString);
                if (_visibleDefaultValue)
                {
                    _defaults = _defaults.Where(s => !string.Equals(s, VisibleDefaultValueString)).ToArray();
                }

                _keepNullValue = _defaults.Contains(KeepNullValueString);
                if (_keepNullValue)
                {
                    _defaults = _defaults.Where(s => !string.Equals(s, KeepNullValueString)).ToArray();
                }
            }
        }

        /// <summary>
        /// Copies inputs and the matched flag from src, replacing the current ones; _notDetermined
        /// is left as it is.
        /// </summary>
        public void CopyInputsOf(Match<T> src)
        {
            InputsClear();
            AllInputsClear();
            _inputs.UnionWith(src._inputs);
            _allInputs.UnionWith(src._allInputs);
            _inputsWithNull.AddRange(src._inputsWithNull);
            _allInputsWithNull.AddRange(src._allInputsWithNull);
            _matched = src._matched;
        }
        /// <summary>
        /// Clears the results without touching the parsed conditions, defaults or resolve-as
        /// settings.
        /// </summary>
        public void ResetInputs()
        {
            InputsClear();
            AllInputsClear();
            _matched = false;
        }
        #endregion Matching: From Here
    }
}

/*
 * Evaluates a postfix boolean expression against one term's attributes. Match walks the tokens
 * produced by Match<T>.Parse with a stack of booleans: operators combine popped values, "true" and
 * "false" push constants, "#n.quantor.attribute" tokens inspect the inputs of the n-th earlier
 * rule, and every other token is checked with the subclass's TestAttribute. The expression must
 * leave exactly one value.
 */
using Dental.Utils;
using System;
using System.Collections.Generic;

namespace Dental.VisLib.Grammar
{
    public abstract class Term
    {
        #region Base members
        public const string LowerAttrib = "lower";
        public const string UpperAttrib = "upper";
        public const string AllQuantor = "all";
        public const string AnyQuantor = "any";
        public const string SameQuantor = "same";

        // support for individual matching of similarly marked terms e.g. "occl.same.mand"
        public abstract bool TestAttribute(string a);

        /// <summary>
        /// matches holds the input lists of the rules evaluated before the current one, indexed by
        /// #n; matchPos selects the element that the "same" quantor compares.
        /// </summary>
        public bool Match(IReadOnlyList<string> evaluator,
            List<List<Term>> matches = null,
            // this one is just for the term - used for getting all 2nd terms from element "same"
            int matchPos = -1)
        {
            var _stack = new Stack<bool>();

            // determine all the subterms
            foreach (var strippedTest in evaluator)
            {
                // strippedTest: test, a property, a relation-indexer, e.g. occl.4 by stripping the ()
                var loweredTst = strippedTest.ToLowerInvariant();

                // expression handling
                switch (loweredTst)
                {
                    case "!":
                        // Popping an empty stack throws InvalidOperationException, so an operator
                        // without enough operands stops evaluation.
                        _stack.Push(!_stack.Pop());
                        continue;
                    case "&":
                    case "|":
                    case "^":
                    case "=":
                        // l is the later operand; the order does not matter because all four
                        // operators are symmetric.
                        bool l = _stack.Pop();
                        bool r = _stack.Pop();
                        bool ir = false;
                        switch (loweredTst)
                        {
                            case "|":
                                ir = l || r;
                                break;
                            case "&":
                                ir = l && r;
                                break;
                            case "^":
                                ir = l ^ r;
                                break;
                            case "=":
                                ir = l == r;
                                break;
                        }
                        _stack.Push(ir);
                        continue;
                    case "true":
                        _stack.Push(true);
                        continue;
                    case "false":
                        _stack.Push(false);
                        continue;
                }

                // remap the template
                bool result;
                // if contains a # then will evaluate term under properness of INT.(ALL|ANY).TERM
                if (loweredTst.StartsWith("#", StringComparison.OrdinalIgnoreCase))
                {
                    // Example: "#1.all.lower" splits into "#1", "all" and "lower"; any other
                    // number of dot-separated parts is rejected.
                    var subtrms = loweredTst.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    if (3 != subtrms.Length)
                    {
                        throw new ArgumentException("Problem @ evaluation of the re-matched term! Wrong number of parameters - #(number).(all|any|same).Term");
                    }
                    else if (matches == null)
                    {
                        throw new ArgumentException("Matching with quantors was attempted without complete match list");
                    }

                    // retrieve selected list
                    var matchIndex = Conversions.AsInt(subtrms[0].Replace("#", "")) ?? -1;
                    // A negative index, or one Conversions.AsInt does not turn into a number
                    // (taken as -1), is rejected.
                    if (matchIndex < 0)
                    {
                        throw new ArgumentOutOfRangeException("arg");
                    }
                    if (matches.Count <= matchIndex)
                    {
                        throw new ArgumentException("Problem @ evaluation of the re-matched term! Wrong index: has " + matches.Count + ", should have " + (matchIndex + 1));
                    }

                    // get and evaluate the list of the match
                    var match = matches[matchIndex];
                    var method = subtrms[1];
                    switch (method)
                    {
                        // return what ALL match
                        case AllQuantor:
                        case AnyQuantor:
                            // "all" starts from true and ANDs over the list, "any" starts from
                            // false and ORs, so an empty list gives true for all and false for
                            // any.
                            bool allOrAnyMatch = method.Equals(AllQuantor);
                            result = allOrAnyMatch;
                            foreach (var term in match)
                            {
                                if (allOrAnyMatch)
                                    result &= term.TestAttribute(subtrms[2]);
                                else
                                    result |= term.TestAttribute(subtrms[2]);
                            }
                            break;
                        // we need the match at the concrete position
                        case SameQuantor:
                            // Compares only the element at matchPos; a missing position, including
                            // the default -1, evaluates to false.
                            if (matchPos >= 0 && match.Count > matchPos)
                            {
                                result = match[matchPos].TestAttribute(subtrms[2]);
                            }
                            else
                            {
                                result = false;
                            }
                            break;
                        default:
                            throw new ArgumentException("Problem @ evaluation of the re-matched term! Missing .all or .any, .same quantor");
                    }
                }
                // standard evaluation of attribute
                else
                {
                    result = TestAttribute(loweredTst);
                }
                _stack.Push(result);
            }

            // something weird was extracted
            if (0 == _stack.Count)
            {
                // An empty expression, e.g. one built from empty conditions, accepts every term.
                _stack.Push(true);
            }
            else if (_stack.Count > 1)
            {
                // Leftover values mean operands without operators between them, e.g. "upper
                // lower".
                throw new ArgumentException("Problem @ evaluation of the expression!");
            }
            return _stack.Pop();
        }
        #endregion Matching: From Here
    }
}

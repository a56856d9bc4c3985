/*
 * Element names for the condition markup. Each constant's value equals its identifier, and
 * Conditions is the tag the translator reports on error.
 */
namespace Dental.Utils.Caml
{
        public static class Tags
        {
            public const string Conditions = "Conditions";
            public const string Field = "Field";
            public const string And = "And";
            public const string Or = "Or";
            public const string Not = "Not";
            public const string State = "State";
        }
}

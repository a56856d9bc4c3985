/*
 * Holds the attribute-name constant Name, whose value equals its identifier.
 */
namespace Dental.Utils.Caml
{
        public static class Attributes
        {
                public const string Name = "Name";
        }
}

namespace Dental.VisLibPP.XMLUtils
{
    public partial class Style
    {
        /// <summary>Ids of styles looked up in the StyleManager by name.</summary>
        public static class Keys
        {
            public const string AfterComputedOpacity = nameof(AfterComputedOpacity);
        }
    }
}

namespace Dental.VisLibPP.Renderers.Primitive
{
    /// <summary>
    /// The FW4 platform and plunger types. Callers number an item by its place on the platform and
    /// on the plunger; ToDigherType gives the factor that puts the plunger number one digit above
    /// the platform number (platform item 3, plunger item 2 give "23").
    /// </summary>
    public static class FW4Renderer
    {
        public enum Platform
        {
            FW4CPlatform3,
            FW4CPlatform4,
            FW4CPlatform5,
            FW4DPlatform,
            FW4LEPlatform,
            FW4XPlatform,
        }

        public enum Plunger
        {
            FW4HPlunger3,
            FW4HPlunger4,
            FW4HPlunger5,
            FW4LEPlunger,
            FW4Plunger3,
            FW4Plunger4,
            FW4Plunger5,
        }

        public static int ToDigherType(this Platform platform) => 10;
    }
}

/*
 * Holds one popup message with its expiry time and id.
 */
using System;

namespace Dental.VisLibPP.Application3D
{
    partial class D3DApp
    {
        private class PopupInfo
        {
            public readonly string Text;
            public readonly DateTime DisplayUntil;
            public readonly int ID;

            public PopupInfo(string text, DateTime displayUntil, int id)
            {
                // A leading @ marks a resource key: @Saved becomes the resource string for Saved.
                Text = text.StartsWith("@", StringComparison.OrdinalIgnoreCase)
                    ? Dental.Utils.Resources.GetString(text[1..])
                    : text;

                DisplayUntil = displayUntil;
                ID = id;
            }
        }
    }
}

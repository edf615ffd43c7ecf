using System;

namespace TKTest
{
    /// <summary>Mouse buttons and keys held during a mouse event</summary>
    [Flags]
    public enum KButtons
    {
        M_LEFT = 1,
        M_RIGHT = 2,
        K_CTRL = 4
    }
}

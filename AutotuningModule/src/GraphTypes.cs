/*
 * Graph kinds numbered 0–7. Only Speed and Position are marked Browsable, and Reserved2 to
 * Reserved7 are hidden.
 */
using System.ComponentModel;

namespace AutotuningModule
{
    public enum GraphTypes
    {
        [Browsable(true)]
        Speed,
        [Browsable(true)]
        Position,
        [Browsable(false)]
        Reserved2,
        [Browsable(false)]
        Reserved3,
        [Browsable(false)]
        Reserved4,
        [Browsable(false)]
        Reserved5,
        [Browsable(false)]
        Reserved6,
        [Browsable(false)]
        Reserved7
    }
}

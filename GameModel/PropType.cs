/*
 * Prop kinds as distinct bit flags, so a cell can combine them, e.g. Block|Lock = 0x3.
 */
using System;

namespace GameModel
{
    [Flags]
    public enum PropType
    {
        None = 0,
        Block = 0x1,
        Lock = 0x2,
        Skull = 0x4,
        Shield = 0x8,
        Spider = 0x10,
        Hole = 0x20
    }
}

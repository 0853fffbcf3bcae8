/*
 * Flag values; Destination spans two bits, 0x08 and 0x10.
 */
using System;

namespace ZenroRo.ElitePI.DesignerV2
{
    [Flags]
    public enum LiveDataKind
    {
        None = 0x00,
        Traffic = 0x01,
        Stock = 0x02,
        Destination = 0x18,
    }
}

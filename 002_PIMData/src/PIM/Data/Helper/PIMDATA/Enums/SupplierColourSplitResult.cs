/*
 * Flag result of a supplier colour split: number, name, both, or nothing.
 */
using System;

namespace de.BrileTia.PIM.Data
{
    [Flags]
    public enum SupplierColourSplitResult
    {
        Failed = 0,

        Number = 1,
        Name = 2,

        Both = 3
    }
}

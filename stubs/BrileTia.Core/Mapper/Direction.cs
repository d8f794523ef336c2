// Stand-in for de.BrileTia.Core.Mapper.Direction (the maker's framework, not available):
// which way a mapped field travels, seen from the object: Import = filled from rows, Export = written to rows.
using System;

namespace de.BrileTia.Core.Mapper
{
    [Flags]
    public enum Direction
    {
        None = 0,
        Import = 1,
        Export = 2,
        Both = Import | Export,
    }
}

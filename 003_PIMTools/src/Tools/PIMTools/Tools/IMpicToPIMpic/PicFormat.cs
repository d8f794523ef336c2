using de.BrileTia.Core;

namespace de.BrileTia.PIM.Tools.IMpicToPIMpic
{
    /// <summary>
    /// Undefined comes first, so it is the value of any PicFormat that was never assigned.
    /// </summary>
    enum PicFormat { Undefined, INFOMAN, Direct }
}

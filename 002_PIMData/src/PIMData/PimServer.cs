/*
 * Resolves the server data root once: a relative serverdata folder under the working directory
 * while a debugger is attached, otherwise a fixed absolute path.
 */
using System.Diagnostics;
using System.IO;

namespace de.BrileTia.PIM.Data
{
  public static class PimServer
  {
    public static readonly string BaseDir;

    static PimServer()
    {
      if (Debugger.IsAttached)
      {
        BaseDir = "serverdata";
      }
      else
      {
        BaseDir = @"C:\PIM";
      }

      BaseDir = Path.GetFullPath(BaseDir);
    }
  }
}

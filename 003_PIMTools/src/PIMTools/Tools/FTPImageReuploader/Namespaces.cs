// FTPImageReuploaderTool imports de.BrileTia.PIM.Tools.Anreicherung (the namespace of AnreicherungTool) but uses nothing
// from it; declared here too so that it compiles while AnreicherungTool is left out of the build.
namespace de.BrileTia.PIM.Tools.Anreicherung
{
}

// Namespaces that the Artikel/variation screens, bulk commands, merges and duplicate finders import although nothing of
// them is used (empty namespaces of this compilation): the Editor's own .Info, .View, .Models.Artikel, .Services, PIM's
// .Data.Database/.BulkImport/.XmlImport/.SQLBuilderHelper, .Objects.Artikelexport,
// .Tools.XmlImport, and the maker's de.BrileTia.Core.Information, .Core.DependencyInjection, .Core.Extension,
// .Core.Mapper.Attributes, de.BrileTia.Infoman.Helper, de.BrileTia.UI.Result and LSDOTNETCOREDATA (stand-ins).
namespace de.BrileTia.PIM.Editor.Info { }
namespace de.BrileTia.PIM.Editor.View { }
namespace de.BrileTia.PIM.Editor.Models.Artikel { }
namespace de.BrileTia.PIM.Editor.Services { }
namespace de.BrileTia.PIM.Data.Database { }
namespace de.BrileTia.PIM.Data.BulkImport { }
namespace de.BrileTia.PIM.Data.XmlImport { }
namespace de.BrileTia.PIM.Data.SQLBuilderHelper { }
namespace de.BrileTia.PIM.Objects.Artikelexport { }
namespace de.BrileTia.PIM.Tools.XmlImport { }
namespace de.BrileTia.Core.Information { }
namespace de.BrileTia.Core.DependencyInjection { }
namespace de.BrileTia.Core.Extension { }
namespace de.BrileTia.Core.Mapper.Attributes { }
namespace de.BrileTia.Infoman.Helper { }
namespace de.BrileTia.UI.Result { }
namespace LSDOTNETCOREDATA { }

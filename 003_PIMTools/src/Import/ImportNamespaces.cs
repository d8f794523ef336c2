// ArtikelLoader and CSVMetadataHelper import de.BrileTia.Core.Extension (the maker's framework) but use no member of it: declared so the usings resolve.
namespace de.BrileTia.Core.Extension { }

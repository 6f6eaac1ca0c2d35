// Stand-in for HybridCLR's runtime API (focus-creative-games/hybridclr): .NET needs no AOT metadata
// supplement, so loading it succeeds and does nothing.
namespace HybridCLR
{
    public enum HomologousImageMode { Consistent, SuperSet }

    public enum LoadImageErrorCode
    {
        OK = 0, BAD_IMAGE, NOT_IMPLEMENT, AOT_ASSEMBLY_NOT_FIND, HOMOLOGOUS_ONLY_SUPPORT_AOT_ASSEMBLY,
        HOMOLOGOUS_ASSEMBLY_HAS_LOADED, INVALID_HOMOLOGOUS_MODE, PDB_BAD_FILE, UNKNOWN_IMAGE_FORMAT,
        UNSUPPORT_FORMAT_VERSION, UNMATCH_FORMAT_VARIANT,
    }

    public static class RuntimeApi
    {
        public static LoadImageErrorCode LoadMetadataForAOTAssembly(byte[] dllBytes, HomologousImageMode mode) => LoadImageErrorCode.OK;
    }
}

/*
 * Plain data for a Windows player build: a config holding build flags, a manifest template and a
 * set of asset images, each image giving its type, its scale and the path of its file.
 */
namespace WinPlayerBuildProgram.Data
{
    public class WinPlayerBuildConfig
    {
        public string VariationFolder;
        public bool WindowsBuildAndRunRemoteDeploy;
        public bool ServerPlayer;
        public bool CopyPdbFiles;
        public bool CopyD3D12Files;
        public string ManifestTemplate;
        public AssetImage[] AssetImages;
    }

    public struct AssetImage
    {
        public ImageType Type;
        public ImageScale Scale;
        public string Path;
    }

    // The build stores images under the first name of each pair, the AppX manifest reads them under the second.
    public enum ImageType
    {
        StoreLogo,
        APPLIST = StoreLogo,
        MediumTile,
        UAP_SQUARE150X150LOGO = MediumTile,
        SmallTile,
        UAP_SQUARE44X44LOGO = SmallTile,
        Wide,
        UAP_WIDE310X150LOGO = Wide,
        LargeTile,
        UAP_SQUARE310X310LOGO = LargeTile,
        /// <summary>
        /// These two names have no alias and take the next values after LargeTile (4), so
        /// UAP_SQUARE71X71LOGO is 5 and PackageSplashScreen is 6.
        /// </summary>
        UAP_SQUARE71X71LOGO,
        PackageSplashScreen
    }

    public enum ImageScale
    {
        Scale100,
        Scale150,
        Scale200
    }
}

/*
 * Reads theme data from Metadata/Themes.
 */
using CoreFramework;

namespace PixelLink
{
    public sealed class ThemeDataLoader : MetadataLoader<ThemeData>
    {
        public ThemeDataLoader() : base("Metadata/Themes")
        {
        }
    }
}

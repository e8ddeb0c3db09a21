/*
 * Scene names passed to SceneService.SwitchToScene.
 */
namespace PixelLink
{
    public static class SceneIdentifiers
    {
        public const string k_mainMenu = "MainMenu";
        public const string k_theme = "Theme";
        public const string k_puzzle = "Puzzle";
    }
}

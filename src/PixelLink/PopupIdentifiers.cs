/*
 * Popup names passed to the popup service.
 */
namespace PixelLink
{
    public static class PopupIdentifiers
    {
        public const string k_popupGameQuestion = "PopupGameQuestion";
    }
}

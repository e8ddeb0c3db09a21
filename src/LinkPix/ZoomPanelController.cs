namespace LinkPix
{
    /// <summary>
    /// The type of PuzzleController's zoom panel field; zooming itself runs through PuzzleView and
    /// ZoomScrollRect.
    /// </summary>
    public sealed class ZoomPanelController
    {
    }
}

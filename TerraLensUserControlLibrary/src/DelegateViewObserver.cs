namespace TerraLensUserControlLibrary {
    using SolviZa;

    /// <summary>
    /// Called by a ViewportObserver after each render of the viewport; okSnapshot is false when the
    /// render failed.
    /// </summary>
    internal delegate void DelegateViewObserver(Viewport2D viewport, bool okSnapshot);
}

namespace Cartoonizer.ToolsLib
{
    /// <summary>
    /// What the mouse does on the DrawingCanvas: nothing, or draw the crop rectangle.
    /// </summary>
    public enum ToolType
    {
        Pointer,
        Crop
    }
}

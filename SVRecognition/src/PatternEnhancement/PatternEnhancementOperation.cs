/*
 * Four pattern enhancement operations: Dark, Bright, Contrast and Texture.
 */
namespace ValbeVio.SVRecognition.PatternEnhancement
{
    public enum PatternEnhancementOperation
    {
        Dark,
        Bright,
        Contrast,
        Texture
    }
}

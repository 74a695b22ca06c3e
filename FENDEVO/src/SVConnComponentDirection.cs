// Connectivity codes the engine's connected-component labelling takes (CCLabel's first argument).
namespace FENDEVO
{
    public enum SVConnComponentDirection
    {
        SVConnComponent8 = 8
    }
}

// Types of this namespace that 031's FendevoRowWiseProcessor.GroupsMasksVariables.cs names in using aliases only;
// no code reaches a member of them, so they are declared without members.
namespace GarraNor
{
    public class SVIkonaArray { }
    public class SVIkonaImage { }
    public class SVPointF { }
    public class SVPoint { }
    public class SVRegion { }
    public class SVRectangle { }
    public class SVRange { }
}

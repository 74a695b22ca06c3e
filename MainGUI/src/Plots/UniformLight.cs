using System.Windows.Media;
using HelixToolkit.Wpf;
using System.Windows.Media.Media3D;

namespace ValbeVio.MainGUI.Plots {
  /// <summary>
  /// Lights the scene with only white ambient light, so every surface is lit evenly.
  /// </summary>
  public sealed class UniformLight : LightSetup {
    protected override void AddLights(Model3DGroup lightGroup) {
      lightGroup.Children.Add(new AmbientLight(Colors.White));
    }
  }
}

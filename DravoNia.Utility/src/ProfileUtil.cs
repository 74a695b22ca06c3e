/*
 * The event method ignores its name argument; calling it has no effect.
 */
namespace DravoNia.Utility
{
	public static class ProfileUtil
	{
		public static void RedGateProfileEvent(string name)
		{
		}
	}
}

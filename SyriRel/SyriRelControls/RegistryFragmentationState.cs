/*
 * Two registry states. Healthy is zero, so it is the enum's default.
 */
namespace SyriRelControls
{
	public enum RegistryFragmentationState
	{
		Healthy = 0,
		Fragmented = 1
	}
}

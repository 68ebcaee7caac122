/*
 * Reply of the device check, where haveTotpDevice stays true when the JSON leaves it out.
 */
namespace Solutions.Launcher.Core.Model
{
    class HaveDeviceResponse
    {
		public bool haveTotpDevice { get; set; } = true;
	}
}

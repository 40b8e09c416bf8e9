/*
 * Lists the three outcome kinds an UpdateFirmwareResult can hold.
 */
namespace Talvenor.Client.Firmware
{
	public enum UpdateFirmwareResultType
	{
		Success,
		Failure,
		Timeout
	}
}

/*
 * Holds a firmware update outcome as a type plus error text, and can only be built through the
 * static members. Success leaves the text empty, Timeout sets it to "Timeout", and each access
 * creates a new instance.
 */
namespace Talvenor.Client.Firmware
{
	public class UpdateFirmwareResult
	{
		private UpdateFirmwareResult(UpdateFirmwareResultType type, string errorDescription = "")
		{
			Type = type;
			ErrorDescription = errorDescription;
		}
		public static UpdateFirmwareResult Success => new UpdateFirmwareResult(UpdateFirmwareResultType.Success);
		public static UpdateFirmwareResult Error(string errorDescription) => new UpdateFirmwareResult(UpdateFirmwareResultType.Failure, errorDescription);
		public static UpdateFirmwareResult Timeout => new UpdateFirmwareResult(UpdateFirmwareResultType.Timeout, "Timeout");
		public UpdateFirmwareResultType Type { get; }
		public string ErrorDescription { get; }
	}
}

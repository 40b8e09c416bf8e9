using System;
using System.Threading;
using System.Threading.Tasks;
using Talvenor.Client.Firmware;

namespace Talvenor.Client.Services
{
	/// <summary>
	/// Phase reported to updateProgress together with the progress value.
	/// </summary>
	public enum FirmwareProgressType
	{
		Uploading,
		RestartingThing
	}

	/// <summary>
	/// The Task reports failure or timeout through UpdateFirmwareResult rather than through an
	/// exception type defined here.
	/// </summary>
	public interface IFirmwareService
	{
		/// <summary>
		/// Sends new firmware request to mqtt broker.
		/// </summary>
		/// <param name="token">OTA token or empty string</param>
		/// <param name="firmware">Firmware code</param>
		/// <param name="waitForRestart">True = wait until thing restarts</param>
		/// <param name="cancellationToken">Timeout token </param>
		/// <param name="updateProgress">(Progress, uploading)</param>
		Task<UpdateFirmwareResult> Update(string token, byte[] firmware, bool waitForRestart, CancellationToken cancellationToken = default(CancellationToken), Action<int, FirmwareProgressType> updateProgress = null);
	}
}

/*
 * Uploads a firmware image to a thing, identified by its token, through a begin, data and commit
 * exchange over the client connection. Each request is paired with its reply by a fresh
 * correlation id. The begin packet announces the image size and MD5 digest, and its ack gives the
 * largest chunk the receiver accepts. The image is then sent in chunks keyed by byte offset,
 * followed by a commit. A missing ack returns Timeout and a failed ack returns an error carrying
 * its string. When restart waiting is requested, the thing's uptime statistic read before the
 * upload is polled afterwards until it drops below that value.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Talvenor.Api.Firmware;
using Talvenor.Client.Firmware;
using Talvenor.Client.Helpers;
using Talvenor.Client.Node;
using Talvenor.Connection;
using Talvenor.Helpers;
using Talvenor.Node;
using Talvenor.Value.SimpleTypes;

using System.Linq;

using CommonLib.Logging;

namespace Talvenor.Client.Services
{
    class FirmwareService : IFirmwareService
    {
        readonly IClientConnectionHandler _clientConnectionHandler;
        readonly CorrelationIdGenerator   _correlationIdGenerator;

        readonly ILogger _logger = Logger.Get<ThingManagementService>();
        /// <summary>
        /// Starting chunk size of 204800 bytes, lowered to the receiver's maximum once the begin
        /// ack arrives.
        /// </summary>
        const    uint    DefaultChunkSize = 200 * 1024;
        readonly NodeService _nodeService;

        public FirmwareService(IClientConnectionHandler clientConnectionHandler, CorrelationIdGenerator correlationIdGenerator, NodeService nodeService)
        {
            _clientConnectionHandler = clientConnectionHandler;
            _correlationIdGenerator  = correlationIdGenerator;
            _nodeService             = nodeService;
        }

        /// <summary>
        /// Progress reported through updateProgress runs from 0 to 100 during the upload, or from 0
        /// to 80 when waitForRestart is true, leaving 80 to 100 for WaitForRestart.
        /// </summary>
        public async Task<UpdateFirmwareResult> Update(string token, byte[] firmware, bool waitForRestart, CancellationToken cancellationToken = default(CancellationToken), Action<int,FirmwareProgressType>? updateProgress = null)
        {
            // Uptime is captured before anything is sent; if no matching uptime node exists,
            // uptimeBefore stays null and the restart wait is skipped.
            var currentUptime       = _nodeService.All.FirstOrDefault(n => n.Name == "uptime" && n.Kind == NodeKind.Statistics && n.Thing.Token == token)?.Value as TalvenorTimeSpan;
            var uptimeBefore        = currentUptime?.Value;
            var chunkSize           = DefaultChunkSize;
            var updateFirmwareBegin = new UpdateFirmwareBeginFromUserPacket
            {
                CorrelationId = _correlationIdGenerator.GetNext(),
                ThingToken    = token,
                FirmwareSize  = (ulong)firmware.Length,
                FirmwareMd5   = CalculateMD5Hash(firmware),
            };
            // The begin ack gets 15 seconds, and a null result is treated as a timeout.
            var updateFirmwareBeginAckPacket = await _clientConnectionHandler.SendReceivePacket<UpdateFirmwareDataAckToUserPacket>(_logger, updateFirmwareBegin, cancellationToken, TimeSpan.FromSeconds(15), p => p.CorrelationId == updateFirmwareBegin.CorrelationId);
            if (updateFirmwareBeginAckPacket == null)
                return UpdateFirmwareResult.Timeout;
            if (!updateFirmwareBeginAckPacket.IsSuccess)
                return UpdateFirmwareResult.Error(updateFirmwareBeginAckPacket.ErrorString);
            uint dataIndex = 0;
            while (dataIndex < firmware.Length)
            {
                var correlationId = _correlationIdGenerator.GetNext();
                // Cancellation is checked once per chunk before the packet is built; the send
                // itself also receives the token.
                if (cancellationToken.IsCancellationRequested)
                    throw new OperationCanceledException();
                // The clamp runs on every pass but only changes the size the first time. For
                // example, 204800 with a MaxChunkSize of 65536 gives 65536-byte chunks. A
                // MaxChunkSize of 0 would zero the size, so 1000 bytes is used instead.
                if (chunkSize > updateFirmwareBeginAckPacket.MaxChunkSize)
                    chunkSize = updateFirmwareBeginAckPacket.MaxChunkSize;
                if (chunkSize == 0)
                    chunkSize = 1000;
                var firmwareData = firmware.Slice(dataIndex, chunkSize);
                var firmwareDataPacket = new UpdateFirmwareFromUserPacket
                {
                    CorrelationId = correlationId,
                    ThingToken = token,
                    FirmwareData = firmwareData,
                    DataIndex = dataIndex,
                };
                var firmwareDataAckPacket = await _clientConnectionHandler.SendReceivePacket<UpdateFirmwareDataAckToUserPacket>(_logger, firmwareDataPacket, cancellationToken, TimeSpan.FromSeconds(30), p => p.CorrelationId == correlationId);
                if (firmwareDataAckPacket == null)
                    return UpdateFirmwareResult.Timeout;
                if (!firmwareDataAckPacket.IsSuccess)
                    return UpdateFirmwareResult.Error(firmwareDataAckPacket.ErrorString);
                // Advances by the slice's own length rather than chunkSize, which keeps the offset
                // correct if the final slice is shorter.
                dataIndex += (uint)firmwareData.Length;
                var progress = waitForRestart ? 80 : 100;
                // Example: with a 1000-byte image, 500 bytes sent and waiting for restart,
                // progress is 500 * 80 / 1000 = 40.
                updateProgress?.Invoke((int)(dataIndex * progress / firmware.Length), FirmwareProgressType.Uploading);
            }
            var commitPacket = new UpdateFirmwareCommitFromUserPacket
            {
                CorrelationId = _correlationIdGenerator.GetNext(),
                ThingToken = token,
            };
            // The commit is sent only after every chunk is acked, with the same 15-second limit
            // and ack type as the begin packet.
            var commitAckPacket = await _clientConnectionHandler.SendReceivePacket<UpdateFirmwareDataAckToUserPacket>(_logger, commitPacket, cancellationToken, TimeSpan.FromSeconds(15), p => p.CorrelationId == commitPacket.CorrelationId);
            if (commitAckPacket == null)
                return UpdateFirmwareResult.Timeout;
            if (!commitAckPacket.IsSuccess)
                return UpdateFirmwareResult.Error(commitAckPacket.ErrorString);
            // Waits up to 20 seconds, scaling progress against a typical 5-second restart.
            if (waitForRestart && uptimeBefore != null)
                await WaitForRestart(token, uptimeBefore.Value, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(20), updateProgress, cancellationToken);
            return UpdateFirmwareResult.Success;
        }

        /// <summary>
        /// Polls the uptime node every 100 ms and returns true as soon as it reports less than
        /// uptimeBefore, which indicates a restart; it returns false once timeout elapses. While
        /// polling, progress climbs linearly from 80 to 100 over typicalRestartDuration and then
        /// stays at 100, and it is reported only on polls where the uptime node is found.
        /// </summary>
        async Task<bool> WaitForRestart(string token, TimeSpan uptimeBefore, TimeSpan typicalRestartDuration, TimeSpan timeout, Action<int, FirmwareProgressType>? updateProgress, CancellationToken cancellationToken)
        {
            var startTime = DateTime.Now;
            while (DateTime.Now - startTime < timeout)
            {
                if (_nodeService.All.FirstOrDefault(n => n.Name == "uptime" && n.Kind == NodeKind.Statistics && n.Thing.Token == token)?.Value is TalvenorTimeSpan currentUptimeValue)
                {
                    if (currentUptimeValue.Value < uptimeBefore)
                        return true;
                    var restartDuration      = DateTime.Now - startTime;
                    // Example: with a typical duration of 5 s and 2 s elapsed, the ratio is 100 -
                    // (3000 * 100 / 5000) = 40, so progress is 80 + 40 * 20 / 100 = 88.
                    var restartDurationRatio = restartDuration < typicalRestartDuration ? 100 - ((typicalRestartDuration.TotalMilliseconds - restartDuration.TotalMilliseconds) * 100 / typicalRestartDuration.TotalMilliseconds) : 100;
                    var progress             = 80 + ((restartDurationRatio) * 20 / 100);
                    updateProgress?.Invoke((int)progress, FirmwareProgressType.RestartingThing);
                }
                // Task.Delay throws when the token is cancelled, which ends the wait with an
                // exception rather than a false result.
                await Task.Delay(100, cancellationToken);
            }
            return false;
        }

        /// <summary>
        /// Returns the MD5 digest as 32 lowercase hex characters, two per byte via the "x2" format.
        /// </summary>
        public string CalculateMD5Hash(byte[] input)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(input);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}

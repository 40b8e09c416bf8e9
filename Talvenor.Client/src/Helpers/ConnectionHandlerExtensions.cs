/*
 * Sends one packet and waits for the first incoming packet of the requested type that passes an
 * optional filter. The default wait is ten seconds. The handler is attached to OnIncomingPacket
 * before sending, so a fast reply is not missed, and detached after a failed send or a finished
 * wait. PacketResult lets the wait end in a cancelled state, which the method turns into
 * OperationCanceledException.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Talvenor.Api;
using Talvenor.Connection;
using CommonLib.Logging;
using CommonLib.Tasks;

namespace Talvenor.Client.Helpers
{
    internal static class ConnectionHandlerExtensions
    {
        internal class PacketResult<TPacket>
        {
            private PacketResult(TPacket packet, bool isCancelled)
            {
                Packet = packet;
                IsCancelled = isCancelled;
            }

            public static PacketResult<TPacket> Cancelled => new PacketResult<TPacket>(default, true);
            public static PacketResult<TPacket> Result(TPacket packet)=> new PacketResult<TPacket>(packet, false);
            public TPacket Packet { get; }
            public bool IsCancelled { get; }
        }

        public static async Task<TPacket> SendReceivePacket<TPacket>(this IClientConnectionHandler connectionHandler, CommonLib.Logging.ILogger logger, IPacket toSend, CancellationToken token = default, TimeSpan? timeout = default, Func<TPacket, bool> packetMatchFunc = null )
            where TPacket: class, IPacket
        {
            timeout ??= TimeSpan.FromSeconds(10);
            // The lambda logs a timeout together with the name of the expected packet type.
            var tcs = new TimeoutTcs<PacketResult<TPacket>>(timeout.Value, PacketResult<TPacket>.Result(default),
                token, PacketResult<TPacket>.Cancelled, null, () => logger.Error("SendReceivePacket {0} Timeout", typeof(TPacket).Name), tcsName: "send_receive");

            void OnIncomingPacket(object sender, IPacket e)
            {
                // Packets of other types are ignored. When a filter is given, only a packet of the
                // right type that the filter accepts completes the wait.
                if (e is TPacket packet)
                {
                    if (packetMatchFunc == null)
                    {
                        tcs.TrySetResult(PacketResult<TPacket>.Result(packet));
                        return;
                    }

                    if (packetMatchFunc(packet))
                    {
                        tcs.TrySetResult(PacketResult<TPacket>.Result(packet));
                    }
                }
            }

            connectionHandler.OnIncomingPacket += OnIncomingPacket;
            // A failed send returns null without waiting, so callers must handle a null packet as
            // well as exceptions.
            if (!await connectionHandler.SendPacketAsync(toSend, token))
            {
                connectionHandler.OnIncomingPacket -= OnIncomingPacket;
                logger.Error("Failed to send packet");
                return null;
            }

            // If the wait ends with Result(default), Packet is null, so the method returns null
            // instead of throwing.
            var result = await tcs.Task;
            connectionHandler.OnIncomingPacket -= OnIncomingPacket;
            if (result.IsCancelled)
            {
                throw new OperationCanceledException();
            }

            return result.Packet;
        }
    }
}

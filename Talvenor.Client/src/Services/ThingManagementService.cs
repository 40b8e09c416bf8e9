/*
 * Asks the server, through request and reply packets, for the user's things and to add or remove
 * one, and keeps a cached list from the last successful listing. GetThings replaces the cache
 * wholesale, and RemoveThing deletes the matching entry once the server confirms. AddThing returns
 * the new thing without caching it, so Things shows it only after the next GetThings.
 */
using System.Threading.Tasks;
using Talvenor.Client.Helpers;
using CommonLib.Logging;
using Talvenor.Api.ThingManagement;
using Talvenor.Client.Services;
using Talvenor.Connection;
using System.Collections.Generic;
using System.Linq;

namespace Talvenor.Client.Services
{
    internal class ThingManagementService : IThingManagementService
    {
        private readonly IClientConnectionHandler _clientConnectionHandler;
        private readonly ILogger _logger = Logger.Get<ThingManagementService>();
        /// <summary>
        /// Each GetThings replaces this list rather than changing it in place, so a list obtained
        /// earlier from Things keeps its old entries.
        /// </summary>
        private List<TalvenorThing> _things = new List<TalvenorThing>();

        public ThingManagementService(IClientConnectionHandler clientConnectionHandler)
        {
            _clientConnectionHandler = clientConnectionHandler;
        }

        public async Task<IReadOnlyList<TalvenorThing>> GetThings(string tag = null)
        {
            _logger.Info("GetThings tag = {0}", tag);
            var thingListPacket = new GetThingListPacket
            {
                ThingTag = tag
            };

            var thingListResponsePacket =
                await _clientConnectionHandler.SendReceivePacket<GetThingListResponsePacket>(_logger, thingListPacket);
            // No reply leaves the cache as it was and returns null, whereas a reply without a
            // thing list empties the cache.
            if (thingListResponsePacket == null)
            {
                _logger.Info("GetThings response is null");
                return null;
            }

            var packetThings = thingListResponsePacket.Things;
            if (packetThings == null)
            {
                _things = new List<TalvenorThing>();
            }
            else
            {
                _things = packetThings
                    .Select(t => new TalvenorThing(t.Token, t.LastOnlineTime, t.IsOnline, t.Name, t.CreationTime, t.Tag))
                    .ToList();
            }

            return _things;
        }

        public async Task<TalvenorThing> AddThing(string tag = "")
        {
            var addThingResponsePacket = await _clientConnectionHandler.SendReceivePacket<AddThingResponsePacket>(_logger, new AddThingPacket(tag));
            // A null response means no reply was received; like a reply without a thing it gives null.
            var packetThing = addThingResponsePacket?.Thing;
            if (packetThing == null)
            {
                return null;
            }

            // The reply gives only token, creation time and tag. The new thing therefore has no
            // last online time, is marked offline and has no name.
            return new TalvenorThing(packetThing.Token, null, false, null, packetThing.CreationTime, packetThing.Tag);
        }

        public async Task RemoveThing(TalvenorThing thing)
        {
            var removeThingResponsePacket = await _clientConnectionHandler.SendReceivePacket<RemoveThingResponsePacket>(_logger, new RemoveThingPacket(thing.Token));
            // The cache entry is matched by the token in the reply, not the one sent. No reply or
            // no token leaves the cache untouched.
            var removedToken = removeThingResponsePacket?.Token;
            if (removedToken == null)
            {
                return;
            }

            var thingToRemove = _things.FirstOrDefault(t => t.Token == removedToken);
            if (thingToRemove == null)
            {
                return;
            }
            
            _things.Remove(thingToRemove);
        }

        public IEnumerable<TalvenorThing> Things => _things;
    }
}

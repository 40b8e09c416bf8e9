using Talvenor.Api;
using Talvenor.Api.ThingManagement;
using Talvenor.Api.ZeroConfiguration;

namespace Talvenor.Common
{
    public class CommonConstants
    {
        /// <summary>
        /// Every topic below starts with this prefix, so changing it moves all traffic to new
        /// topics.
        /// </summary>
        public const string SystemPrefix = "talvenor";

        // ReSharper disable once MemberCanBePrivate.Global
        public static readonly string ThingRequestTopic = $"{SystemPrefix}/d/req/";

        // ReSharper disable once MemberCanBePrivate.Global
        public static readonly string ThingResponseTopic = $"{SystemPrefix}/d/res/";

        // ReSharper disable once MemberCanBePrivate.Global
        public static readonly string UserRequestTopic = $"{SystemPrefix}/c/req/";

        // ReSharper disable once MemberCanBePrivate.Global
        public static readonly string UserResponseTopic = $"{SystemPrefix}/c/res/";

        // ReSharper disable once MemberCanBePrivate.Global
        public static readonly string ClientIncomingSubscriptionTopic = $"{SystemPrefix}/client/out/";

        // ReSharper disable once MemberCanBePrivate.Global
        public static readonly string ServerStatusTopic = $"{SystemPrefix}/server/status";

        /// <summary>
        /// Last-will topic prefix; a client identifier is appended after the trailing slash.
        /// </summary>
        public static readonly string LastWillTopicPrefix = $"{SystemPrefix}/client/lw/";
    }
}

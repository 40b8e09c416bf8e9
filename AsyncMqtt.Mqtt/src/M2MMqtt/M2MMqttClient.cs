/*
 * Wraps a library MQTT client of type TClient behind IMqttClient, turning its id-returning calls
 * and acknowledgement events into awaitable MqttResultType results. Connect builds a fresh TClient
 * and wires five library events to class-level handlers, which record acknowledged ids in three
 * locked lists and forward incoming messages and closed connections as this wrapper's own events.
 * Publish above QoS 0, Subscribe and Unsubscribe each attach a per-call handler and send, then
 * complete a TimeoutTcs: at once if the returned id is already listed, or later when the matching
 * acknowledgement arrives, removing that id. _isConnected gates these calls and is cleared by
 * Disconnect, Dispose and the connection-closed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonLib.Logging;
using CommonLib.Tasks;
using M2MqttCommon;
using uPLibrary.Networking.M2Mqtt;

// ReSharper disable InconsistentlySynchronizedField

namespace AsyncMqtt.Mqtt.M2MMqtt
{
   public class M2MMqttClient<TClient> : IMqttClient
      where TClient : IM2MMqttClient, new()
   {
      /// <summary>
      /// Replaced by each Connect and set to null by Dispose, so it is null before the first
      /// Connect and after disposal.
      /// </summary>
      private IM2MMqttClient _mqttClient;
      private readonly ILogger _logger;
      /// <summary>
      /// Set only by Connect; the operation methods return NotConnected while it is false, without
      /// touching the library client.
      /// </summary>
      private bool _isConnected;
      private bool _isDisposed;
      /// <summary>
      /// Turns off logging only for subscribe and publish acknowledgements; unsubscribe
      /// acknowledgements are always logged.
      /// </summary>
      public bool LogConfirmationEvents = true;
      /// <summary>
      /// Ids the library acknowledged that no call has matched yet; the class-level handlers add
      /// them, the WasXReceived checks remove them, and every access locks the list itself.
      /// </summary>
      private readonly List<uint> _receivedSubscribeIds = new List<uint>();
      private readonly List<uint> _receivedPublishIds = new List<uint>();
      private readonly List<ushort> _receivedUnsubscribeIds = new List<ushort>();


      /// <summary>
      /// MqttClientFactory.Create calls this constructor through reflection with one string
      /// argument.
      /// </summary>
      public M2MMqttClient(string logSubtag = null)
      {
         _logger = Logger.Get("MQTT", logSubtag);

         _logger.MethodName();
      }

      public async Task<MqttResultType> Connect(MqttClientConfiguration configuration, CancellationToken cancellationToken)
      {
         // Each connect creates a new underlying client and registers handlers on it; an earlier
         // client is let go of first, so its events no longer reach this wrapper.
         if (_mqttClient != null)
         {
            UnregisterFromEvents(_mqttClient);
            try
            {
               // Errors from the old client are ignored so the reconnect still goes ahead.
               await _mqttClient.Disconnect();
            }
            catch (Exception)
            {
            }
         }

         _mqttClient = new TClient();
         // Handlers go on before the library connect call, so a connection-closed event raised
         // while connecting already reaches this wrapper.
         RegisterForEvents(_mqttClient);
         try
         {
            var result = await _mqttClient
               .Connect(configuration.Hostname, configuration.Port, configuration.CleanSession,
                  configuration.KeepAlive, configuration.ClientId, configuration.LastWill?.Topic,
                  configuration.LastWill?.Message, (byte)(configuration.LastWill?.Qos ?? MqttQos.AtMostOnce), configuration.LastWill?.Retain ?? false,
                  configuration.Credential?.Username, configuration.Credential?.Password)
               .ThrowOnCancel(cancellationToken);
            _logger.Info($"Connected with result {result}");

            // A non-success library result still returns normally but leaves the wrapper
            // disconnected, e.g. ConnectionRefused gives _isConnected false and
            // MqttResultType.ConnectionRefused.
            _isConnected = result == M2MqttConnectResultType.Success;
            return result.ToMqttResultType();
         }
         catch (Exception exc)
         {
            _logger.Exception(exc);

            // An OperationCanceledException from the awaited connect maps to Cancelled before any
            // message text is checked.
            if (exc is OperationCanceledException)
            {
               return MqttResultType.Cancelled;
            }

            // Other exceptions are told apart only by message text, checked in this order with a
            // case-sensitive match; a message with neither phrase gives ConnectionFailed.
            if (exc.Message.Contains("DNS resolve timeout"))
            {
               return MqttResultType.DnsResolveTimeout;
            }

            if (exc.Message.Contains("Connect timeout"))
            {
               return MqttResultType.ConnectTimeout;
            }

            return MqttResultType.ConnectionFailed;
         }
      }

      public bool IsConnected => _isConnected;

      /// <summary>
      /// Attached in RegisterForEvents, before any per-call handler, so it runs first and the id is
      /// already in the list when the per-call handler in Subscribe checks it.
      /// </summary>
      private void OnMqttMsgSubscribed(object o, MqttMsgSubscribedEventArgs args)
      {
         if (LogConfirmationEvents)
         {
            _logger.MethodName(new { args.MessageId });
         }
         lock (_receivedSubscribeIds)
         {
            _receivedSubscribeIds.Add(args.MessageId);
         }
      }

      /// <summary>
      /// Runs before the per-call handler in Publish for the same reason, and records the id
      /// whether or not IsPublished is true.
      /// </summary>
      private void OnMqttMsgPublished(object o, MqttMsgPublishedEventArgs args)
      {
         if (LogConfirmationEvents)
         {
            _logger.MethodName(new { args.MessageId, args.IsPublished });
         }
         lock (_receivedPublishIds)
         {
            _receivedPublishIds.Add(args.MessageId);
         }
      }

      private void OnMqttMsgUnsubscribed(object o, MqttMsgUnsubscribedEventArgs args)
      {
         _logger.MethodName(new { args.MessageId });
         // Unsubscribe ids are ushort, so they are kept in their own list.
         lock (_receivedUnsubscribeIds)
         {
            _receivedUnsubscribeIds.Add(args.MessageId);
         }
      }

      /// <summary>
      /// Like the unsubscribe check, a matched id is removed, so an id the library hands out again
      /// after wrapping waits for its own confirmation.
      /// </summary>
      private bool WasSubscribeReceived(uint subscribeId)
      {
         lock (_receivedSubscribeIds)
         {
            return _receivedSubscribeIds.Remove(subscribeId);
         }
      }

      private bool WasPublishReceived(uint publishId)
      {
         lock (_receivedPublishIds)
         {
            return _receivedPublishIds.Remove(publishId);
         }
      }

      /// <summary>
      /// A matched unsubscribe id is removed, so a later check for the same id returns false.
      /// </summary>
      private bool WasUnsubscribeReceived(ushort unsubscribeId)
      {
         lock (_receivedUnsubscribeIds)
         {
            if (_receivedUnsubscribeIds.Contains(unsubscribeId))
            {
               _receivedUnsubscribeIds.Remove(unsubscribeId);
               return true;
            }
            return false;
         }
      }

      /// <summary>
      /// Must stay in step with UnregisterFromEvents, or an old client keeps feeding this wrapper
      /// after a reconnect.
      /// </summary>
      private void RegisterForEvents(IM2MMqttClient client)
      {
         client.MqttMsgPublishReceived += MqttClientOnMqttMsgPublishReceived;
         client.ConnectionClosed += MqttClientOnConnectionClosed;
         client.MqttMsgSubscribed += OnMqttMsgSubscribed;
         client.MqttMsgPublished += OnMqttMsgPublished;
         client.MqttMsgUnsubscribed += OnMqttMsgUnsubscribed;
      }

      private void UnregisterFromEvents(IM2MMqttClient client)
      {
         client.MqttMsgPublishReceived -= MqttClientOnMqttMsgPublishReceived;
         client.ConnectionClosed -= MqttClientOnConnectionClosed;
         client.MqttMsgSubscribed -= OnMqttMsgSubscribed;
         client.MqttMsgPublished -= OnMqttMsgPublished;
         client.MqttMsgUnsubscribed -= OnMqttMsgUnsubscribed;
      }

      /// <summary>
      /// The flag is cleared before the event is raised, so a ConnectionClosed listener already
      /// sees IsConnected false.
      /// </summary>
      private void MqttClientOnConnectionClosed(object sender, EventArgs eventArgs)
      {
         _logger.Info("OnConnectionClosed");
         _isConnected = false;
         ConnectionClosed?.Invoke(this, EventArgs.Empty);
      }

      /// <summary>
      /// Skips the IsConnected check. A returned id of 0 counts as NetworkProblem; any exception,
      /// including one from a null library client before Connect or after Dispose, gives Other.
      /// Only a nonzero id adds to MessagesSent.
      /// </summary>
      public MqttResultType PublishForget(string topic, byte[] message, MqttQos qos, bool retain)
      {
         int id;
         try
         {
            id = _mqttClient.Publish(topic, message, (byte)qos, retain);

            if (id == 0)
            {
               return MqttResultType.NetworkProblem;
            }
         }
         catch (Exception _)
         {
            return MqttResultType.Other;
         }

         MessagesSent++;
         return MqttResultType.Success;
      }

      /// <summary>
      /// QoS 0 goes through PublishForget and completes at once; QoS 1 and 2 wait up to five
      /// seconds for a MqttMsgPublished event carrying the returned id.
      /// </summary>
      public Task<MqttResultType> Publish(string topic, byte[] message, MqttQos qos, bool retain,
         CancellationToken cancellationToken)
      {
         _logger.MethodName(new { topic, qos, retain });
         if (!_isConnected)
         {
            return Task.FromResult(MqttResultType.NotConnected);
         }

         // Captured once, so attach, send and detach all use the same library client even if
         // Connect replaces _mqttClient meanwhile.
         var mqttClient = _mqttClient;

         if (qos == MqttQos.AtMostOnce)
         {
            return Task.FromResult(PublishForget(topic, message, qos, retain));
         }

         // The handler reads the id through this cell; until Publish returns it holds 0, so no
         // acknowledgement matches.
         var publishId = new uint[1];
         TimeoutTcs<MqttResultType> taskCompletion = null;
         // Passed to TimeoutTcs; when it runs it detaches the per-call handler from the captured
         // client.
         void OnTimeout()
         {
            mqttClient.MqttMsgPublished -= OnMqttMsgPublished;
         }

         taskCompletion = new TimeoutTcs<MqttResultType>(
            TimeSpan.FromSeconds(5),
            MqttResultType.Timeout,
            cancellationToken,
            MqttResultType.Cancelled,
            OnTimeout);

         // The handler is attached before sending so a fast acknowledgement is not missed, and
         // detached once the task ends, however it ends.
         mqttClient.MqttMsgPublished += OnMqttMsgPublished;
         taskCompletion.Task.ContinueWith(_ => mqttClient.MqttMsgPublished -= OnMqttMsgPublished);

         try
         {
            publishId[0] = mqttClient.Publish(topic, message, Convert.ToByte(qos), retain);
            // Catches an acknowledgement that arrived before Publish returned: the per-call
            // handler skipped it while the id was still 0, but the class-level handler had already
            // recorded it.
            if (WasPublishReceived(publishId[0]))
            {
               MessagesSent++;
               taskCompletion.TrySetResult(MqttResultType.Success);
            }
         }
         catch (Exception _)
         {
            taskCompletion.TrySetResult(MqttResultType.Other);
         }

         // The id is also still 0 after an exception, when Other has already been passed to
         // TrySetResult.
         if (publishId[0] == 0)
         {
            taskCompletion.TrySetResult(MqttResultType.NetworkProblem);
         }

         return taskCompletion.Task;


         // Inside Publish this local function shadows the class-level handler of the same name, so
         // the += and -= above refer to it. Because it runs after the class-level handler, a
         // matching id must already be listed; if it is not, it throws. IsPublished false gives
         // AccessDenied.
         void OnMqttMsgPublished(object sender, MqttMsgPublishedEventArgs args)
         {
            if (args.MessageId != publishId[0])
            {
               return;
            }

            if (!WasPublishReceived(publishId[0]))
            {
               throw new InvalidOperationException();
            }

            if (args.IsPublished)
            {
               MessagesSent++;
               taskCompletion.TrySetResult(MqttResultType.Success);
            }
            else
            {
               taskCompletion.TrySetResult(MqttResultType.AccessDenied);
            }
         }

      }

      /// <summary>
      /// Wraps the topic in a one-element array; the five-second default timeout is applied in the
      /// array overload.
      /// </summary>
      public Task<MqttResultType> Subscribe(string topic, MqttQos qos, TimeSpan? timeout = null, CancellationToken cancellationToken = default)
      {
         return Subscribe(new[] { topic }, qos, timeout, cancellationToken);
      }

      public async Task<MqttResultType> Subscribe(string[] topics, MqttQos qos, TimeSpan? timeout = null, CancellationToken cancellationToken = default)
      {
         timeout ??= TimeSpan.FromSeconds(5);
         _logger.MethodName(new { topics = topics.ToLoggable(), qos });
         // Read before the connected check and used for the whole call, so the handler is detached
         // from the same client it was attached to.
         IM2MMqttClient mqtt = _mqttClient;
         if (!_isConnected)
         {
            return MqttResultType.NotConnected;
         }

         var subscribeId = new uint[1];
         // When TimeoutTcs runs the final callback, it removes the subscribe id if one was
         // recorded and then throws, because an acknowledgement arrived but never completed the
         // task.
         var taskCompletion = new TimeoutTcs<MqttResultType>(
            timeout.Value,
            MqttResultType.Timeout,
            cancellationToken,
            MqttResultType.Cancelled, null,
            () =>
            {
               if (WasSubscribeReceived(subscribeId[0]))
               {
                  throw new InvalidOperationException(
                     $"Timed out even though subscribe id {subscribeId[0]} was received");
               }
            });

         // Here the handler is detached only after the await at the end, not by a continuation as
         // in Publish and Unsubscribe.
         mqtt.MqttMsgSubscribed += OnMqttMsgSubscribed;

         try
         {
            // Every topic gets the same QoS; three topics at AtLeastOnce send the array {1, 1, 1}.
            subscribeId[0] = mqtt.Subscribe(topics, topics.Select(t => Convert.ToByte(qos)).ToArray());
            _logger.Info("Subscribe id: {0}", subscribeId[0]);
            // Matches an acknowledgement that came before the id was known, as in Publish.
            if (WasSubscribeReceived(subscribeId[0]))
            {
               taskCompletion.TrySetResult(MqttResultType.Success);
            }
         }
         catch (Exception _)
         {
            taskCompletion.TrySetResult(MqttResultType.Other);
         }

         if (subscribeId[0] == 0)
         {
            taskCompletion.TrySetResult(MqttResultType.NetworkProblem);
         }

         var result = await taskCompletion.Task;
         mqtt.MqttMsgSubscribed -= OnMqttMsgSubscribed;

         return result;

         // Shadows the class-level handler of the same name and runs after it. Only the message id
         // is examined, and a match always gives Success.
         void OnMqttMsgSubscribed(object sender, MqttMsgSubscribedEventArgs args)
         {
            if (args.MessageId != subscribeId[0])
            {
               return;
            }

            if (!WasSubscribeReceived(subscribeId[0]))
            {
               throw new InvalidOperationException();
            }

            taskCompletion.TrySetResult(MqttResultType.Success);
         }
      }

      /// <summary>
      /// Follows the same pattern as Publish with a fixed five-second timeout, but a matching
      /// acknowledgement always gives Success.
      /// </summary>
      public Task<MqttResultType> Unsubscribe(string topic, CancellationToken cancellationToken = default)
      {
         _logger.MethodName(new { topic });

         if (!_isConnected)
         {
            return Task.FromResult(MqttResultType.NotConnected);
         }

         var mqtt = _mqttClient;
         var unsubscribeId = new ushort[1];
         TimeoutTcs<MqttResultType> taskCompletion = null;
         void OnTimedOut()
         {
            mqtt.MqttMsgUnsubscribed -= OnMqttMsgUnsubscribed;
         }
         taskCompletion = new TimeoutTcs<MqttResultType>(
            TimeSpan.FromSeconds(5),
            MqttResultType.Timeout,
            cancellationToken,
            MqttResultType.Cancelled,
            OnTimedOut);

         mqtt.MqttMsgUnsubscribed += OnMqttMsgUnsubscribed;
         taskCompletion.Task.ContinueWith(_ => mqtt.MqttMsgUnsubscribed -= OnMqttMsgUnsubscribed);

         try
         {
            // Sends a single-topic request; a returned id of 0 is handled below.
            unsubscribeId[0] = mqtt.Unsubscribe(new[] { topic });
            if (WasUnsubscribeReceived(unsubscribeId[0]))
            {
               taskCompletion.TrySetResult(MqttResultType.Success);
            }
         }
         catch (Exception _)
         {
            taskCompletion.TrySetResult(MqttResultType.Other);
         }

         if (unsubscribeId[0] == 0)
         {
            taskCompletion.TrySetResult(MqttResultType.NetworkProblem);
         }

         return taskCompletion.Task;


         void OnMqttMsgUnsubscribed(object sender, MqttMsgUnsubscribedEventArgs args)
         {
            if (unsubscribeId[0] != args.MessageId)
            {
               return;
            }

            if (!WasUnsubscribeReceived(unsubscribeId[0]))
            {
               throw new InvalidOperationException();
            }

            taskCompletion.TrySetResult(MqttResultType.Success);
         }

      }

      /// <summary>
      /// Counts every incoming message before forwarding it with this wrapper as sender; a null
      /// payload is logged with an empty length.
      /// </summary>
      private void MqttClientOnMqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs args)
      {
         _logger.Info("PublishReceived topic={0}, length = {1}", args.Topic, args.Message?.Length);
         MessagesReceived++;
         PublishReceived?.Invoke(this, new MqttPublishReceivedArgs(args.Topic, args.Message));
      }

      public event EventHandler<MqttPublishReceivedArgs> PublishReceived;
      public event EventHandler ConnectionClosed;

      /// <summary>
      /// Throws only after Dispose; otherwise returns Success on every path, ignoring library
      /// errors. The handlers stay on the library client until the next Connect or Dispose removes
      /// them.
      /// </summary>
      public async Task<MqttResultType> Disconnect()
      {
         _logger.MethodName();
         if (_isDisposed)
         {
            throw new InvalidOperationException("Attempted to disconnect mqtt client that was already disposed");
         }

         if (!_isConnected)
         {
            return MqttResultType.Success;
         }

         // Cleared before the await, so a second call made during the disconnect returns Success
         // at once and new operations see NotConnected.
         _isConnected = false;
         try
         {
            await _mqttClient.Disconnect();
         }
         catch (Exception)
         {
         }

         return MqttResultType.Success;
      }

      public int MessagesReceived { get; private set; }
      public int MessagesSent { get; private set; }

      public MqttClientConfiguration Configuration { get; private set; }

      /// <summary>
      /// Returns a copy taken under the lock that holds only acknowledged subscribe ids no
      /// Subscribe call has matched yet.
      /// </summary>
      public IReadOnlyList<uint> ReceivedSubscribeIds
      {
         get
         {
            lock (_receivedSubscribeIds)
            {
               return new List<uint>(_receivedSubscribeIds);
            }
         }
      }

      /// <summary>
      /// Returns a copy taken under the lock that holds publish ids not yet matched by Publish.
      /// </summary>
      public IReadOnlyList<uint> ReceivedPublishIds
      {
         get
         {
            lock (_receivedPublishIds)
            {
               return new List<uint>(_receivedPublishIds);
            }
         }
      }

      /// <summary>
      /// Async void: callers cannot await the disconnect, so an error from it is swallowed here, as
      /// Disconnect does.
      /// </summary>
      public async void Dispose()
      {
         _logger.MethodName();
         if (_mqttClient != null)
         {
            UnregisterFromEvents(_mqttClient);
            // Asks the library client, not _isConnected, so a connection the wrapper already
            // marked closed is still torn down if the library reports it open.
            if (_mqttClient.IsConnected)
            {
               try
               {
                  await _mqttClient.Disconnect();
               }
               catch (Exception)
               {
               }
            }
            _isConnected = false;
         }

         // After this, Disconnect throws, Publish, Subscribe and Unsubscribe return NotConnected,
         // and PublishForget returns Other.
         _mqttClient = null;
         _isDisposed = true;
      }
   }
}

using System;

namespace Talvenor.Client.Services
{
	/// <summary>
	/// Raises Changed when a counter or value changes, so consumers can refresh.
	/// </summary>
	public interface IUserStatistics
	{
		/// <summary>
		/// Handlers receive no details. Re-read the properties to see what changed.
		/// </summary>
		event EventHandler Changed;
		/// <summary>
		/// Count of all messages sent since TalvenorUser was created.
		/// </summary>
		int MessagesSent { get; }

		/// <summary>
		/// Count of all messages received since TalvenorUser was created.
		/// </summary>
		int MessagesReceived { get; }
		
		/// <summary>
		/// Count of reconnects since TalvenorUser was created.
		/// </summary>
		int ReconnectCount { get; }

		/// <summary>
		/// Username used by client
		/// </summary>
		string Username { get; }

		/// <summary>
		/// Server name used by client
		/// </summary>
		string ServerName { get; }

		/// <summary>
		/// How many heartbeat requests were respondet to.
		/// </summary>
		int HeartbeatsReceived { get; }

		/// <summary>
		/// Time elapsed since the last connection was established.
		/// If user was never connected, returns null.
		/// </summary>
		TimeSpan? OnlineTime { get; }

		/// <summary>
		/// Returns time when last connecting started
		/// </summary>
		TimeSpan? LastConnectingTime { get; }

		/// <summary>
		/// Time elapsed since the thing was started.
		/// If user was never connected, returns null.
		/// </summary>
		TimeSpan TimeSinceStartup { get; }

		/// <summary>
		/// Total amount of time since user started when the user was not yet connected.
		/// </summary>
		TimeSpan TotalOfflineTime { get; }

		/// <summary>
		/// Total connected time
		/// </summary>
		TimeSpan TotalOnlineTime { get; }

		/// <summary>
		/// Topic for receiving packets
		/// </summary>
		string InTopic { get; }

		/// <summary>
		/// Topic for sending packets
		/// </summary>
		string OutTopic { get; }

		/// <summary>
		/// Client Id
		/// </summary>
		string ClientId { get; }
	}
}

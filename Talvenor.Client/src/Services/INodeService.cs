using System;
using System.Collections.Generic;
using Talvenor.Client.Node;

namespace Talvenor.Client.Services
{
	/// <summary>
	/// Implementations own subscriptions, so Dispose must be called to release them.
	/// </summary>
	public interface INodeService : IDisposable
	{
		/// <summary>
		/// Position of node is used in Updates
		/// </summary>
		IReadOnlyList<ClientNode> All { get; }

		/// <summary>
		/// Return node by name, name doesn't have to be unique
		/// </summary>
		ClientNode GetByName(string name);

		/// <summary>
		/// Return node by name
		/// </summary>
		ClientNode this[string name] { get; }

		/// <summary>
		/// Fires every time node list was changed
		/// </summary>
		event EventHandler<NodeListChangedArgs> NodeListChanged;

		/// <summary>
		/// Disable receiving packet about changing node list.
		/// </summary>
		void StopReceivingChangeNotifications();

		/// <summary>
		/// Enable receiving packet about changing node list.
		/// </summary>
		void StartReceivingChangeNotifications();

		/// <summary>
		/// If enabled, server will send packets about changing of node list
		/// </summary>
		bool NodeChangeSubscriptionEnabled { get; }

		/// <summary>
		/// If automatic updates enabled, change of any node value triggers update packet to be send to server
		/// </summary>
		bool AutomaticUpdatesEnabled { get; set; }

		/// <summary>
		/// Manually send updates to server
		/// </summary>
		void SendUpdates();
	}
}

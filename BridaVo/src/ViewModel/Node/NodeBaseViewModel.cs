using System;
using Talvenor.Client.Node;
using Talvenor.Node;
using Talvenor.Value;
using BridaVo.Services;
using BridaVo.ViewModel.Mvvm;
using Xamarin.Forms;

namespace BridaVo.ViewModel.Node
{
    /// <summary>
    /// Common part of every node row. Dispose must be called to release the node's events.
    /// </summary>
    internal abstract class NodeBaseViewModel : ViewModelBase, IDisposable
    {
        private readonly NodeIconProvider _nodeIconProvider;
        private ImageSource _icon;
        private bool _isDisposed;

        protected NodeBaseViewModel(ClientNode node, IThing thing, NodeIconProvider nodeIconProvider)
        {
            Node = node ?? throw new ArgumentNullException(nameof(node));
            _nodeIconProvider = nodeIconProvider;

            Node.NodeStateChanged += NodeOnNodeStateChanged;
            Node.ValueRequested += NodeOnValueRequested;
        }

        public ClientNode Node { get; }

        public string Name => Node.Name;

        /// <summary>
        /// Built on first use, since the icon reads the application's colour resources.
        /// </summary>
        public ImageSource Icon => _icon ?? (_icon = _nodeIconProvider?.GetNodeIcon(Node));

        /// <summary>
        /// True while a requested value is on its way to the thing.
        /// </summary>
        public bool IsBusy => Node.NodeState == ClientNodeState.Requesting
                              || Node.NodeState == ClientNodeState.ChangingValue
                              || Node.NodeState == ClientNodeState.DeviceProcessing;

        public abstract string ValueStr { get; }

        /// <summary>
        /// Takes a value the server reported for the node.
        /// </summary>
        public void UpdateValue(ITalvenorValue newValue)
        {
            if (_isDisposed || newValue == null)
            {
                return;
            }

            UpdateValueInternal(newValue);
        }

        protected abstract void UpdateValueInternal(ITalvenorValue newValue);

        /// <summary>
        /// Called when a new value was requested for the node, before the node holds it.
        /// </summary>
        protected virtual void NewValueRequested(ITalvenorValue value)
        {
        }

        private void NodeOnValueRequested(object sender, ITalvenorValue value)
        {
            NewValueRequested(value);
        }

        private void NodeOnNodeStateChanged(object sender, ClientNodeState state)
        {
            RaisePropertyChanged(nameof(IsBusy));
        }

        public virtual void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            Node.NodeStateChanged -= NodeOnNodeStateChanged;
            Node.ValueRequested -= NodeOnValueRequested;
        }
    }
}

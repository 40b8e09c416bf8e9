using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CommonLib.Logging;
using Talvenor.Api.NodeUpdates;
using Talvenor.Client.Node;
using Talvenor.Client.Services;
using Talvenor.Node;
using BridaVo.Navigation;
using BridaVo.Services;
using BridaVo.ViewModel.Mvvm;
using BridaVo.ViewModel.Node;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;

namespace BridaVo.ViewModel.ModalDialogs.ThingMore
{
    /// <summary>
    /// Details popup of one thing; its statistics are kept live from the user's node list.
    /// </summary>
    internal class ThingMoreViewModel : ViewModelBase, IDisposable
    {
        private readonly IThing _thing;
        private readonly PopupNavigationManager _popupNavigation;
        private readonly UserStateProvider _userStateProvider;
        private readonly UserService _userService;
        private readonly INodeViewModelFactory _nodeViewModelFactory;
        private readonly IDispatcherService _dispatcherService;
        private readonly ILogger _logger = Logger.Get<ThingMoreViewModel>();

        private INodeService _nodeService;

        public delegate ThingMoreViewModel Factory(IThing thing);

        public ThingMoreViewModel(IThing thing,
            PopupNavigationManager popupNavigation,
            UserStateProvider userStateProvider,
            UserService userService,
            INodeViewModelFactory nodeViewModelFactory,
            IDispatcherService dispatcherService)
        {
            _thing = thing;
            _popupNavigation = popupNavigation;
            _userStateProvider = userStateProvider;
            _userService = userService;
            _nodeViewModelFactory = nodeViewModelFactory;
            _dispatcherService = dispatcherService;

            Statistics = new ObservableCollection<StatisticViewModel>();
            UpgradeFirmwareCommand = new RelayCommand(UpgradeFirmware);
            CancelCommand = new RelayCommand(Close);

            // Subscribes before reading the list, so a change arriving in between is not lost;
            // adding a node twice is prevented by the id check in AddStatistics.
            _nodeService = _userStateProvider.User?.Nodes;
            if (_nodeService != null)
            {
                _nodeService.NodeListChanged += NodeServiceOnNodeListChanged;
                AddStatistics(_nodeService.All);
            }
        }

        public string Name => _thing.Name;
        public string Token => _thing.Token;

        public ObservableCollection<StatisticViewModel> Statistics { get; }

        public ICommand UpgradeFirmwareCommand { get; }
        public ICommand CancelCommand { get; }

        private bool IsStatisticOfThisThing(ClientNode node)
        {
            return node.Kind == NodeKind.Statistics && node.Thing?.Token == _thing.Token;
        }

        private void AddStatistics(IEnumerable<ClientNode> nodes)
        {
            foreach (var node in nodes.Where(IsStatisticOfThisThing))
            {
                if (Statistics.Any(s => s.NodeViewModel.Node.NodeId.IsEqual(node.NodeId)))
                {
                    continue;
                }

                // The factory returns null for a node it cannot show; such a node is left out.
                var nodeViewModel = _nodeViewModelFactory.CreateNodeViewModel(node, _thing);
                if (nodeViewModel != null)
                {
                    Statistics.Add(new StatisticViewModel(node.Name, nodeViewModel));
                }
            }
        }

        private void UpdateStatistics(IEnumerable<ValueUpdateItem> valueUpdates)
        {
            foreach (var update in valueUpdates)
            {
                var statistic = Statistics.FirstOrDefault(s => s.NodeViewModel.Node.NodeId.IsEqual(update.NodeId));
                statistic?.NodeViewModel.UpdateValue(update.Value);
            }
        }

        private void RemoveStatistics(IEnumerable<NodeId> removedNodeIds)
        {
            foreach (var nodeId in removedNodeIds)
            {
                var statistic = Statistics.FirstOrDefault(s => s.NodeViewModel.Node.NodeId.IsEqual(nodeId));
                if (statistic == null)
                {
                    continue;
                }

                Statistics.Remove(statistic);
                statistic.NodeViewModel.Dispose();
            }
        }

        /// <summary>
        /// Node list changes come from the connection's threads, so the list is changed on the UI
        /// thread, in the same order as the device list applies them.
        /// </summary>
        private void NodeServiceOnNodeListChanged(object sender, NodeListChangedArgs args)
        {
            _dispatcherService.BeginInvokeIfRequired(() =>
            {
                if (_nodeService == null)
                {
                    return;
                }

                AddStatistics(args.NewNodes);
                UpdateStatistics(args.ValueUpdates);
                RemoveStatistics(args.RemovedNodes);
            });
        }

        /// <summary>
        /// Picks a firmware file, then replaces this popup with the update dialog, which runs the
        /// upload. Leaving the app for the file picker would pause the user (and drop its
        /// connection), so pause and resume are suspended while the picker is open.
        /// </summary>
        private async void UpgradeFirmware()
        {
            FileData file;
            try
            {
                _userService.PauseResumeSuspended = true;
                file = await CrossFilePicker.Current.PickFile();
            }
            catch (Exception e)
            {
                _logger.Exception(e);
                return;
            }
            finally
            {
                _userService.PauseResumeSuspended = false;
            }

            // No file means the user cancelled the picker.
            if (file == null)
            {
                return;
            }

            var firmwareService = _userStateProvider.User?.FirmwareService;
            if (firmwareService == null)
            {
                _logger.Warn("No user, firmware update of {0} skipped", _thing.Token);
                return;
            }

            _logger.Info("Firmware '{0}' ({1} bytes) picked for {2}", file.FileName, file.DataArray?.Length ?? 0, _thing.Token);
            var updateViewModel = new UpdateFirmwareDialogViewModel(_thing, file.FileName, file.DataArray, firmwareService, _popupNavigation, _dispatcherService);

            await _popupNavigation.PopAsync();
            await _popupNavigation.Push(updateViewModel);
            updateViewModel.Start();
        }

        private async void Close()
        {
            await _popupNavigation.PopAsync();
        }

        public void Dispose()
        {
            if (_nodeService != null)
            {
                _nodeService.NodeListChanged -= NodeServiceOnNodeListChanged;
                _nodeService = null;
            }

            foreach (var statistic in Statistics)
            {
                statistic.NodeViewModel.Dispose();
            }

            Statistics.Clear();
        }
    }
}

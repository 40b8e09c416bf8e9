/*
 * Runs a function node on demand and reports the outcome through user dialogs. ExecuteCommand
 * calls the node with no arguments while a loading indicator naming the node and its thing is
 * shown. On success it toasts the return value and the elapsed time; on any failure it shows an
 * alert with the exception message.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using Acr.UserDialogs;
using Talvenor.Client.Node;
using Talvenor.Node;
using Talvenor.Value;
using BridaVo.Services;
using BridaVo.ViewModel.Mvvm;

namespace BridaVo.ViewModel.Node
{
    internal class NodeFunctionViewModel : NodeBaseViewModel
    {
        private readonly IUserDialogs _dialogs;

        private ClientNode _node;
        private ICommand _executeCommand;

        public NodeFunctionViewModel(ClientNode functionNode, IThing thing, NodeIconProvider nodeIconProvider, IUserDialogs dialogs)
            : base(functionNode, thing, nodeIconProvider)
        {
            _node = functionNode;
            _dialogs = dialogs;
        }

        public ICommand ExecuteCommand => _executeCommand ?? (_executeCommand = new RelayCommand(Execute));

        /// <summary>
        /// The method is async void, so the catch below is what keeps a failing call from escaping
        /// as an unhandled exception.
        /// </summary>
        private async void Execute()
        {
            try
            {
                string message = $"Executing '{_node.Name}' " +
                                 $"\non" +
                                 $"{_node.Thing.Name}...";

                ITalvenorValue retVal;
                int elapsedMs;
                // Disposing the loading handle closes the indicator, so it disappears before the
                // toast or, on an exception, before the alert.
                using (_dialogs.Loading(message))
                {
                    Stopwatch sw = Stopwatch.StartNew();
                    retVal = await _node.Execute(Array.Empty<ITalvenorValue>());
                    sw.Stop();
                    elapsedMs = (int) sw.ElapsedMilliseconds;
                }

                _dialogs.Toast("Function executed successfully\n" +
                               $"Return value: {retVal} " +
                               $"Elapsed: {elapsedMs.ToString()} ms",
                    TimeSpan.FromSeconds(2));
            }
            catch (Exception ex)
            {
                _dialogs.Alert(ex.Message, "Failed to execute function");
            }
        }

        public override string ValueStr => "Function";

        /// <summary>
        /// Function nodes have no value to display, so updates are ignored.
        /// </summary>
        protected override void UpdateValueInternal(ITalvenorValue newValue)
        {

        }
    }
}

/*
 * Runs one firmware upload through the firmware service and turns its outcome into dialog state.
 * Start checks the bytes, raises the base class's progress flags, awaits the service with the
 * shared cancellation token and OnProgress as callback, and passes every outcome (success,
 * cancellation or exception) to Finish. OnProgress and Finish both post their changes through the
 * dispatcher, and IsProgress is the state they share: OnProgress drops reports once Finish has
 * cleared it, and Cancel uses it to choose between cancelling the token and popping the popup.
 */
using System;
using System.Threading;
using System.Windows.Input;
using CommonLib.Logging;
using Talvenor.Client.Firmware;
using Talvenor.Client.Services;
using Talvenor.Node;
using BridaVo.Navigation;
using BridaVo.Services;
using BridaVo.ViewModel.Mvvm;

namespace BridaVo.ViewModel.ModalDialogs
{
    /// <summary>
    /// Uploads a firmware file to one thing and waits for it to restart, showing the phase and
    /// progress, then the outcome. The button cancels while the update runs and closes the dialog
    /// afterwards; closing the dialog in any way (Dispose) cancels a running update.
    /// </summary>
    internal class UpdateFirmwareDialogViewModel : TalvenorBaseViewModel, IDisposable
    {
        private readonly IThing _thing;
        private readonly string _fileName;
        private readonly byte[] _firmware;
        private readonly IFirmwareService _firmwareService;
        private readonly PopupNavigationManager _popupNavigation;
        private readonly IDispatcherService _dispatcherService;
        /// <summary>
        /// One source for the dialog's whole lifetime: Cancel and Dispose both cancel it and it is
        /// never replaced, so once cancelled, any later update call gets an already cancelled
        /// token.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly ILogger _logger = Logger.Get<UpdateFirmwareDialogViewModel>();

        private string _operationDescription;
        private double _progress;
        private bool _isSuccess;
        private string _doneText;
        private string _errorString;
        private string _cancelText;

        internal UpdateFirmwareDialogViewModel(IThing thing,
            string fileName,
            byte[] firmware,
            IFirmwareService firmwareService,
            PopupNavigationManager popupNavigation,
            IDispatcherService dispatcherService)
        {
            _thing = thing;
            _fileName = fileName;
            _firmware = firmware;
            _firmwareService = firmwareService;
            _popupNavigation = popupNavigation;
            _dispatcherService = dispatcherService;

            CancelText = "Cancel";
            CancelCommand = new RelayCommand(Cancel);
        }

        public string OperationDescription
        {
            get => _operationDescription;
            set => Set(ref _operationDescription, value);
        }

        /// <summary>
        /// 0 to 1, as the progress bar takes it.
        /// </summary>
        public double Progress
        {
            get => _progress;
            set => Set(ref _progress, value);
        }

        public bool IsSuccess
        {
            get => _isSuccess;
            set => Set(ref _isSuccess, value);
        }

        public string DoneText
        {
            get => _doneText;
            set => Set(ref _doneText, value);
        }

        public string ErrorString
        {
            get => _errorString;
            set => Set(ref _errorString, value);
        }

        public string CancelText
        {
            get => _cancelText;
            set => Set(ref _cancelText, value);
        }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// Runs the update once. async void: the outcome is shown by the dialog, not returned.
        /// </summary>
        public async void Start()
        {
            // An empty file finishes as an error without ever setting IsProgress, so the button
            // closes the dialog at once.
            if (_firmware == null || _firmware.Length == 0)
            {
                Finish(UpdateFirmwareResult.Error($"File '{_fileName}' is empty"));
                return;
            }

            // IsProgress must be true before the service is called, so that a press of the button
            // cancels the token instead of closing the dialog, and so that OnProgress accepts
            // reports.
            IsNeutral = false;
            IsProgress = true;
            Progress = 0;
            OperationDescription = "Uploading firmware...";
            _logger.Info("Updating firmware of {0} with '{1}'", _thing.Token, _fileName);

            UpdateFirmwareResult result;
            try
            {
                result = await _firmwareService.Update(_thing.Token, _firmware, true, _cts.Token, OnProgress);
            }
            catch (OperationCanceledException)
            {
                // A cancellation is shown as a failed update whose description is "Update
                // cancelled".
                result = UpdateFirmwareResult.Error("Update cancelled");
            }
            catch (Exception e)
            {
                _logger.Exception(e);
                result = UpdateFirmwareResult.Error(e.Message);
            }

            Finish(result);
        }

        /// <summary>
        /// Progress comes from the connection's threads as a percentage.
        /// </summary>
        private void OnProgress(int percent, FirmwareProgressType progressType)
        {
            _dispatcherService.BeginInvokeIfRequired(() =>
            {
                // A report that runs after Finish has cleared IsProgress is dropped, so it cannot
                // move the bar or change the text of a dialog that already shows its result.
                if (!IsProgress)
                {
                    return;
                }

                // The percentage is clamped, then scaled: 42 gives 0.42, 130 gives 1.0 and -5
                // gives 0.
                Progress = Math.Max(0, Math.Min(100, percent)) / 100.0;
                OperationDescription = progressType == FirmwareProgressType.Uploading
                    ? "Uploading firmware..."
                    : "Restarting thing...";
            });
        }

        private void Finish(UpdateFirmwareResult result)
        {
            // Logged on the calling thread, before the state change is posted to the dispatcher.
            _logger.Info("Firmware update of {0} finished: {1} {2}", _thing.Token, result.Type, result.ErrorDescription);
            _dispatcherService.BeginInvokeIfRequired(() =>
            {
                IsProgress = false;
                if (result.Type == UpdateFirmwareResultType.Success)
                {
                    // The bar is set full, since the last report may have been below 100.
                    Progress = 1;
                    DoneText = $"Firmware of '{_thing.Name}' updated";
                    IsSuccess = true;
                }
                else
                {
                    ErrorString = $"Firmware update failed: {result.ErrorDescription}";
                    // ErrorString is copied into the base class's ErrorMessage before IsError is
                    // set.
                    ErrorMessage = ErrorString;
                    IsError = true;
                }

                // Together with IsProgress being false, this makes the next press of the button
                // pop the dialog.
                CancelText = "Close";
            });
        }

        private async void Cancel()
        {
            // IsProgress is only cleared inside Finish's dispatched action, so until then the
            // button cancels and the dialog stays open to show the result.
            if (IsProgress)
            {
                _cts.Cancel();
                return;
            }

            await _popupNavigation.PopAsync();
        }

        public void Dispose()
        {
            // Once the update has finished, cancelling no longer changes the result that is shown.
            _cts.Cancel();
        }
    }
}

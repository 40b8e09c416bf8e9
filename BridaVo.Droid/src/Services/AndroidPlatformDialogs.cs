/*
 * Opens Android system settings screens for shared code through IPlatformDialogs. Callers read
 * SupportedDialogs and pass one of its entries to OpenDialog, which dispatches to a method that
 * starts the matching settings activity.
 */
using Android.Content;
using Android.Provider;
using Android.Runtime;
using BridaVo.Services;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace BridaVo.Droid.Services
{
    public class AndroidPlatformDialogs : IPlatformDialogs
    {
        public AndroidPlatformDialogs()
        {
            // Only the battery-optimization screen is offered, which matches the one branch that
            // OpenDialog handles.
            SupportedDialogs = new[] { PlatformDialogType.DisableBatteryOptimization };
        }

        public void OpenDialog(PlatformDialogType dialogType)
        {
            if (dialogType == PlatformDialogType.DisableBatteryOptimization)
            {
                OpenBatteryOptimizationDialog();
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(dialogType), dialogType, null);
            }
        }

        private void OpenBatteryOptimizationDialog()
        {
            try
            {
                var intent = new Intent();
                // NewTask is required because the activity is started from the application
                // context, not from an activity.
                intent.SetFlags(ActivityFlags.NewTask);
                intent.SetAction(Settings.ActionIgnoreBatteryOptimizationSettings);

                Android.App.Application.Context.StartActivity(intent);
            }
            catch
            {
            }
        }

        public IReadOnlyList<PlatformDialogType> SupportedDialogs { get; }
    }
}

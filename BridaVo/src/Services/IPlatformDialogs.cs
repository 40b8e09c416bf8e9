/*
 * Contract for opening platform dialogs; SupportedDialogs lists the types the platform offers.
 */
using System.Collections.Generic;

namespace BridaVo.Services
{
    public interface IPlatformDialogs
    {
        void OpenDialog(PlatformDialogType dialogType);
        IReadOnlyList<PlatformDialogType> SupportedDialogs { get; }
    }
}

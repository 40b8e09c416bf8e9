/*
 * Startup and initialization steps that log entries can be tagged with.
 */
namespace BridaVo.Helpers.Logging
{
    public enum OperationType
    {
        Bootstrapper,
        FormsInit,
        MainActivityOnCreate,
        LoadApplication,
        InitLibraries,
        AndroidBootstrapper,
        AppConstructor,
        BootstrapperRegister,
        BindTalvenorService,
        MaterialInit
    }
}

/*
 * Android background service that owns a UserService while a client is bound. It hands the bound
 * client a binder that exposes the service instance.
 */
using Android.App;
using Android.Content;
using Android.OS;
using BridaVo.Services;
using Java.Util.Logging;

namespace BridaVo.Droid.Services
{
    [Service]
    public class TalvenorService : Service
    {
        private readonly Logger _logger = Logger.GetLogger("[TALVENOR_SERVICE]");
        private UserService _talvenorUserService;

        public TalvenorService()
        {
            _logger.Info("Constructor");
        }

        public override void OnCreate()
        {
            _logger.Info("OnCreate");
            base.OnCreate();
        }

        public override IBinder OnBind(Intent intent)
        {
            _logger.Info("OnBind");

            // A new UserService is created on each bind, and OnDestroy disposes the current one.
            _talvenorUserService = new UserService();

            return new TalvenorServiceBinder(this);
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            _logger.Info("OnStartCommand");

            // Sticky asks the system to recreate the service after it is killed, and to call
            // OnStartCommand again with a null intent.
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            _logger.Info("OnDestroy");

            _talvenorUserService?.Dispose();
            _talvenorUserService = null;

            base.OnDestroy();
        }
    }

    /// <summary>
    /// Lets clients in the same process reach the service object directly once they receive this
    /// binder on connection.
    /// </summary>
    public class TalvenorServiceBinder : Binder
    {
        public TalvenorServiceBinder(TalvenorService talvenorService)
        {
            TalvenorService = talvenorService;
        }

        public TalvenorService TalvenorService { get; }
    }
}

// Stands in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: hosts the Forms application in the activity, turns the activity's lifecycle into the app's start/sleep/resume, shows the main page (Appearing/Disappearing of the pages on screen) and handles back.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Derives from Activity, where Xamarin.Forms' class derives from AppCompatActivity, and draws
    /// no native views: the pages counted as on screen come from walking the application's main
    /// page.
    /// </summary>
    public class FormsAppCompatActivity : Activity
    {
        private enum LifecycleState
        {
            Uninitialized,
            OnCreate,
            OnStart,
            OnResume,
            OnPause,
            OnStop,
            OnRestart,
            OnDestroy,
        }

        private Xamarin.Forms.Application _application;
        private LifecycleState _previousState = LifecycleState.Uninitialized;
        private LifecycleState _currentState = LifecycleState.Uninitialized;
        private List<Page> _visiblePages = new List<Page>();

        /// <summary>
        /// Only stored; nothing here reads it, whereas Xamarin.Forms inflates the tab bar of tabbed
        /// pages from this layout resource.
        /// </summary>
        public static int TabLayoutResource { get; set; }

        /// <summary>
        /// Only stored; nothing here reads it, whereas Xamarin.Forms inflates the toolbar from this
        /// layout resource.
        /// </summary>
        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Makes the application the running one (Application.Current) and shows its main page,
        /// following later changes of it.
        /// </summary>
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));

            if (_application != null)
                _application.PropertyChanged -= OnPagePropertyChanged;

            _application = application;
            Xamarin.Forms.Application.SetCurrentApplication(application);
            application.PropertyChanged += OnPagePropertyChanged;
            UpdateVisiblePages();
        }

        protected internal override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetState(LifecycleState.OnCreate);
        }

        protected internal override void OnStart()
        {
            base.OnStart();
            SetState(LifecycleState.OnStart);
        }

        protected internal override void OnRestart()
        {
            base.OnRestart();
            SetState(LifecycleState.OnRestart);
        }

        protected internal override void OnResume()
        {
            base.OnResume();
            SetState(LifecycleState.OnResume);
        }

        protected internal override void OnPause()
        {
            base.OnPause();
            SetState(LifecycleState.OnPause);
        }

        protected internal override void OnStop()
        {
            base.OnStop();
            SetState(LifecycleState.OnStop);
        }

        protected internal override void OnDestroy()
        {
            if (_application != null)
                _application.PropertyChanged -= OnPagePropertyChanged;
            foreach (var page in _visiblePages)
                page.PropertyChanged -= OnPagePropertyChanged;
            _visiblePages = new List<Page>();
            base.OnDestroy();
            SetState(LifecycleState.OnDestroy);
        }

        /// <summary>
        /// The page on screen handles back first (a navigation page pops); otherwise the
        /// activity finishes.
        /// </summary>
        public override void OnBackPressed()
        {
            if (_application?.MainPage?.SendBackButtonPressed() == true)
                return;

            base.OnBackPressed();
        }

        private void SetState(LifecycleState state)
        {
            _previousState = _currentState;
            _currentState = state;

            if (_application == null)
                return;
            if (_previousState == LifecycleState.OnCreate && _currentState == LifecycleState.OnStart)
                _application.SendStart();
            else if (_previousState == LifecycleState.OnStop && _currentState == LifecycleState.OnRestart)
                _application.SendResume();
            else if (_previousState == LifecycleState.OnPause && _currentState == LifecycleState.OnStop)
                _application.SendSleep();
        }

        private void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Xamarin.Forms.Application.MainPage):
                case nameof(MasterDetailPage.Master):
                case nameof(MasterDetailPage.Detail):
                case nameof(NavigationPage.CurrentPage):
                    UpdateVisiblePages();
                    break;
            }
        }

        /// <summary>
        /// Pages that left the screen get Disappearing (innermost first), pages that came on it
        /// get Appearing (outermost first), as the native page views would on being detached and
        /// attached.
        /// </summary>
        private void UpdateVisiblePages()
        {
            var visible = new List<Page>();
            CollectVisible(_application?.MainPage, visible);

            var gone = _visiblePages.Where(p => !visible.Contains(p)).Reverse().ToList();
            var added = visible.Where(p => !_visiblePages.Contains(p)).ToList();
            if (gone.Count == 0 && added.Count == 0)
                return;

            foreach (var page in gone)
                page.PropertyChanged -= OnPagePropertyChanged;
            foreach (var page in added)
                page.PropertyChanged += OnPagePropertyChanged;
            _visiblePages = visible;

            foreach (var page in gone)
                page.SendDisappearing();
            foreach (var page in added)
                page.SendAppearing();
        }

        private static void CollectVisible(Page page, List<Page> visible)
        {
            if (page == null || visible.Contains(page))
                return;
            visible.Add(page);
            // Only master-detail, navigation and tabbed pages are walked, so a Shell counts as
            // visible alone and none of its pages get Appearing, unlike Xamarin.Forms, where the
            // Shell renderer shows its current page.
            switch (page)
            {
                case MasterDetailPage masterDetail:
                    CollectVisible(masterDetail.Master, visible);
                    CollectVisible(masterDetail.Detail, visible);
                    break;
                case NavigationPage navigation:
                    CollectVisible(navigation.CurrentPage, visible);
                    break;
                case TabbedPage tabbed:
                    CollectVisible(tabbed.CurrentPage, visible);
                    break;
            }
        }
    }
}

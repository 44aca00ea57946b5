/*
 * Base page that runs the subclass's DoInitialize once, on first appearance or on resume if it has
 * not run yet. A resume sets FromOnResume so that the OnAppearing which follows does not run
 * initialization again. Setting ForceRefreshOnAppearing makes every appearance run DoInitialize.
 * Sleep is passed to the overridable OnSleepAsync.
 */
using zenvevan.Core.Interfaces;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace zenvevan.Views.Base
{
    public abstract class BaseContentPage : ContentPage, IAppStateAware
    {
        #region Fields, properties
        private bool _fromOnResume = false;
        private bool _initDone = false;
        private bool _forceRefreshOnAppearing = false;

        protected abstract Task DoInitialize();

        protected bool FromOnResume
        {
            get { return _fromOnResume; }
            private set
            {
                if (_fromOnResume == value) return;
                _fromOnResume = value;
                this.OnPropertyChanged(nameof(FromOnResume));
            }
        }

        public bool ForceRefreshOnAppearing
        {
            get { return _forceRefreshOnAppearing; }
            set
            {
                if (_forceRefreshOnAppearing == value) return;
                _forceRefreshOnAppearing = value;
                OnPropertyChanged(nameof(ForceRefreshOnAppearing));
            }
        }

        #endregion

        /// <summary>
        /// When app was in a sleep state and now, its resumed, that should be run
        /// </summary>
        public async Task OnResumeApplicationAsync()
        {
            // Set before the check so the next OnAppearing is skipped even when no initialization
            // happens here.
            this.FromOnResume = true;

            if (IsInitialized())
                return;

            await Initialize();
        }

        #region On appearing logic
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (this.FromOnResume)
            {
                // The flag is cleared here, so it suppresses exactly one appearance.
                this.FromOnResume = false;
                return;
            }

            if (IsInitialized())
                return;

            await Initialize();
        }

        protected virtual bool IsInitialized()
        {
            // With ForceRefreshOnAppearing true this is always false, so DoInitialize runs on
            // every appearance.
            return _initDone && !ForceRefreshOnAppearing;
        }

        private async Task Initialize()
        {
            await DoInitialize();
            // Set only after DoInitialize completes; if it throws, the flag stays false and the
            // next appearance tries again.
            _initDone = true;
        }
        #endregion

        #region App state handling
        /// <summary>
        /// When app changes state to sleeping, runs the page's sleep handling
        /// </summary>
        public Task OnSleepApplicationAsync()
        {
            return OnSleepAsync();
        }

        public async Task OnStartApplicationAsync()
        {
            return;
        }

        protected virtual Task OnSleepAsync()
        {
            // Default sleep handling does nothing; subclasses override it.
            return Task.CompletedTask;
        }
        #endregion
    }
}

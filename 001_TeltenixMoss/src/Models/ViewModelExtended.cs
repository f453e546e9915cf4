using Teltenix.Moss.Services;
using GalaSoft.MvvmLight;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Teltenix.Moss.Models
{
    /// <summary>
    /// Base view model with a busy flag and page lifecycle hooks.
    /// </summary>
    public class ViewModelExtended : ObservableObject
    {
        bool _isBusy;
        bool _isLoaded;

        public bool IsBusy
        {
            get { return _isBusy; }
            set { this.Set(ref _isBusy, value, nameof(IsBusy)); }
        }

        public bool IsLoaded
        {
            get { return _isLoaded; }
            set { this.Set(ref _isLoaded, value, nameof(IsLoaded)); }
        }

        /// <summary>
        /// Called when the associated page appears, equivalent to OnAppearing
        /// </summary>
        public virtual void OnAppearing()
        {
        }

        /// <summary>
        /// Called when the associated page disappears, equivalent to OnDisappearing
        /// </summary>
        public virtual void OnDisappearing()
        {
        }

        public virtual void OnConnectivityChanged()
        {
        }

        /// <summary>
        ///      Perform the given action asynchroneously, set IsBusy property to true during the execution of this action
        /// </summary>
        /// <returns></returns>
        protected virtual async Task<TaskResult<TResult>> AsyncRun<TResult>(Func<TResult> action, TaskOptions options = TaskOptions.None)
        {
            return await InternalAsyncRun(() => action(), options);
        }

        protected virtual async Task<TaskResult> AsyncRun(Action action, TaskOptions options = TaskOptions.None)
        {
            return await InternalAsyncRun(() => { action(); return true; }, options);
        }

        /// <summary>
        /// The task is waited on inside Task.Run, so the UI thread is not blocked; a fault arrives
        /// as the task's own exception, not wrapped in an AggregateException.
        /// </summary>
        protected virtual async Task<TaskResult> AsyncRun(Func<Task> action, TaskOptions options = TaskOptions.None)
        {
            return await InternalAsyncRun(() => { action().GetAwaiter().GetResult(); return true; }, options);
        }

        /// <summary>
        /// As above; t.Result is read only after the wait, which rethrows the task's own exception.
        /// </summary>
        protected virtual async Task<TaskResult<TResult>> AsyncRun<TResult>(Func<Task<TResult>> action, TaskOptions options = TaskOptions.None)
        {
            return await InternalAsyncRun(() =>
            {
                Task<TResult> t = action();
                t.GetAwaiter().GetResult();
                return t.Result;
            }, options);
        }

        /// <summary>
        /// Never throws: exceptions go to IErrorService unless DontHandleException is set, and are
        /// always stored in Error.
        /// </summary>
        private async Task<TaskResult<TResult>> InternalAsyncRun<TResult>(Func<TResult> action, TaskOptions options)
        {
            var result = new TaskResult<TResult>();
            // IsBusy stays untouched when DontChangeBusy is set, so nested runs do not clear an
            // outer busy state.
            if ((options & TaskOptions.DontChangeBusy) == 0) IsBusy = true;
            try
            {
                result.Result = await Task.Run(() => action());
            }
            catch (Exception ex)
            {
                if ((options & TaskOptions.DontHandleException) == 0) DependencyService.Get<IErrorService>().HandleException(ex);
                result.Error = ex;
            }             

            // Runs after the catch as well, so IsBusy is reset even when the action fails.
            if ((options & TaskOptions.DontChangeBusy) == 0) IsBusy = false;
            return result;
        }

        /* UTILITIES METHODS */
        
        public double UsefullHeight  // Usefull height ie without Toolbar for example
        {
            get
            {
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    return App.DisplayScreenHeight;
                }
                else
                {
                    return App.DisplayScreenHeight;
                }
            }
        }

        /// <summary>
        /// 96% of the screen width; for example a 1000-wide screen gives 960.
        /// </summary>
        public double UsefullWidth   // Usefull width ie without Margin
        {
            get
            {
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    return App.DisplayScreenWidth*0.96;
                }
                else
                {
                    return App.DisplayScreenWidth *0.96;
                }
            }
        }
      
        /// <summary>
        /// A third of the usable width at a 1.33 ratio; for example 960 gives 425.6.
        /// </summary>
        public double MaxCameraHeight
        {
            get
            {
                
                    return UsefullWidth/3*1.33;
                
            }
        }

        /// <summary>
        /// 92% of the usable width; for example 960 gives 883.2.
        /// </summary>
        public double SizeViewer
        {
            get
            {
                return UsefullWidth * 0.92;
            }
        }

        public double HalfViewer
        {
            get
            {
                return SizeViewer / 2;
            }
        }

        public double TwoThirdViewer
        {
            get
            {
                return 2 * SizeViewer / 3;
            }
        }

        public double QuarterViewer
        {
            get
            {
                return SizeViewer / 4;
            }
        }
    }
}

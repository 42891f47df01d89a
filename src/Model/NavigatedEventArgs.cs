using System;

namespace Ashita.Model
{
    /// <summary>
    /// Provides data for the navigation event.
    /// </summary>
    public class NavigatedEventArgs : EventArgs
    {
        private ViewModelBase _previousView;
        private ViewModelBase _currentView;

        public ViewModelBase PreviousView
        {
            get { return _previousView; }
            internal set { _previousView = value; }
        }

        public ViewModelBase CurrentView
        {
            get { return _currentView; }
            internal set { _currentView = value; }
        }
    }
}

using Ashita.ViewModel;
using System;

namespace Ashita.Model
{
    /// <summary>
    /// Represents a definition for a data service that checks for files that need to be updated.
    /// </summary>
    public interface IDataService
    {
        void CheckUpdate(Action<System.Collections.Generic.List<UpdateFile>, Exception> callback);
    }
}

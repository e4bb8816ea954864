// Replacement for the one member of MahApps.Metro that the program calls (the library is not
// served by any registry here): Invoke(this DispatcherObject, Action).
using System;
using System.Windows.Threading;

namespace MahApps.Metro.Controls
{
    public static class DispatcherObjectExtensions
    {
        /// <summary>Runs the action on the object's dispatcher, at once when already on its thread.</summary>
        public static void Invoke(this DispatcherObject dispatcherObject, Action invokeAction)
        {
            if (dispatcherObject.Dispatcher.CheckAccess())
                invokeAction();
            else
                dispatcherObject.Dispatcher.Invoke(invokeAction);
        }
    }
}

/*
 * Carries an error title, a description and the action to run once the user dismisses the error,
 * as raised through RemoteErrorHandler.OnErrorWithAction.
 */
using System;

namespace CatCafe.Events
{
    public class RemoteErrorWithActionEventArgs : EventArgs
    {
        public string ErrorTitle { get; private set; }
        public string ErrorDescription { get; private set; }
        public Action OnHandledAction { get; private set; }

        public RemoteErrorWithActionEventArgs(string errorTitle, string errorDescription, Action onHandledAction)
        {
            ErrorTitle = errorTitle;
            ErrorDescription = errorDescription;
            OnHandledAction = onHandledAction;
        }
    } }

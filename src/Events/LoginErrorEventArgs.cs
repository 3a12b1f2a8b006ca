/*
 * Carries a failed login response and the action to resume once login succeeds, both set only by
 * the constructor.
 */
using System;
using UPlatform;

namespace CatCafe.Events
{
    public class LoginErrorEventArgs : EventArgs
    {
        public LoginData LoginData { get; private set; }
        public Action InterruptedAction { get; private set; }

        public LoginErrorEventArgs(LoginData loginData, Action interruptedAction)
        {
            LoginData = loginData;
            InterruptedAction = interruptedAction;
        }
    } }

/*
 * Registers with StartableManager so GameStarted runs at startup, where the message check only
 * logs a warning. Login and logout also just log. OpenFAQ opens the FAQ page in the browser and
 * reports zero unread messages through the delegate.
 */
using CatCafe.Interfaces;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
	public class SupportManager : MonoBehaviour, IGameStartable
	{
		public delegate void OnUnreadMessageCountUpdatedHandler(int count);
		/// <summary>
		/// A public delegate field rather than an event, so other classes can invoke it directly.
		/// </summary>
		public OnUnreadMessageCountUpdatedHandler OnUnreadMessageCountUpdated;

        private StartableManager _startableManager;

		private const string _faqUrl = "https://help.example/a/cafe-faq";


		[Inject]
		private void Initialise(
			StartableManager startableManager
		)
		{
			_startableManager = startableManager;
			_startableManager.RegisterForStartup( this );

            // The empty handler keeps the delegate non-null, so OpenFAQ and
            // didReceiveUnreadMessagesCount can invoke it unguarded, as long as nothing assigns it
            // null.
            OnUnreadMessageCountUpdated += HandleUnreadMessageCountUpdatedEmpty;
		}

        private void HandleUnreadMessageCountUpdatedEmpty(int count)
        {
        }

        public void LoginPlayer( string playerID )
		{
			Debug.LogWarning( "No login on Android yet" );
		}

		public void LogoutPlayer()
		{
			Debug.LogWarning( "No logout on Android yet" );
		}

		public void OpenFAQ()
		{
			Debug.LogWarning( "Cannot open Helpshift native FAQ on Android yet, opening in browser instead" );
			Application.OpenURL( _faqUrl );
			OnUnreadMessageCountUpdated( 0 );
		}

		public void didReceiveUnreadMessagesCount( string count )
		{
			// int.Parse throws on a non-numeric string before any handler runs.
			int countInt = int.Parse( count );
			OnUnreadMessageCountUpdated( countInt );
		}

		public void GameStarted()
		{
			CheckForMessages();
		}

		public void CheckForMessages()
		{
			Debug.LogWarning( "Cannot check for messages on Android yet" );
		}

		public void NotifyQuit()
		{
			Debug.LogWarning( "No need to close down helpshift on Android yet" );
		}

	}
}

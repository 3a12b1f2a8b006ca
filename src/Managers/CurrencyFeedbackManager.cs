/*
 * Holds two public multicast delegates that other code invokes to announce currency feedback and
 * the end of new-delivery feedback. At injection each one gets an empty handler, so invoking it
 * with no other subscriber does not throw a NullReferenceException.
 */
using UnityEngine;
using CatCafe.Instances;
using Zenject;

namespace CatCafe.Managers
{
	public class CurrencyFeedbackManager
	{
		public delegate void OnCurrencyFeedbackHandler(TransactionReceiptInstance receipt);
		public OnCurrencyFeedbackHandler OnCurrencyFeedback;

		public delegate void OnNewDeliveryFeedbackCompleteHandler();
		public OnNewDeliveryFeedbackCompleteHandler OnNewDeliveryFeedbackComplete;

		[Inject]
		private void Initialise()
		{
			OnCurrencyFeedback += HandleCurrencyFeedbackEmpty;
			OnNewDeliveryFeedbackComplete += HandleNewDeliveryFeedbackCompleteEmpty;
		}

		private void HandleCurrencyFeedbackEmpty(TransactionReceiptInstance receipt)
		{
		}

		private void HandleNewDeliveryFeedbackCompleteEmpty()
		{
		}
	}
}

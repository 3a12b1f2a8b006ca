/*
 * Captures the outcome of applying a transaction: the value before, the value after, and whether
 * it succeeded. The feedback instance and BarFills are not set by the constructor and stay at
 * their defaults until assigned.
 */
using System;
using CatCafe.Data;
using CatCafe.Instances;
using Runaway.Extensions;
using UnityEngine;

namespace CatCafe.Instances
{
	[Serializable]
	public class TransactionReceiptInstance
	{
		public TransactionInstance TransactionInstance;
		public TransactionFeedbackInstance TransactionFeedbackInstance;
		public long OriginalValue;
		public long NewValue;
		public bool TransactionSuccessful;
		public int BarFills;
		
		public TransactionReceiptInstance(TransactionInstance transactionInstance, long originalValue, long newValue, bool success)
		{
			this.TransactionInstance = transactionInstance;
			this.OriginalValue = originalValue;
			this.NewValue = newValue;
			this.TransactionSuccessful = success;
		}
		
		public override string ToString()
		{
			string status(bool success)
			{
				return success ? "success" : "failure";
			}
			
			// Reads like "<transaction>: success (100 -> 150)".
			return $"{TransactionInstance}: {status(TransactionSuccessful)} ({OriginalValue} -> {NewValue})";
		}
	}
}

/*
 * Event data for shop actions, with an optional payment receipt and an optional list of receipts
 * for the acquired items. The ID constructor sets PackID and leaves PackInstance null. The
 * instance constructor sets PackInstance and leaves PackID null, so handlers must check whichever
 * one the raiser fills. Both receipt arguments default to null.
 */
using System;
using System.Collections.Generic;
using CatCafe.Instances;

namespace CatCafe.Events
{
    public class ShopEventArgs : EventArgs
    {
        public string PackID { get; private set; }
        public ShopItemInstance PackInstance { get; private set; }
        public TransactionReceiptInstance PaymentReceipt { get; private set; }
        public IList<TransactionReceiptInstance> AcquiredItemsReceipts { get; private set; }

        public ShopEventArgs(string ID, TransactionReceiptInstance paymentReceipt = null, IList<TransactionReceiptInstance> acquiredItemsReceipts = null)
        {
            PackID = ID;
            PaymentReceipt = paymentReceipt;
            AcquiredItemsReceipts = acquiredItemsReceipts;
        }
        
        public ShopEventArgs(ShopItemInstance instance, TransactionReceiptInstance paymentReceipt = null, IList<TransactionReceiptInstance> acquiredItemsReceipts = null)
        {
            PackInstance = instance;
            PaymentReceipt = paymentReceipt;
            AcquiredItemsReceipts = acquiredItemsReceipts;
        }
    }
}

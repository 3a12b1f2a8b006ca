/*
 * Event data for a furniture change: the furniture instance, whether it was placed, and an
 * optional payment receipt. All values are fixed by the constructor, and the receipt defaults to
 * null.
 */
using System;
using CatCafe.Instances;

namespace CatCafe.Events
{
    public class FurnitureEventArgs : EventArgs
    {
        public FurnitureInstance FurnitureInstance { get; private set; }
        public bool Placed { get; private set; }
        public TransactionReceiptInstance PaymentReceipt { get; private set; }
        
        public FurnitureEventArgs(FurnitureInstance furnitureInstance, bool placed, TransactionReceiptInstance receipt = null)
        {
            FurnitureInstance = furnitureInstance;
            Placed = placed;
            PaymentReceipt = receipt;
        }
    }
}

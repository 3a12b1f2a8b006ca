// Stand-in for the Adjust attribution SDK (com.adjust.sdk): no network; prints what it is given.
namespace com.adjust.sdk
{
    public class AdjustEvent
    {
        readonly string _eventToken;
        double? _revenue;
        string _currency;

        public AdjustEvent(string eventToken)
        {
            _eventToken = eventToken;
        }

        public void setRevenue(double amount, string currency)
        {
            _revenue = amount;
            _currency = currency;
        }

        public override string ToString() => _eventToken + (_revenue.HasValue ? $" revenue {_revenue} {_currency}" : "");
    }

    public static class Adjust
    {
        /// <summary>
        /// Only logs; the Adjust SDK sends the event to its servers.
        /// </summary>
        public static void trackEvent(AdjustEvent adjustEvent)
        {
            UnityEngine.Debug.Log("[Adjust stand-in] trackEvent " + adjustEvent);
        }
    }
}

// Stand-in for Firebase Analytics (Firebase.Analytics): no network; prints what it is given.
namespace Firebase.Analytics
{
    public class Parameter
    {
        readonly string _name;
        readonly string _value;

        public Parameter(string parameterName, string parameterValue)
        {
            _name = parameterName;
            _value = parameterValue;
        }

        public override string ToString() => _name + "=" + _value;
    }

    /// <summary>
    /// Each method only logs; Firebase Analytics records what it is given and uploads it.
    /// </summary>
    public static class FirebaseAnalytics
    {
        public static void SetUserId(string userId)
        {
            UnityEngine.Debug.Log("[Firebase stand-in] SetUserId " + userId);
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            UnityEngine.Debug.Log("[Firebase stand-in] LogEvent " + name + " " + string.Join(", ", (object[])parameters));
        }

        public static void SetUserProperty(string name, string property)
        {
            UnityEngine.Debug.Log("[Firebase stand-in] SetUserProperty " + name + "=" + property);
        }
    }
}

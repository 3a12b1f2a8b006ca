// Stand-in for UnityEngine.AndroidJavaClass/AndroidJavaObject: there is no Java VM headless, so calls do nothing;
// object results are further inert stand-ins and other results are default values.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }

        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => Result<T>();
        public T GetStatic<T>(string fieldName) => Result<T>();
        public T CallStatic<T>(string methodName, params object[] args) => Result<T>();

        static T Result<T>() => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("null") : default;

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

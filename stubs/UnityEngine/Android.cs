// Stand-in for the Android device behind Unity's AndroidJavaClass and AndroidJavaObject: it answers
// the calls that read the UI language (UnityPlayer.currentActivity, runOnUiThread, getResources,
// getConfiguration, locale, getLanguage) from this machine's UI language.
using System.Globalization;
using System.Threading;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject
    {
        private readonly string className;

        public AndroidJavaObject(string className)
        {
            this.className = className;
        }

        public void Call(string methodName, params object[] args)
        {
            if (methodName == "runOnUiThread")
                new Thread(() => ((AndroidJavaRunnable)args[0])()).Start();
        }

        public T Call<T>(string methodName, params object[] args)
        {
            switch (methodName)
            {
                case "getResources":
                    return (T)(object)new AndroidJavaObject("android.content.res.Resources");
                case "getConfiguration":
                    return (T)(object)new AndroidJavaObject("android.content.res.Configuration");
                case "getLanguage":
                    return (T)(object)CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            }
            throw new System.NotSupportedException(className + "." + methodName);
        }

        public T Get<T>(string fieldName)
        {
            if (fieldName == "locale")
                return (T)(object)new AndroidJavaObject("java.util.Locale");
            throw new System.NotSupportedException(className + "." + fieldName);
        }

        public T GetStatic<T>(string fieldName)
        {
            if (fieldName == "currentActivity")
                return (T)(object)new AndroidJavaObject("android.app.Activity");
            throw new System.NotSupportedException(className + "." + fieldName);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}

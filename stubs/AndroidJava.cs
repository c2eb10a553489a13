// STAND-IN for Unity's Android bridge (AndroidJavaClass/AndroidJavaObject). The current activity is
// a stand-in for the device's notification service: it keeps the notifications scheduled with
// SendNotification until CancelNotification removes them, and logs each call. Not Android.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>The device's scheduled notifications by id: offset in seconds, then title (if any) and message.</summary>
        public static Dictionary<int, string[]> scheduledNotifications = new Dictionary<int, string[]>();

        public T GetStatic<T>(string fieldName) where T : AndroidJavaObject, new()
        {
            return new T();
        }

        public void Call(string methodName, params object[] args)
        {
            Debug.Log("Android " + methodName + "(" + string.Join(", ", args) + ")");
            int id = (int)args[args.Length - 1];
            if (methodName == "SendNotification")
            {
                string[] texts = new string[args.Length - 1];
                for (int i = 0; i < texts.Length; i++) texts[i] = args[i].ToString();
                scheduledNotifications[id] = texts;
            }
            else if (methodName == "CancelNotification")
            {
                scheduledNotifications.Remove(id);
            }
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }
    }
}

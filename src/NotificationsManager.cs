/*
 * Schedules and cancels local notifications by calling SendNotification and CancelNotification on
 * the current Android activity through Unity's Java bridge. Awake clears any pending
 * chapter-unlocked notification by its fixed ID each time this component wakes.
 */
using UnityEngine;

public class NotificationsManager : MonoBehaviour
{

	public static string chapterUnlockedNotif = "New chapter has been unlocked!";
	public static int chapterUnlockedNotifID = 1001;

	void Awake()
	{
		CancelNottificationWithID(chapterUnlockedNotifID);
	}

	public void SetNottification(int timeOffset, string title, string message, int id)
	{
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				// The delay is passed as a string, and the activity must define a method with this
				// name and matching parameters for the call to work.
				jo.Call("SendNotification", timeOffset.ToString(), title, message, id);
			}
		}
	}

	public static void SetNotification(int time, string message, int ID)
    {
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				// Passes no title, so it needs a three-argument SendNotification on the Java side.
				jo.Call("SendNotification",  time.ToString(), message, ID);
			}
		}
	}

	public void CancelAllNotifications()
	{

	}

	public static void CancelNottificationWithID(int id)
    {
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				jo.Call("CancelNotification", id);
			}
		}

	}

	public void RegisterForLocalNottifications()
	{

	}

}

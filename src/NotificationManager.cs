/*
 * Schedules local notifications when the application loses focus and clears them when it regains
 * focus. Other code registers one definition per NotificationID through the static
 * RequestNotification and CancelNotification, which reach the instance stored in Start.
 * ScheduleNotifications turns each definition into a delay from now, shifting or dropping it by
 * kind, by the daily reset time and by an 8 to 21 o'clock window. Nothing is scheduled while the
 * saved NotificationAsk value is zero.
 */
using UnityEngine;
using System;

using System.Collections.Generic;

public class NotificationManager : MonoBehaviour
{
    public struct NotificationDef
    {
        public string mTitle;
        public string mMessage;
        public NotificationManager.NotificationID mId;
        /// <summary>
        /// Hour of day from 0 to 23; any other value makes the DateTime built in
        /// ScheduleNotifications throw.
        /// </summary>
        public int mDesiredHour;

        public NotificationDef(NotificationManager.NotificationID id, int time, string title, string message)
        {
            mId = id;
            mDesiredHour = time;

            mTitle = title;
            mMessage = message;
        }
    }

    public enum NotificationID
    {
        NEXTDAY_REMINDER,
        DAILY_CHALLENGE,
        TEST,
    }


    static NotificationManager mInstance = null;

    void Start()
    {
        Debug.Log("NotificationManager.Start");

        // Until Start runs, mInstance is null and requests or cancellations are silently dropped.
        mInstance = this;
        DontDestroyOnLoad(this.gameObject);
    }

    void Update()
    {
    }

    void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            Debug.Log("OnApplicationFocus: Checking intent.");
            // Clearing here keeps notifications scheduled at the last focus loss from staying
            // pending while the game is open.
            LocalNotification.ClearNotifications();
            CheckIntent();
        } else
        {
            ScheduleNotifications();
            
        }
    }

    public void ScheduleNotifications()
    {
        if (PurchaseInventorySave.GetInt("NotificationAsk", 0) ==0)
        {
            return;
        }

        foreach (NotificationManager.NotificationDef notif in mNotifications.Values)
        {
            bool bSkipThisNotif = false;

           
            DateTime currentTime = DateTime.Now;

            
            DateTime desiredTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, notif.mDesiredHour, 0, 0);
            // Takes the Hours component, not the total: a gap of 1 day 1 hour gives 1, and a reset
            // already past gives zero or less.
            int hoursToReset = (GameState.Instance().m_GlobalResetTime - desiredTime).Hours;

			// TEST has no case, so it keeps today's desired hour unchanged.
			switch( notif.mId )
			{
				case NotificationID.NEXTDAY_REMINDER:
				{
                    desiredTime += new TimeSpan(1, 0, 0, 0); //1 day in the future
                    if (hoursToReset < 2)
                    {
                        // Example: desired hour 19 gives tomorrow at 19:00, or 16:00 when the
                        // reset is under two hours away.
                        desiredTime += new TimeSpan(-3, 0, 0); // 3 hours before that
                    }
				}
				break;

				case NotificationID.DAILY_CHALLENGE:
				{

                    if (hoursToReset < 2)
                    {
                        // Near the reset the reminder moves to two hours before it, which can
                        // already be past; the check below then drops it.
                        desiredTime = GameState.Instance().m_GlobalResetTime;
                        desiredTime = desiredTime.AddHours(-2);
                    }
                    if ((desiredTime - currentTime).TotalMinutes < 60) // challenge finishing in less than an hour?
                    {
                        bSkipThisNotif = true;	
                    }
                }
				break;
			}

            // Only times from 8:00 to 21:59 survive: hour 22 or 7 is dropped, as is a
            // NEXTDAY_REMINDER for 10:00 pulled back to 7:00.
            if (desiredTime.Hour > 21 || desiredTime.Hour < 8)
            {
                bSkipThisNotif = true;
            }

            

            if (!bSkipThisNotif)
            {
				TimeSpan t = desiredTime - DateTime.Now;
				
				LocalNotification.SendNotification((int)notif.mId, t, notif.mTitle, notif.mMessage, 
                    new Color32(16, 44, 93, 255), false, false, true, 
                    "", null, "default", new LocalNotification.Action[] { });
			}
        }
    }

    public static void CancelNotification(NotificationManager.NotificationID id)
    {
        if (mInstance != null)
        {
            mInstance.mNotifications.Remove(id);
        }
    }

    public static void RequestNotification(NotificationManager.NotificationID id, int hour, string title, string message)
    {
        // Dictionary.Add throws ArgumentException for an id already requested, so cancel it first
        // to replace a definition.
        if (mInstance != null)
            mInstance.mNotifications.Add(id, new NotificationDef(id, hour, title, message));
    }

    Dictionary<NotificationManager.NotificationID, NotificationDef> mNotifications = new Dictionary<NotificationManager.NotificationID, NotificationDef>();

    void CheckIntent()
    {
    }
}

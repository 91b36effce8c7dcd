/*
 * Schedules the next-day reminder notification with the time, title and message read from remote
 * settings. It does this once at start and again whenever the app regains focus, and the object
 * survives scene loads.
 */
using UnityEngine;

public class NotificationRemoteSettings : MonoBehaviour {

	// Use this for initialization
	void Start () 
    {
        GameObject.DontDestroyOnLoad(gameObject);
        NotificationManager.RequestNotification(
                NotificationManager.NotificationID.NEXTDAY_REMINDER
              , RaceTheSunRemoteSettings.GetInt("NextDayReminderTime")
              , RaceTheSunRemoteSettings.GetString("NextDayReminderTitle")
              , RaceTheSunRemoteSettings.GetString("NextDayReminderMessage"));
	}

	// Update is called once per frame
	void Update () 
    {
	}

    private void OnApplicationFocus(bool focus)
    {
        if(focus)
        {
            // Cancels the pending reminder under this ID before requesting it again with freshly
            // read remote values; losing focus does nothing.
            NotificationManager.CancelNotification(NotificationManager.NotificationID.NEXTDAY_REMINDER);

            NotificationManager.RequestNotification(
                    NotificationManager.NotificationID.NEXTDAY_REMINDER
                  , RaceTheSunRemoteSettings.GetInt("NextDayReminderTime")
                  , RaceTheSunRemoteSettings.GetString("NextDayReminderTitle")
                  , RaceTheSunRemoteSettings.GetString("NextDayReminderMessage"));
        }
    }
}

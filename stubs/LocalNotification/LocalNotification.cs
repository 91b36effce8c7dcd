// Stands in for the local (device) notification plug-in: no notification is scheduled or shown.
using System;
using UnityEngine;

public static class LocalNotification
{
	public class Action
	{
	}

	public static void ClearNotifications()
	{
	}

	public static void SendNotification(int id, TimeSpan delay, string title, string message, Color32 color, bool sound, bool vibrate, bool lights, string bigIcon, string soundName, string channel, Action[] actions)
	{
	}
}

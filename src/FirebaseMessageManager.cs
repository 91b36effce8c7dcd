/*
 * Provides a static initialise call that returns at once without doing any work.
 */
using UnityEngine;

public class FirebaseMessageManager
{
    public static void InitializeFirebase()
    {
		return;
    }
}

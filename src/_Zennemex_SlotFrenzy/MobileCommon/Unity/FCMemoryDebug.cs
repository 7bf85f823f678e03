/*
 * Polls Android's ActivityManager once a second on a Java thread and keeps two byte values in
 * static fields that Free and Used read: the device's available memory and this process's total
 * PSS. init must run first, and both values read zero until the first poll finishes.
 */
using System.Threading;
using UnityEngine;

public static class FCMemoryDebug
{
    static uint s_free = 0;
    static uint s_used = 0;
    static AndroidJavaObject s_thread = null;

    public static void init()
    {
        // The null check means repeat init calls start no second thread.
        if (s_thread == null)
        {
            s_thread = new AndroidJavaObject("java.lang.Thread", new AndroidJavaRunnable(updater));
            s_thread.Call( "start" );
        }
    }

    public static void updater()
    {
        // Get the environment etc
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject appContext = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
        AndroidJavaObject activityService = appContext.Call<AndroidJavaObject>
            ("getSystemService", appContext.GetStatic<string>("ACTIVITY_SERVICE"));

        // The process id is looked up once, before the loop, and reused for every per-process
        // query.
        int activeProcessId = 0;
        using (AndroidJavaObject processInfo = new AndroidJavaObject("android.app.ActivityManager$RunningAppProcessInfo"))
        {
            activityService.CallStatic("getMyMemoryState", processInfo);
            activeProcessId = processInfo.Get<int>("pid");
        }

        // Loop forever...
        while (true)
        {

            // Do overall memory info first
            //
            using (AndroidJavaObject mi = new AndroidJavaObject("android.app.ActivityManager$MemoryInfo"))
            {
                activityService.Call("getMemoryInfo", mi);
                s_free = (uint)mi.Get<long>("availMem");
            }

            // Then do per process
            //
            AndroidJavaObject[] memInfoObjArr = activityService.Call<AndroidJavaObject[]>("getProcessMemoryInfo", new[] { activeProcessId });

            if (memInfoObjArr.Length > 0)
            {
                // getTotalPss reports kilobytes, so 20480 becomes 20971520 bytes, the same unit as
                // s_free.
                s_used = (uint)(1024 * (memInfoObjArr[0].Call<int>("getTotalPss")));
                for (int i = 0; i < memInfoObjArr.Length; i++)
                {
                    // Each returned Java object is disposed to release its reference before the
                    // next poll.
                    memInfoObjArr[i].Dispose();
                }
            }

            Thread.Sleep(1000);
        }
    }

    public static uint Free
    {
        get { return s_free; }
    }

    public static uint Used
    {
        get { return s_used; }
    }
}

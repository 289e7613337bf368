/*
 * Creates one GameApplication, on an object kept across scene loads, at the first Instance access;
 * it sends custom analytics events that carry one key and one value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class GameApplication : MonoBehaviour
{
    static GameApplication sInstance = null;
    public static GameApplication Instance
    {
        get
        {
            // A destroyed instance compares equal to null here, so the next access builds a new
            // one.
            if (sInstance == null)
            {
                sInstance = new GameObject("__game_application__").AddComponent<GameApplication>();
                GameObject.DontDestroyOnLoad(sInstance.gameObject);
            }

            return sInstance;
        }
    }

    //Unity Analytics 自定义事件，带一个参数
    public void UnityAnalyticsCustom(string eventName, string key, string value)
    {
        Analytics.CustomEvent(eventName, new Dictionary<string, object> { { key, value } });
    }
}

/*
 * Loads Resources prefabs under a parent and finds a named component below a root.
 */
using UnityEngine;

public static class YHUtils
{
    //加载预制体并挂到parent下
    public static GameObject Instantiate(string path, Transform parent)
    {
        return GameObject.Instantiate(Resources.Load<GameObject>(path), parent);
    }

    //在root下按名字查找组件
    public static T FindComponent<T>(GameObject root, string name) where T : Component
    {
        foreach (Transform child in root.transform)
        {
            // A child with the name is checked for T but not searched below it; the other children
            // are searched depth first.
            T component = child.gameObject.name == name ? child.GetComponent<T>() : FindComponent<T>(child.gameObject, name);
            if (component != null)
            {
                return component;
            }
        }
        return null;
    }
}

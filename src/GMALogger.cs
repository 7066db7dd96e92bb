/*
 * Static logging front end backed by one scene instance. Calls do nothing until an instance has
 * awoken or while disable is set; otherwise they write to the Unity console and append to the
 * optional Text. Warnings there are prefixed with five exclamation marks and errors with five
 * question marks.
 */
using UnityEngine;
using UnityEngine.UI;

public class GMALogger : MonoBehaviour
{
    public Text console;

    public bool disable = false;

    static GMALogger instance;

    void Awake()
    {
        // A later copy destroys its whole GameObject, so the first logger to wake keeps receiving
        // output.
        if (instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }

        instance = this;
    }

    public static void Log(string s)
    {
        if (instance == null)
            return;
        if (instance.disable) return;
        Debug.Log(s);
        if (instance == null)
            return;
        if (instance.console == null)
            return;
        instance.console.text += s + "\n";
    }

    public static void LogWarning(string s)
    {
        if (instance == null)
            return;
        if (instance.disable) return;
        Debug.LogWarning(s);
        if (instance == null)
            return;
        if (instance.console == null)
            return;
        instance.console.text += "!!!!!" + s + "\n";
    }

    public static void LogError(string s)
    {
        if (instance == null)
            return;
        if (instance.disable) return;
        Debug.LogError(s);
        if (instance == null)
            return;
        if (instance.console == null)
            return;
        instance.console.text += "?????" + s + "\n";
    }

    /// <summary>
    /// Clear ignores disable.
    /// </summary>
    public static void Clear()
    {
        if (instance == null)
            return;
        if (instance.console == null)
            return;
        instance.console.text = string.Empty;
    }
}

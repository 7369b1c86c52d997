using UnityEngine;

public static class ConsoleProDebug
{
    public static void Clear()
    {
    }

    /// <summary>
    /// Logs a message to named filter without showing up in console anywhere else.
    /// </summary>
    /// <param name="inLog">The message to log.</param>
    /// <param name="inFilterName">The command to name the filter.</param>
    public static void LogToFilter(string inLog, string inFilterName)
    {
        // inLog stays out of the format string, so its braces print as they are. The doubled
        // braces here print as single ones.
        var msg = inLog + string.Format("\nCPAPI:{{\"cmd\":\"Filter\" \"name\":\"{0}\"}}", inFilterName);
        Debug.Log(msg);
    }

    /// <summary>
    /// Watches the value live in console pro
    /// </summary>
    /// <param name="inName">Value name.</param>
    /// <param name="inValue">Value value :)</param>
    public static void Watch(string inName, string inValue)
    {
        Debug.Log(inName + " : " + inValue + string.Format("\nCPAPI:{{\"cmd\":\"Watch\" \"name\":\"{0}\"}}", inName));
    }
}

/*
 * Answers "ping" messages from the in-app browser's JavaScript by running javaScriptCode back in
 * the browser.
 */
using Stores.DataElements;
using UnityEngine;

public class JSExecute : MonoBehaviour
{
    private void Start()
    {
        // A bridge must exist in the scene when Start runs, because the listener is added to the
        // object found here.
        var inAppBrowserBridge = FindObjectOfType<InAppBrowserBridge>();

        inAppBrowserBridge.onJSCallback.AddListener(OnMessageFromJS);
    }

    public string javaScriptCode  = "alert('pong!')";

    private void OnMessageFromJS(string jsMessage)
    {
        // The match is exact and case-sensitive; any other message is ignored.
        if(jsMessage.Equals("ping"))
        {
            Debug.Log("Ping message received!");

            InAppBrowser.ExecuteJS(javaScriptCode);
        }
    }
}

using UnityEngine;

/// <summary>
///     Sends its event through <see cref="EventManager"/> once its delay has passed, then destroys its own GameObject.
/// </summary>
public class DelayedEventSender : MonoBehaviour
{
    public EventManager.IEvent evnt;

    public float delay;

    private void Update()
    {
        delay -= Time.deltaTime;
        if (delay > 0)
        {
            return;
        }

        // Listeners are keyed on the event's own type, so the send is made with that type.
        typeof(EventManager).GetMethod("Send").MakeGenericMethod(evnt.GetType()).Invoke(null, new object[] { evnt });
        Destroy(gameObject);
    }
}

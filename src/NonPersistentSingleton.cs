using UnityEngine;

/// <summary>
/// The one component of a kind in the loaded scene. Instance is looked up when it is not known yet, so it also serves
/// components that don't derive from this class; it is null when the scene holds none.
/// </summary>
public class NonPersistentSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T s_instance;

    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<T>();
            }

            return s_instance;
        }
    }

    protected virtual void Awake()
    {
        s_instance = this as T;
    }
}

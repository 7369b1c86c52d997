using UnityEngine;

/// <summary>
/// A component that lives for the whole game: the first one to wake becomes <see cref="Instance"/> and is kept across
/// scene loads; a later duplicate destroys itself.
/// </summary>
public class BehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    /// <summary>
    /// Null until the first one wakes.
    /// </summary>
    public static T Instance { get; private set; }

    protected bool m_isDestroyed;

    protected virtual void Awake()
    {
        if (Instance != null && Instance != this)
        {
            m_isDestroyed = true;
            Destroy(gameObject);
            return;
        }

        Instance = this as T;
        DontDestroyOnLoad(gameObject);
    }
}

using UnityEngine;

/// <summary>
/// The pages of the social tab, one shown at a time.
/// </summary>
public class SocialNavigation : NonPersistentSingleton<SocialNavigation>
{
    [SerializeField]
    private GameObject m_friends;

    [SerializeField]
    private GameObject[] m_pages = new GameObject[0];

    public void GoToFriends()
    {
        foreach (var page in m_pages)
        {
            page.SetActive(page == m_friends);
        }

        m_friends.SetActive(true);
    }
}

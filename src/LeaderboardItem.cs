/*
 * A leaderboard row whose setters write straight into its name, rank and rating texts and swap its
 * background sprite. Only the rating is stored so it can be read back, which Leaderboard uses to
 * sort rows into league brackets.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardItem : MonoBehaviour
{
    public string playerName
    {
        set { m_nameText.text = value; }
    }

    public int rank
    {
        // Negative ranks, such as the -1 used for an unranked local player, show as "?".
        set { m_rankText.text = value < 0 ? "?" : value.ToString(); }
    }

    public int rating
    {
        set
        {
            m_ratingText.text = value.ToString();
            m_rating = value;
        }
        get { return m_rating; }
    }

    public bool highlight
    {
        set { m_background.sprite = value ? m_highlightBackground : m_normalBackground; }
    }

    public Vector2 anchoredPosition
    {
        get { return ((RectTransform)transform).anchoredPosition; }
    }

    [SerializeField]
    private Text m_nameText;
    [SerializeField]
    private Text m_rankText;
    [SerializeField]
    private Text m_ratingText;
    [SerializeField]
    private Image m_background;
    [SerializeField]
    private Sprite m_highlightBackground;
    [SerializeField]
    private Sprite m_normalBackground;

    private int m_rating;
}

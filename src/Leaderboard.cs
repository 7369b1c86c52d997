/*
 * Fills a scrollable leaderboard from the player data once a leaderboard is present, reached
 * either by the loaded event or by Setup, and both routes start the same coroutine only while this
 * object is active. On the first non-empty load it creates 100 placeholder rows, spreading the
 * work over several frames, and adds a highlighted extra row when the local nickname is missing
 * from the list. It then fills rows in leaderboard order and groups them into league brackets from
 * the last league to the first. Each bracket is placed under a header and end row, and the view
 * scrolls toward the player's row. A load popup covers the whole run.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;

public class Leaderboard : NonPersistentSingleton<Leaderboard>
{
    [SerializeField]
    private GameObject m_playerList;
    [SerializeField]
    private GameObject m_notAvailable;
    [SerializeField]
    private LeaderboardItem m_leaderboardItemPrefab;
    [SerializeField]
    private ScrollRect m_playersScrollRect;
    [SerializeField]
    private GameObject m_leagueTemplate;
    [SerializeField]
    private GameObject m_leagueEnd;

    /// <summary>
    /// Pool of row instances: the first 100 take leaderboard entries in order, and an optional
    /// extra row for the local player goes after them.
    /// </summary>
    private List<LeaderboardItem> m_leaderboardItems = new List<LeaderboardItem>();
    /// <summary>
    /// Set on the first non-empty build, so later loads only switch between the list and the empty
    /// panel and don't refill or regroup the rows.
    /// </summary>
    private bool m_isBuilt = false;

    private void Start()
    {
        // Paired with the Detach in OnDestroy so the handler is removed when this component is
        // destroyed.
        EventManager.Attach<LeaderboardLoadedEvent>(OnLeaderboardLoaded);
    }

    private void OnDestroy()
    {
        EventManager.Detach<LeaderboardLoadedEvent>(OnLeaderboardLoaded);
    }

    private void OnLeaderboardLoaded(LeaderboardLoadedEvent e)
    {
        // A null leaderboard means nothing has been loaded yet, so the view is left as it is.
        if (Singleton<Data.PlayerData>.Instance.Leaderboard != null)
        {
            PopulateList();
        }
    }

    private void PopulateList()
    {
        // Unity can't start a coroutine on an inactive GameObject, so an inactive leaderboard does
        // nothing here and must be populated later through Setup.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(PopulateListCoroutine());
        }
    }

    private IEnumerator PopulateListCoroutine()
    {
        // Hidden again at the end of the coroutine on both the empty and the filled path.
        BehaviourSingleton<UI.Popup.PopupManager>.Instance.ShowLoadPopup();
        if (Singleton<Data.PlayerData>.Instance.Leaderboard.Count == 0)
        {
            m_playerList.gameObject.SetActive(false);
            m_notAvailable.gameObject.SetActive(true);
        }
        else
        {
            m_playerList.gameObject.SetActive(true);
            m_notAvailable.gameObject.SetActive(false);

            if (!m_isBuilt)
            {
                m_isBuilt = true;
                
                // Time-slices creation by real time, which ignores timeScale: once more than 0.1 s
                // has passed since the last yield, it waits a frame and restarts the clock.
                float time = Time.realtimeSinceStartup;
                while (m_leaderboardItems.Count < 100)
                {
                    LeaderboardItem litem = Instantiate(m_leaderboardItemPrefab);
                    litem.transform.SetParent(m_playerList.transform, false);
                    litem.transform.SetAsLastSibling();
                    m_leaderboardItems.Add(litem);
                    litem.gameObject.SetActive(true);
                    litem.highlight = false;
                    litem.playerName = "Nobody";
                    litem.rank = 0;
                    litem.rating = 0;
                    float delta = Time.realtimeSinceStartup - time;
                    if (delta > 0.1f)
                    {
                        time = Time.realtimeSinceStartup;
                        yield return null;
                    }
                }

                float verticalPosition = 0f;
                // If no entry has the local nickname, a highlighted row with rank -1 is added; the
                // rank setter shows it as "?". A vertical position of 0 is the bottom of the
                // ScrollRect.
                if (Singleton<Data.PlayerData>.Instance.Leaderboard.All(e => e.name != Singleton<Data.PlayerData>.Instance.Nickname))
                {
                    LeaderboardItem litem = Instantiate(m_leaderboardItemPrefab);
                    litem.transform.SetParent(m_playerList.transform, false);
                    litem.transform.SetAsLastSibling();
                    m_leaderboardItems.Add(litem);
                    litem.gameObject.SetActive(true);
                    litem.highlight = true;
                    litem.playerName = Singleton<Data.PlayerData>.Instance.Nickname;
                    litem.rank = -1;
                    litem.rating = Singleton<Data.PlayerData>.Instance.Rating;
                    verticalPosition = 0f;
                }

                // Rows beyond the number of entries keep their "Nobody" name and zero values.
                int index = 0;
                foreach (var item in Singleton<Data.PlayerData>.Instance.Leaderboard)
                {
                    LeaderboardItem litem = m_leaderboardItems[index++];
                    litem.playerName = item.name;
                    litem.rank = item.rank;
                    litem.rating = item.rating;
                    if (item.name == Singleton<Data.PlayerData>.Instance.Nickname)
                    {
                        litem.highlight = true;

                        // The player's rank maps to a scroll position, for example rank 25 gives 1
                        // - 0.25 = 0.75, three quarters of the way up from the bottom.
                        verticalPosition = 1f - item.rank / 100f;
                    }
                }

                List<Bracket> brackets = new List<Bracket>();
                List<LeaderboardItem> exclusion = new List<LeaderboardItem>();

                // Walks leagues from last to first, and each league claims the rows rated strictly
                // above its minRating that no earlier pass took. With minRatings 0 and 1000, a row
                // rated 1500 goes to index 1, one rated 500 to index 0, and one rated 0 goes to
                // neither.
                for (int i = Singleton<Data.PlayerData>.Instance.Leagues.Count - 1; i >= 0; i--)
                {
                    Data.LeagueData league = Singleton<Data.PlayerData>.Instance.Leagues[i];

                    Bracket bracket = new Bracket
                    {
                        league = league,
                        items = m_leaderboardItems.Where(e => e.rating > league.minRating && !exclusion.Contains(e)).ToList()
                    };

                    exclusion.AddRange(bracket.items);
                    brackets.Add(bracket);
                }

                // Appending header, rows and end row with SetAsLastSibling lays out each bracket
                // in the order built. Rows in no bracket stay ahead of all headers.
                foreach (var bracket in brackets)
                {
                    var leagueRow = Instantiate(m_leagueTemplate);
                    leagueRow.gameObject.SetActive(true);
                    var nextBracketLeague = Singleton<Data.PlayerData>.Instance.GetNextLeague(bracket.league);
                    // Label is the localized league name with a range, for example minRating 1000
                    // and a next league at 2000 gives "(1001 - 2000)"; "?" is shown when there is
                    // no next league.
                    leagueRow.transform.Find("Text").GetComponent<Text>().text = BehaviourSingleton<Localizer>.Instance.Convert(bracket.league.name) + " (" + (bracket.league.minRating + 1) + " - " + (nextBracketLeague != null ? nextBracketLeague.minRating.ToString() : "?") + ")";
                    // The icon is chosen by the league's index in Leagues, so leagueIcons must be
                    // in the same order.
                    leagueRow.transform.Find("Icon").GetComponent<Image>().sprite = Data.CustomScriptableObject<Settings>.Instance.leagueIcons[Singleton<Data.PlayerData>.Instance.Leagues.IndexOf(bracket.league)];
                    leagueRow.transform.SetParent(m_playerList.transform, false);
                    leagueRow.transform.SetAsLastSibling();

                    foreach (var item in bracket.items)
                        item.transform.SetAsLastSibling();

                    leagueRow = Instantiate(m_leagueEnd);
                    leagueRow.gameObject.SetActive(true);
                    leagueRow.transform.SetParent(m_playerList.transform, false);
                    leagueRow.transform.SetAsLastSibling();
                }

                // Forces a layout pass so the content size includes the new rows before the scroll
                // position is applied.
                Canvas.ForceUpdateCanvases();

                m_playersScrollRect.normalizedPosition = new Vector2(0f, verticalPosition);
            }
        }
        BehaviourSingleton<UI.Popup.PopupManager>.Instance.HideLoadPopup();
        yield break;
    }

    /// <summary>
    /// Runs the same population as the loaded event, for use when this object was inactive when the
    /// event arrived.
    /// </summary>
    public void Setup()
    {
        if (Singleton<Data.PlayerData>.Instance.Leaderboard != null)
        {
            PopulateList();
        }
    }
    
    /// <summary>
    /// Groups row instances with the league they fall under.
    /// </summary>
    private class Bracket
    {
        public List<LeaderboardItem> items;
        public Data.LeagueData league;
    }
}

/*
 * Shows the title news from PlayFabCtrl.titleNews as stacked entries and tracks which news ids
 * have been read. Read ids are kept newest first in 20 PlayerPrefs keys, "RNews-0" to "RNews-19".
 * HasUnreadedNews reloads them and checks each current id, and showing the panel marks every
 * current item as read.
 */
using UnityEngine;
using PlayFab.ClientModels;
using System.Collections.Generic;

public class TitleNewsCtrl : MonoBehaviour {

    public GameObject nesContainer;
    public GameObject newsPrefab;

    protected List<TitleNewsUnit> _newsUnits = new List<TitleNewsUnit>();

    protected static List<string> readedNews = new List<string>();
    public static bool HasUnreadedNews()
    {
        UpdateReadedNews();

        foreach (var news in PlayFabCtrl.titleNews)
        {
            if (!readedNews.Contains(news.NewsId))
                return true;
        }

        return false;
    }

    protected static void UpdateReadedNews()
    {
        readedNews.Clear();
        // Exactly 20 entries are always loaded, and missing keys become empty strings, so the list
        // holds 20 items afterwards.
        for (int i = 0; i < 20; i++)
        {
            readedNews.Add(PlayerPrefs.GetString("RNews-" + i, string.Empty));
        }
    }

    public static void SetNewsAsReaded()
    {
        string[] newIds = new string[PlayFabCtrl.titleNews.Count];
        for (int i = 0; i < PlayFabCtrl.titleNews.Count; i++)
        {
            newIds[i] = PlayFabCtrl.titleNews[i].NewsId;
        }

        // Current ids go to the front, so trimming to 20 drops the oldest: 3 news items plus 20
        // loaded ids make 23, and the last 3 are cut.
        readedNews.InsertRange(0, newIds);

        if (readedNews.Count > 20)
        {
            readedNews.RemoveRange(20, readedNews.Count - 20);
        }

        SaveReadedNews();
    }

    protected static void SaveReadedNews()
    {
        // Indexes 0 to 19 need at least 20 entries, which UpdateReadedNews provides before
        // SetNewsAsReaded runs.
        for (int i = 0; i < 20; i++)
        {
            PlayerPrefs.SetString("RNews-" + i, readedNews[i]);
        }
        PlayerPrefs.Save();
    }

    void OnEnable()
    {
        // Old entries are destroyed so each showing reflects the current news.
        foreach (var news in _newsUnits)
        {
            Destroy(news.gameObject);
        }
        _newsUnits.Clear();

        int i = 0;
        foreach (var news in PlayFabCtrl.titleNews)
        {
            GameObject newGo = NGUITools.AddChild(nesContainer, newsPrefab);
            var ctrl = newGo.GetComponent<TitleNewsUnit>();
            _newsUnits.Add(ctrl);
            ctrl.SetNews(news.Title, news.Body);
            // Entries stack downward from y 0 by each entry's height: heights 150 and 230 give
            // positions 0, -150 and -380.
            newGo.transform.localPosition = new Vector3(0, i);
            i -= ctrl.GetHeight();
        }

        // The saved list is reloaded first, so the current ids are put in front of what is already
        // stored.
        UpdateReadedNews();
        SetNewsAsReaded();
    }

    void OnDisable()
    {
        
    }
}

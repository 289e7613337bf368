/*
 * Displays one promoted game: SetInformation plays its cached GIF, fills the name, title and
 * button texts and logs a show event, and clicks on the root or the Play button log a click and
 * open the game's URL. The static LastMoreGameView holds the latest view and is what YHMoreGame
 * checks before showing another.
 */
using OldMoatGames;
using UnityEngine;
using UnityEngine.UI;

public class YHMoreGameView : MonoBehaviour
{
    public static YHMoreGameView LastMoreGameView = null;

    string mUrl = string.Empty;
    string mMoregameName = string.Empty;
    void Awake()
    {
        LastMoreGameView = this;
    }

    void OnDestroy()
    {
        // Cleared only if this view is still the registered one, so destroying an older view does
        // not unregister a newer one.
        if (LastMoreGameView == this)
        {
            LastMoreGameView = null;
        }
    }

    public void SetInformation(string gifPath, string name, string title, string buttonText, string url)
    {
        AnimatedGifPlayer agp = YHUtils.FindComponent<AnimatedGifPlayer>(this.gameObject, "GifPlay");
        //path
        agp.Path = GifPath.PersistentDataPath;
        agp.FileName = gifPath;
        agp.AutoPlay = true;
        agp.Init();

        //args
        agp.GetComponent<RawImage>().color = Color.white;
        mUrl = url;
        YHUtils.FindComponent<Button>(this.gameObject, "Play").onClick.AddListener(OnClick);
        this.gameObject.GetComponent<Button>().onClick.AddListener(OnClick);
        YHUtils.FindComponent<Text>(this.gameObject, "Name").text = name;
        YHUtils.FindComponent<Text>(this.gameObject, "Title").text = title;
        YHUtils.FindComponent<Text>(this.gameObject, "PlayText").text = buttonText;
        mMoregameName = name;

        GameApplication.Instance.UnityAnalyticsCustom("ShowMoreGame", "Name", mMoregameName);
    }

    void OnClick()
    {
        GameApplication.Instance.UnityAnalyticsCustom("ClickMoreGame", "Name", mMoregameName);
        Application.OpenURL(mUrl);
    }
}

/*
 * Fetches a remote manifest of other games to promote, keeps each game's GIF in a local folder,
 * and shows a randomly chosen ready game in a view. Fetch starts the manifest coroutine; parsed
 * entries then go through Verifyfile, which hashes already stored GIFs one at a time, and then
 * OnLoadGif, which downloads each still-incomplete GIF in list order. Failed requests are retried
 * by Invoke with a delay that doubles each time. Show and CanShow only consider entries marked
 * Completed, and Show refuses while YHMoreGameView.LastMoreGameView is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using UnityEngine.Networking;
using System.IO;
using System;
using UnityEngine.UI;

public class YHMoreGame : MonoBehaviour
{
    /// <summary>
    /// Progress of the fetch; Fetch acts only in none, and nothing in this class sets it back to
    /// none, so later Fetch calls do nothing.
    /// </summary>
    enum MoreGameState
    {
        none,
        fetching,
        fetchsucceed,
        fetchfailed
    }

    /// <summary>
    /// One promoted game from the manifest; Completed becomes true once the stored GIF matches
    /// GifHash or has just been downloaded.
    /// </summary>
    class MoreGameInfo
    {
        public bool Completed = false;
        public string GameID = string.Empty;
        public string Name = string.Empty;
        public string Title = string.Empty;
        public string GifLocalPath = string.Empty;//gif本地路径
        public string GifHostPath = string.Empty;//gif远程路径
        public string GifHash = string.Empty;//gif hash值
        public string ButtonText = string.Empty;
        public string URL = string.Empty;
    }

    MoreGameState mCurrentState;

    static YHMoreGame sInstance = null;
    /// <summary>
    /// Lazily creates a hidden GameObject carrying the component; DontSave keeps it out of saved
    /// scenes and DontDestroyOnLoad keeps it across scene loads.
    /// </summary>
    public static YHMoreGame Instance
    {
        get
        {
            if (sInstance == null)
            {
                sInstance = new GameObject("__yh_moregame__").AddComponent<YHMoreGame>();
                sInstance.gameObject.hideFlags = HideFlags.DontSave;
                GameObject.DontDestroyOnLoad(sInstance.gameObject);
            }

            return sInstance;
        }
    }

    List<MoreGameInfo> mMoreGameList = new List<MoreGameInfo>();
    /// <summary>
    /// Retry delay in seconds, shared by manifest and GIF retries and doubled after each failure:
    /// 8, then 16, then 32.
    /// </summary>
    int mNextReloadTime = 8;//8秒后重试
    string mGameID = string.Empty;
    string mHost = string.Empty;
    string mSystemLanguage = string.Empty;
    /// <summary>
    /// Position of the next entry Verifyfile checks; it only ever increases.
    /// </summary>
    int mVerifyIndex = 0;//插入游戏文件验证下标

    //文件存储路径
    public string MoreGamePath
    {
        // Makes sure persistentDataPath/YHMoreGame exists on every read, creating it if not, and
        // returns it with a trailing slash so callers can append a file name directly.
        get
        {
            string path = Application.persistentDataPath + "/YHMoreGame";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path + "/";
        }
    }

    //拉取更多推荐游戏
    public void Fetch(string gameID, string host = "https://moregame.example/YHMoreGame")
    {
        // Only the first call does anything. The language suffix is later appended to manifest
        // keys, e.g. English gives "-english" so "name" is looked up as "name-english"; any
        // language whose name contains chinese, such as ChineseSimplified, collapses to
        // "-chinese".
        if (mCurrentState == MoreGameState.none)
        {
            mCurrentState = MoreGameState.fetching;
            mSystemLanguage = Application.systemLanguage.ToString().ToLower();

            //简体中文系统区分
            if (mSystemLanguage.Contains("chinese"))
            {
                mSystemLanguage = "chinese";
            }

            mSystemLanguage = "-" + mSystemLanguage;
            mGameID = gameID;

            //结尾增加
            if (host[host.Length - 1] != '/')
            {
                host = host + "/";
            }
            // A trailing slash is ensured so manifest and GIF URLs can be built by plain
            // concatenation.
            mHost = host;
            OnLoadManifest();
        }
    }

    //当前没有显示中的界面，且至少一个游戏已准备完成
    public bool CanShow()
    {
        // True only when no view is currently open and at least one entry has its GIF ready.
        bool hasComplete = false;
        foreach (MoreGameInfo mgi in mMoreGameList)
        {
            if (mgi.Completed)
            {
                hasComplete = true;
                break;
            }
        }

        return !YHMoreGameView.LastMoreGameView && hasComplete;
    }

    //显示更多游戏
    public YHMoreGameView Show(string prefabPath, Transform parent)
    {
        YHMoreGameView mgv = null;

        //唯一性
        if (CanShow())
        {
            // The prefab is instantiated under parent and gets a new YHMoreGameView, which
            // registers itself as LastMoreGameView in Awake, so a further Show fails CanShow until
            // it is destroyed.
            mgv = YHUtils.Instantiate(prefabPath, parent).AddComponent<YHMoreGameView>();

            //筛选完成游戏列表
            List<MoreGameInfo> cmgiList = new List<MoreGameInfo>();
            // CanShow guaranteed at least one completed entry, so this list is non-empty and
            // Random.Range's exclusive upper bound always yields a valid index for the pick below.
            foreach (MoreGameInfo mgi in mMoreGameList)
            {
                if (mgi.Completed)
                {
                    cmgiList.Add(mgi);
                }
            }

            //随机
            MoreGameInfo rmgi = cmgiList[UnityEngine.Random.Range(0, cmgiList.Count)];
            mgv.SetInformation(rmgi.GifLocalPath, rmgi.Name, rmgi.Title, rmgi.ButtonText, rmgi.URL);
        }

        // Null when CanShow was false.
        return mgv;
    }

    //显示更多游戏
    public YHMoreGameView Show(Transform parent)
    {
        return Show("Prefabs/MoreGameTemplate", parent);
    }

    //移除
    public void Hide()
    {
        // The view clears LastMoreGameView in its OnDestroy; Unity destroys it at the end of the
        // frame, so CanShow stays false until then.
        if (YHMoreGameView.LastMoreGameView)
        {
            Destroy(YHMoreGameView.LastMoreGameView.gameObject);
        }
    }

    //获取多语言
    string getLocalizedString(JsonData jd, string key)
    {
        // Tries the key plus the language suffix first, then the bare key, then gives an empty
        // string; for example "title-french" before "title".
        string tkey = key + mSystemLanguage;
        if (jd.Keys.Contains(tkey))
        {
            return jd[tkey].ToString();
        }
        else if (jd.Keys.Contains(key))
        {
            return jd[key].ToString();
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Also named in Invoke for manifest retries, since Invoke calls methods by name.
    /// </summary>
    void OnLoadManifest()
    {
        StartCoroutine(LoadManifest());
    }

    void OnLoadGif()
    {
        // Picks the first entry whose GIF is not yet ready, so downloads run one at a time in list
        // order; when none remain the fetch is marked succeeded.
        MoreGameInfo mgi = null;
        foreach (MoreGameInfo t_mgi in mMoreGameList)
        {
            if (!t_mgi.Completed)
            {
                mgi = t_mgi;
                break;
            }
        }

        if (mgi != null)
        {
            StartCoroutine(LoadGif(mgi));
        }
        else
        {
            mCurrentState = MoreGameState.fetchsucceed;
            Debug.Log("moregame GIF 同步完毕!");
        }
    }

    IEnumerator LoadGif(MoreGameInfo mgi)
    {
        // The current time as a query string makes each request URL differ, so caches do not
        // return an older copy.
        WWW www = new WWW(mgi.GifHostPath + "?" + DateTime.Now.ToString());
        yield return www;
        if (www.error != null)
        {
            Debug.Log("moregame gif获取失败:" + www.error);
            // The retry searches again from the start of the list, so the same entry is tried
            // first and later entries wait until it succeeds.
            Invoke("OnLoadGif", mNextReloadTime);
            mNextReloadTime *= 2;
        }
        else
        {
            // Saves the GIF under the cache folder, marks the entry ready and moves on to the next
            // incomplete one.
            File.WriteAllBytes(mgi.GifLocalPath, www.bytes);
            mgi.Completed = true;
            Debug.Log("moregame GIF 下载成功:" + mgi.GifLocalPath);
            OnLoadGif();
        }
    }

    //加载游戏目录
    IEnumerator LoadManifest()
    {
        // Cleared first so a retried manifest load does not add duplicate entries.
        mMoreGameList.Clear();
        WWW www = new WWW(mHost + "manifest.json?" + DateTime.Now.ToString());
        yield return www;
        if (www.error != null)
        {
            Debug.Log("moregame manifest获取失败:" + www.error);
            mCurrentState = MoreGameState.fetchfailed;
            // Retries the whole manifest load after the current delay, which then doubles for the
            // next failure.
            Invoke("OnLoadManifest", mNextReloadTime);
            mNextReloadTime *= 2;
        }
        else
        {
            JsonData jd = JsonMapper.ToObject(www.text);
            foreach (string k in jd.Keys)
            {
                // Skips the calling game's own entry so it never promotes itself.
                if (k == mGameID)//不包含自己
                {
                    continue;
                }

                JsonData gamejd = jd[k];
                // Only entries whose open value parses as true are kept.
                if (gamejd.Keys.Contains("open") && bool.Parse(gamejd["open"].ToString()))
                {
                    // The game ID becomes a file name, so an ID such as ../x that would resolve
                    // outside the cache folder is skipped.
                    if (!IsInsideFolder(MoreGamePath + k + ".gif", MoreGamePath))
                    {
                        Debug.Log("moregame 忽略无效游戏ID:" + k);
                        continue;
                    }
                    MoreGameInfo mgi = new MoreGameInfo();
                    mgi.GameID = k;
                    mgi.Completed = false;
                    mgi.Name = getLocalizedString(gamejd, "name");
                    mgi.Title = getLocalizedString(gamejd, "title");
                    mgi.ButtonText = getLocalizedString(gamejd, "play");
                    mgi.GifHash = gamejd["gif-hash"].ToString();
                    mgi.GifLocalPath = MoreGamePath + mgi.GameID + ".gif";

                    string gif = gamejd["gif"].ToString();
                    // A GIF value starting with http is used as a full URL; otherwise it is
                    // relative, e.g. host/gameA/banner.gif for game gameA.
                    if (gif.StartsWith("http"))
                    {
                        mgi.GifHostPath = gif;
                    }
                    else
                    {
                        mgi.GifHostPath = mHost + mgi.GameID + "/" + gif;
                    }

                    mgi.URL = gamejd["url"].ToString();
                    mMoreGameList.Add(mgi);
                }
            }


            Debug.Log("moregame manifest 下载成功:" + www.text);
            // With no usable entries nothing further runs and the state stays fetching.
            if (mMoreGameList.Count > 0)
            {
                Verifyfile();
            }
        }
    }

    /// <summary>
    /// Resolves both paths to absolute form, which removes .. segments, then checks with an ordinal
    /// comparison that the file path begins with the folder path.
    /// </summary>
    bool IsInsideFolder(string path, string folder)
    {
        string fullFolder = Path.GetFullPath(folder);
        string fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(fullFolder, StringComparison.Ordinal);
    }

    /// <summary>
    /// Checks one entry per call: each call advances mVerifyIndex and calls itself again, directly
    /// or from the hash callback, so hashing is sequential; after the last entry GIF downloads
    /// begin.
    /// </summary>
    void Verifyfile()
    {
        //下标判断
        if (mVerifyIndex < mMoreGameList.Count)
        {
            MoreGameInfo mgi = mMoreGameList[mVerifyIndex];
            mVerifyIndex++;

            //gifHash验证
            if (File.Exists(mgi.GifLocalPath))
            {
                // A stored file whose computed hash equals GifHash is marked ready and skips
                // download; a mismatch leaves it incomplete so OnLoadGif fetches it again.
                CryptUtils.Md5FromFileAsyn(mgi.GifLocalPath, (string md5) => 
                {
                    if (md5 == mgi.GifHash)
                    {
                        mgi.Completed = true;
                    }
                    Verifyfile();
                });
            }
            else
            {
                Verifyfile();
            }
        }
        else
        {
            Debug.Log("moregame 文件验证完成 开始同步GIF");
            OnLoadGif();
        }
    }
}

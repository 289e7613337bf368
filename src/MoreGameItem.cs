/*
 * Builds one clickable icon tile in a list of other games. Create instantiates the prefab under a
 * parent, attaches this component and starts loading. The icon stays transparent while a coroutine
 * downloads it from a URL. If the download fails the tile destroys itself; if it succeeds the
 * texture is shown and the click handler is attached. A click passes the stored index to a static
 * Java method, and OnDestroy frees the downloaded texture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MoreGameItem : MonoBehaviour
{
    /// <summary>
    /// Each cc property looks up its object on the first read and reuses the cached reference
    /// afterward.
    /// </summary>
    private GameObject mMoreGameItem = null;
    public GameObject ccMoreGameItem
    {
        get
        {
            if (!mMoreGameItem)
            {
                mMoreGameItem = gameObject;
            }
            return mMoreGameItem;
        }
    }

    private Transform mMoreGameItemTransform = null;
    public Transform ccMoreGameItemTransform
    {
        get
        {
            if (!mMoreGameItemTransform)
            {
                mMoreGameItemTransform = ccMoreGameItem.transform;
            }
            return mMoreGameItemTransform;
        }
    }

    private RectTransform mMoreGameItem_RectTransform = null;
    public RectTransform ccMoreGameItem_RectTransform
    {
        get
        {
            if (mMoreGameItem_RectTransform == null)
            {
                mMoreGameItem_RectTransform = ccMoreGameItem.GetComponent<RectTransform>();
            }
            return mMoreGameItem_RectTransform;
        }
    }

    private CanvasRenderer mMoreGameItem_CanvasRenderer = null;
    public CanvasRenderer ccMoreGameItem_CanvasRenderer
    {
        get
        {
            if (mMoreGameItem_CanvasRenderer == null)
            {
                mMoreGameItem_CanvasRenderer = ccMoreGameItem.GetComponent<CanvasRenderer>();
            }
            return mMoreGameItem_CanvasRenderer;
        }
    }

    private RawImage mMoreGameItem_RawImage = null;
    public RawImage ccMoreGameItem_RawImage
    {
        get
        {
            if (mMoreGameItem_RawImage == null)
            {
                mMoreGameItem_RawImage = ccMoreGameItem.GetComponent<RawImage>();
            }
            return mMoreGameItem_RawImage;
        }
    }

    private CustomButton mMoreGameItem_CustomButton = null;
    public CustomButton ccMoreGameItem_CustomButton
    {
        get
        {
            if (mMoreGameItem_CustomButton == null)
            {
                mMoreGameItem_CustomButton = ccMoreGameItem.GetComponent<CustomButton>();
            }
            return mMoreGameItem_CustomButton;
        }
    }

    /// <summary>
    /// The index given to Create, kept so that OnClick can report which tile was pressed.
    /// </summary>
    private int mIndex;
    public static void Create(Transform parent, string iconUrl, int index)
    {
        GameObject go = YHUtils.Instantiate("UI/Prefabs/MoreGameItem", parent);
        // The component is added at runtime, so LoadIcon must run right after it to store the
        // index and start the download.
        MoreGameItem moreGameItem = go.AddComponent<MoreGameItem>();
        moreGameItem.LoadIcon(iconUrl, index);
    }

    void LoadIcon(string iconUrl, int index)
    {
        mIndex = index;
        //初始是禁用状态，隐藏显示
        ccMoreGameItem_RawImage.color = new Color(1, 1, 1, 0);
        StartCoroutine(DownloadIcon(iconUrl));
    }
    IEnumerator DownloadIcon(string iconUrl)
    {
        WWW www = new WWW(iconUrl);
        yield return www;
        // A failed download removes the whole tile, so it never becomes visible or clickable.
        if (www.error != null)
        {
            Destroy(gameObject);
        }
        else
        {
            ccMoreGameItem_RawImage.texture = www.texture;
            ccMoreGameItem_RawImage.color = Color.white;
            // The handler is attached only after the icon has loaded, so a tile that is still
            // transparent does nothing when clicked.
            ccMoreGameItem_CustomButton.onClick += OnClick;
        }
    }


    void OnClick()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.fendavio.AppActivity");
        jc.CallStatic("ClickMoreGameItem", mIndex);
    }

    void OnDestroy()
    {
        // The texture is not destroyed along with the GameObject, so it is released here to free
        // its memory.
        if (ccMoreGameItem_RawImage.texture != null)
        {
            DestroyObject(ccMoreGameItem_RawImage.texture);
        }
    }
}

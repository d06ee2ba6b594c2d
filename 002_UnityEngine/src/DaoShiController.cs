/*
 * Init stores a URL and a texture, and puts the texture on the first child's mesh material as its
 * main, emission and detail-mask maps. A pointer press then asks the UI tips manager to show that
 * URL.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DaoShiController : PropControllerBase, IPointerDownHandler
{
    private string textUrl;
    private Texture contentTex;
    public override void Start()
    {
        
    }

    public override void Update()
    {
        
    }

    public void Init(string url, Texture tex)
    {
        textUrl = url;
        contentTex = tex;
        var mat = transform.GetChild(0).GetComponent<MeshRenderer>().material;
        mat.mainTexture = tex;
        mat.SetTexture("_EmissionMap", tex);
        mat.SetTexture("_DetailMask", tex);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // A press does nothing before Init is called or when the URL is empty.
        if (!string.IsNullOrEmpty(textUrl))
        {
            UIMgr.Instance.m_UITipsMgr.ShowDaoShiTextureTips(textUrl);
        }
    }
}

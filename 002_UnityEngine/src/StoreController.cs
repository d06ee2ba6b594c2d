/*
 * Holds inspector-set data for one store; storeId starts at -1 and StoreMgr overwrites it once the
 * id is queried.
 */
using UnityEngine;
public class StoreController : MonoBehaviour {
    public int storeId = -1;
    public string[] comments;
    [SerializeField]
    public Sprite m_img;
    [SerializeField]
    public string m_name;
    [SerializeField]
    public string url;
    [SerializeField]
    public bool m_isJump;

    void Start() {
    }

    void Update() {

    }

    /// <summary>
    /// 设置点赞、商店名
    /// </summary>
    public void Init() {

    }
}

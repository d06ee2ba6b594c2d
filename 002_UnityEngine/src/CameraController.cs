/*
 * Casts a 20-unit ray forward from the camera each frame to learn which Shop-tagged object it
 * faces. A shop is reported to StoreMgr only after a steady gaze. A new shop target starts a found
 * timer, and missing any shop starts a lost timer. BeginFoundStore reports the shop after 2
 * seconds on one target. BeginLostStore clears the current shop after 8 seconds without one. Both
 * checks run every frame, after the flags are updated.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    private GameObject lastTarget;
    private GameObject currentShopObj;
    private Camera m_camera;

    private bool m_isFoundStore;
    private bool m_isLostStore;
    private float m_foundTime;
    private float m_lostTime;

    private void Awake()
    {
        m_camera = GetComponent<Camera>();
    }
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        //画线检测开始：
        Vector3 rayOrigin = transform.position;//设置射线起始点
        Vector3 rayDirection = transform.forward;//射线方向（前方）
        Ray ray = new Ray(rayOrigin, rayDirection);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 20))
        {
            if (hit.transform.gameObject.CompareTag("Shop"))
            {
                if (UIMgr.Instance.m_content.gameObject.activeSelf)
                {
                    // The timers restart only when the target changes, so looking at the same shop
                    // keeps its found time and lets the 2-second wait finish.
                    if(hit.transform.gameObject != lastTarget)//检测到的物体不是上一帧检测到的物体,可以显示信息
                    {
                        m_lostTime = Time.time;
                        m_isLostStore = false;

                        m_foundTime = Time.time;
                        m_isFoundStore = true;
                        lastTarget = hit.transform.gameObject;
                    }
                }
            }
            else
            {
                m_isFoundStore = false;
                lastTarget = null;

                // The lost time is taken only on the first frame without a shop, so later frames
                // don't push the 8-second deadline back.
                if(m_isLostStore == false)
                {
                    m_lostTime = Time.time;
                    m_isLostStore = true;
                }
            }
        }
        else
        {
            lastTarget = null;
            m_isFoundStore = false;            
            
            if(m_isLostStore == false )
            {
                m_lostTime = Time.time;
                m_isLostStore = true;
            }
        }

        // While the content UI is hidden, neither timer can finish: found is cleared, and lost is
        // kept fresh and unflagged.
        if(UIMgr.Instance.m_content.gameObject.activeSelf == false)
        {
            m_lostTime = Time.time;
            m_isLostStore = false;

            m_isFoundStore = false;
        }

        BeginFoundStore();
        BeginLostStore();
    }

    void BeginFoundStore()
    {
        if(m_isFoundStore && (m_foundTime + 2 <= Time.time) && lastTarget != null)
        {
            m_isFoundStore = false;
            m_foundTime = Time.time;

            Debug.Log(111111);
            StoreMgr.Instance.FoundStore(lastTarget.GetComponent<StoreController>());
            currentShopObj = lastTarget;
        }
    }

    void BeginLostStore()
    {
        // This needs a shop that was already reported; for example, a shop lost at t=10 calls
        // StoreLost at t=18 or later.
        if(currentShopObj != null && m_isLostStore && (m_lostTime + 8 <= Time.time))
        {
            currentShopObj = null;
            m_isLostStore = false;
            Debug.Log(22222);
            StoreMgr.Instance.StoreLost();
            lastTarget = null;
        }
    }
}

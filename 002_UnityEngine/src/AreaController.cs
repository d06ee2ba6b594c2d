/*
 * Shows a proximity area's first child while a collider tagged Player is inside the trigger, and
 * can turn that child to face the player each frame. When the child is tagged Prop, entry and exit
 * go to its PropControllerBase, which then handles its own visibility on exit; any other child is
 * simply hidden on exit.
 */
using UnityEngine;

public class AreaController : MonoBehaviour
{
    public bool lookPlayer = true;

    Transform m_player;

    Transform m_target;

    #region 周期
    void Awake()
    {
        // The target is the first child, so the area object needs at least one child before Awake
        // runs.
        m_target = transform.GetChild(0);
    }
    void Start()
    {

    }

    void OnDisable()
    {
        m_target.gameObject.SetActive(false);
        m_player = null;
    }

    void Update()
    {
        if (lookPlayer && m_player != null)
        {
            m_target.transform.LookAt(m_player);
        }
    }
    #endregion
    #region 触发
    // 进入范围
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            m_player = other.transform;
            m_target.gameObject.SetActive(true);
            if (m_target.CompareTag("Prop"))
            {
                m_target.GetComponent<PropControllerBase>().EnterPropArea();
            }
        }
    }

    // 离开范围
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            m_player = null;
            if (m_target.CompareTag("Prop"))
            {
                m_target.GetComponent<PropControllerBase>().ExitPropArea();
            }
            else
            {
                m_target.gameObject.SetActive(false);
            }
        }
    }
    #endregion

    public void Init()
    {

    }

}

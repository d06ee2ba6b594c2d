/*
 * Guides the player to a target. SetLinePathDestination points the NavMeshAgent at the target,
 * shows the path object and starts a timed coroutine that places and launches the duck. LateUpdate
 * rebuilds the drawn path from the agent's current corners every frame. While moving, Update stops
 * navigation and vibrates once this object is within 5 units of the target. StopNavigation hides
 * the duck, path and target child and halts the intro coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class PathMgr : MonoBehaviour
{
    public static PathMgr Instance;

    //路线预制体
    public NavigationPath navigationPathPrefab;
    private NavigationPath navigationPath;

    //小黄鸭的预制体
    public GameObject duckPrefab;
    private GameObject duck;

    public NavMeshAgent m_Agent;

    public Vector3 lineEndPoint;

    //是否正在移动
    private bool isMoving;
    private Coroutine m_ShowDuck;

    public Transform m_target;

    List<Vector3> linePoints = new List<Vector3>();
    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        navigationPath = Instantiate(navigationPathPrefab);
        // duck is the assigned object itself, not a copy, so SetActive and position changes act on
        // it directly.
        duck = duckPrefab;
        duck.GetComponent<DuckController>().playerAgertController = GetComponent<PlayerAgentController>();
    }

    void Update()
    {
        if (isMoving && Vector3.Distance(transform.position, m_target.position) <= 5)
        {
            StopNavigation();
            Handheld.Vibrate();
            UIMgr.Instance.m_UINavigation.SetBtnStopNavigationState(false);
        }
    }

    

    private void LateUpdate()
    {
        // The path is rebuilt whenever a target is set, even after StopNavigation, while the path
        // object is hidden.
        if (m_target != null && m_Agent != null)
        {
            List<Vector3> cornerPath = new List<Vector3>();
            for (int i = 0; i < m_Agent.path.corners.Length; i++)
            {
                cornerPath.Add(m_Agent.path.corners[i]);
            }
            navigationPath.GeneratePath(cornerPath, Vector3.up);
        }
    }

    /// <summary>
    /// 停止导航
    /// </summary>
    public void StopNavigation()
    {
        m_Agent.enabled = false;
        isMoving = false;
        // An intro still running would show the guide again.
        if (m_ShowDuck != null)
        {
            StopCoroutine(m_ShowDuck);
        }
        if (m_target != null && m_target.transform.childCount > 0)
            m_target.GetChild(0).gameObject.SetActive(false);
        duck.gameObject.SetActive(false);
        lineEndPoint = Vector3.zero;
        navigationPath.gameObject.SetActive(false);
    }

    /// <summary>
    /// 设置路线路线的终点
    /// </summary>
    /// <param name="target"></param>
    public void SetLinePathDestination(Transform target)
    {
        // Hides the previous target's first child before switching to the new target.
        if (m_target != null && m_target.transform.childCount > 0)
            m_target.GetChild(0).gameObject.SetActive(false);
        m_target = target;

        m_Agent.enabled = true;
        // SetDestination needs an active, enabled agent. If this GameObject is inactive, no
        // destination is set, but the path and duck still start.
        if (m_Agent.isActiveAndEnabled)
        {
            m_Agent.SetDestination(target.position);
        }

        navigationPath.gameObject.SetActive(true);
        m_ShowDuck = StartCoroutine(ShowDuck(transform.position));
    }

    IEnumerator ShowDuck(Vector3 pos)
    {
        duck.transform.position = pos + Vector3.forward;
        duck.transform.localRotation = Quaternion.Euler(90, 0, 0);
        // The three 0.15 s waits mean isMoving becomes true only about 0.45 s after the call, so
        // the arrival check in Update cannot end navigation before then.
        yield return new WaitForSeconds(0.15f);
        duck.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.15f);
        duck.GetComponent<DuckController>().BeginNavigation();
        yield return new WaitForSeconds(0.15f);
        isMoving = true;

    }
}

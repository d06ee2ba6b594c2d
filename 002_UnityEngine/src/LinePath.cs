/*
 * Shows on-device route guidance with the NavMeshAgent on the same object. SetLinePathDestination
 * sets the agent's destination and restarts the ShowDuck coroutine. That coroutine places the
 * duck, reveals the line and the duck, calls BeginNavigation and then arms arrival detection,
 * while StopNavigation cancels it and hides everything. Each frame Update checks for arrival and
 * redraws the line from the agent's path corners. Instance is set in Awake but m_Agent only in
 * Start, so destinations must be set after Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


//设置自动寻路组件
public class LinePath : MonoBehaviour
{
    public static LinePath Instance;

    UnityEngine.AI.NavMeshAgent m_Agent;
    public LineRenderer _lineRenderer;
    public UnityEngine.AI.NavMeshAgent duck;

    private bool isMoving;
    private Coroutine m_ShowDuck;

    public Transform m_target;
    public Vector3 lineEndPoint;

    public Transform map0;
    public Transform map1;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        m_Agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
    }

    void Update()
    {
        // Arrival is tested only while isMoving, which ShowDuck sets 2.3 seconds after a
        // destination is chosen; once this object is within 5 units of the destination, the route
        // ends and the stop button is reset.
        if (isMoving && Vector3.Distance(transform.position, m_Agent.destination) <= 5)
        {
            StopNavigation();
            Handheld.Vibrate();

            UIMgr.Instance.m_UINavigation.SetBtnStopNavigationState(false);

        }
        // Runs every frame even when not moving, but it draws only while the line object is
        // active, which is from ShowDuck's first wait until StopNavigation.
        CaculateCurrentPath();
    }
    public void StopNavigation()
    {
        isMoving = false;
        // An intro still running would show the line and guide again.
        if (m_ShowDuck != null)
        {
            StopCoroutine(m_ShowDuck);
        }
        //这里变回之前的状态
        if (m_target != null)
        {
            m_target.GetChild(0).gameObject.SetActive(false);
        }
        duck.gameObject.SetActive(false);
        lineEndPoint = Vector3.zero;
        _lineRenderer.positionCount = 0;
        _lineRenderer.gameObject.SetActive(false);
    }

    public void SetLinePathDestination(Transform target)
    {

        if(m_target != null)
        {
            m_target.GetChild(0).gameObject.SetActive(false);
        }

        m_target = target;
        duck.gameObject.SetActive(false);
        m_Agent.SetDestination(m_target.position);
        // A route already running ends here: arrival waits for the new intro.
        isMoving = false;
        if (m_ShowDuck != null)
        {
            StopCoroutine(m_ShowDuck);
        }
        // Starts the intro 2 units ahead of and 2 units below this object.
        m_ShowDuck = StartCoroutine(ShowDuck(transform.position+ transform.forward*2-transform.up*2));
    }

    IEnumerator ShowDuck(Vector3 pos)
    {
        duck.transform.position = pos;
        duck.transform.localRotation = Quaternion.Euler(90, -90, -90);
        yield return new WaitForSeconds(0.15f);
        _lineRenderer.gameObject.SetActive(true);
        duck.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.15f);
        duck.GetComponent<DuckController>().BeginNavigation();
        yield return new WaitForSeconds(2);
        isMoving = true;
    }

    /// <summary>
    /// Copies the agent's path corners into the line but keeps at most the first 20 units of route
    /// and at most four points; fewer than two corners leaves the previous line unchanged. For
    /// example, legs of 8 and 15 units give distance2to1 15 &gt; 12, so the third point lies 12
    /// units from corner 1 toward corner 2, for 20 in total.
    /// </summary>
    void CaculateCurrentPath()
    {
        if (_lineRenderer.gameObject.activeInHierarchy)
        {
            if(m_Agent.path.corners.Length<2)
            {
                return;
            }

            int nodeCount = m_Agent.path.corners.Length;

            Vector3[] currentPath;

            float distance1to0 = Vector3.Distance(m_Agent.path.corners[0], m_Agent.path.corners[1]);
            // A first leg over 20 units is cut to a point 20 units along it.
            if(distance1to0>20)
            {
                currentPath = new Vector3[2];
                currentPath[0] = m_Agent.path.corners[0];
                currentPath[1] = (m_Agent.path.corners[1] - m_Agent.path.corners[0]).normalized * 20 + m_Agent.path.corners[0];
            }
            else if(nodeCount>2)
            {
                float distance2to1 = Vector3.Distance(m_Agent.path.corners[1], m_Agent.path.corners[2]);
                if(distance2to1>20-distance1to0)
                {
                    currentPath = new Vector3[3];
                    currentPath[0] = m_Agent.path.corners[0];
                    currentPath[1] = m_Agent.path.corners[1];
                    currentPath[2] = (m_Agent.path.corners[2] - m_Agent.path.corners[1]).normalized * (20 - distance1to0) + m_Agent.path.corners[1];
                }
                else if(nodeCount>3)
                {
                    float distance3to2 = Vector3.Distance(m_Agent.path.corners[2], m_Agent.path.corners[3]);

                    currentPath = new Vector3[4];
                    currentPath[0] = m_Agent.path.corners[0];
                    currentPath[1] = m_Agent.path.corners[1];
                    currentPath[2] = m_Agent.path.corners[2];

                    // Whether or not the 20 units are used up, the line stops at corner 3,
                    // ignoring any later corners.
                    if (distance3to2 > 20 - distance1to0 - distance2to1)
                    {
                        currentPath[3] = (m_Agent.path.corners[3] - m_Agent.path.corners[2]).normalized * (20 - distance1to0 - distance2to1) + m_Agent.path.corners[2];
                    }
                    else
                    {
                        currentPath[3] = m_Agent.path.corners[3];
                    }

                }
                else
                {
                    currentPath = new Vector3[3];
                    currentPath[0] = m_Agent.path.corners[0];
                    currentPath[1] = m_Agent.path.corners[1];
                    currentPath[2] = m_Agent.path.corners[2];

                }
            }
            else
            {
                currentPath = new Vector3[2];
                currentPath[0] = m_Agent.path.corners[0];
                currentPath[1] = m_Agent.path.corners[1];
            }

            _lineRenderer.positionCount = currentPath.Length;
            for (int i = 0; i < currentPath.Length; i++)
            {
                _lineRenderer.SetPosition(i, currentPath[i]);
            }

            // Records the last drawn point, which is the capped end of the visible route.
            lineEndPoint = _lineRenderer.GetPosition(_lineRenderer.positionCount-1);
        }
    }

}

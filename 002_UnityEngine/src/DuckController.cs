/*
 * Drives a NavMesh duck that walks toward the end point of the LinePath line ahead of the player.
 * While idle, it starts walking once the player is within 10 units. While moving, it faces the
 * next path corner and sets the destination again each frame until it is within 0.05 of it, then
 * goes back to idle. Its state starts at disable (0), which Update ignores, so nothing moves until
 * BeginNavigation is called.
 */
using UnityEngine;
using UnityEngine.AI;

public class DuckController : MonoBehaviour
{
    public PlayerAgentController playerAgertController;
    public GameObject Tips;

    NavMeshAgent m_agent;

    Animator m_animator;

    enum DuckState
    {
        disable = 0,
        idle = 1, // 停靠 、 等待
        moving = 2,
    }

    DuckState m_duckState;
    private void Awake()
    {
        m_agent = GetComponent<NavMeshAgent>();
        m_animator = GetComponentInChildren<Animator>();
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
        m_duckState = DuckState.disable;
        Tips.SetActive(false);
    }

    void Start()
    {

    }

    void Update()
    {
        float playDis = Vector3.Distance(transform.position, playerAgertController.transform.position);
        switch (m_duckState)
        {
            case DuckState.idle:
                if (playDis <= 10)
                {
                    BeginNavigation();
                }
                break;
            case DuckState.moving:
                // A path with one corner or fewer has no next point to face, so the frame is
                // skipped.
                if (m_agent.path.corners.Length > 1)
                {
                    if (Vector3.Distance(transform.position, m_agent.destination) <= 0.05f)
                    {
                        m_duckState = DuckState.idle;
                        m_agent.ResetPath();
                        // On arrival, the duck turns to face the player only if the player is more
                        // than 5 units away.
                        if (playDis > 5)
                        {
                            transform.LookAt(playerAgertController.transform.position);
                        }
                    }
                    else
                    {
                        // The signed angle from world up to the next corner sets the x rotation
                        // (90 minus that angle); the other two axes stay fixed at -90.
                        float angle = GetAngle(Vector3.up, (m_agent.path.corners[1] - transform.position).normalized);
                        transform.localRotation = Quaternion.Euler(90 - angle, -90, -90);
                        BeginNavigation();
                    }
                }
                break;
        }
        if(Vector3.Distance(transform.position, LinePath.Instance.m_target.position) <= 2)
        {
            Tips.SetActive(true);
        }
    }

    /// <summary>
    /// Vector3.Angle gives an unsigned angle, and the sign of the cross product against -forward is
    /// applied to it, so the result ranges from -180 to 180.
    /// </summary>
    float GetAngle(Vector3 fromVector, Vector3 toVector)
    {
        float angle = Vector3.Angle(fromVector, toVector);
        Vector3 normal = Vector3.Cross(fromVector, toVector);
        return angle * Mathf.Sign(Vector3.Dot(normal, -Vector3.forward));
    }

    public void BeginNavigation()
    {
        Vector3 pos = LinePath.Instance.lineEndPoint;

        // If the duck is already within 1 unit of the line end, it sets no path and keeps its
        // state.
        if (Vector3.Distance(transform.position, pos) <= 1)
        {
            return;
        }
        m_agent.SetDestination(pos);
        if (m_animator.GetCurrentAnimatorStateInfo(0).IsName("walk") == false)
        {
            AnimationPlay("walk");
        }
        m_duckState = DuckState.moving;
    }

    public void StopNavigation()
    {

    }

    public void HideDuck()
    {
        gameObject.SetActive(false);
    }

    void AnimationPlay(string trigger)
    {
        if (m_animator != null)
        {
            m_animator.SetTrigger(trigger);
        }
    }
}

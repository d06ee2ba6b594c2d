using UnityEngine;

/// <summary>
/// A knife of the knife game: thrown, it flies to the circle and sticks in it, or hits a knife
/// already there and the game is lost.
/// </summary>
public class Knife : MonoBehaviour
{
    public float flySpeed = 3000f;
    public float stuckAngle;

    private bool m_isFlying;
    private Transform m_root;

    public void ThrowKnife()
    {
        m_root = transform.parent;
        m_isFlying = true;
    }

    void Update()
    {
        if (!m_isFlying)
        {
            return;
        }
        KnifeGameMgr mgr = KnifeGameMgr.Instance;
        Circle circle = mgr.circle;
        Vector3 toCentre = circle.transform.position - transform.position;
        float step = flySpeed * Time.deltaTime;
        if (toCentre.magnitude - step > circle.radius)
        {
            transform.position += toCentre.normalized * step;
            return;
        }
        transform.position = circle.transform.position - toCentre.normalized * circle.radius;
        m_isFlying = false;
        Vector3 local = circle.transform.InverseTransformPoint(transform.position);
        float angle = Mathf.Atan2(local.y, local.x) * Mathf.Rad2Deg;
        if (!circle.TryStick(this, angle))
        {
            mgr.StartCoroutine(mgr.GameFailed());
        }
        else if (circle.hitedKnife.Count >= circle.totalKnife)
        {
            mgr.GameSuccess();
        }
    }

    /// <summary>Leaves the circle for the root it was thrown from.</summary>
    public void Release()
    {
        m_isFlying = false;
        if (m_root != null)
        {
            transform.SetParent(m_root, true);
        }
    }
}

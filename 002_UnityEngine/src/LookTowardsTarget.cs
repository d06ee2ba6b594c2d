/*
 * Points m_TransformToRotate along the direction from this object's position to the target, using
 * the given up vector; does nothing if unset.
 */
using UnityEngine;

public class LookTowardsTarget : MonoBehaviour
{
    [SerializeField]private Transform m_TransformToRotate;

    public void LookAt(Vector3 target,Vector3 up)
    {
        if(m_TransformToRotate!=null)
        {
            Vector3 origin = transform.position;
            Quaternion lookRotation = Quaternion.LookRotation((target - origin).normalized,up);
            m_TransformToRotate.rotation = lookRotation;
        }
        
    }
}

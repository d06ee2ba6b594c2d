/*
 * Follows the AR camera each frame. It copies the camera's world pose onto trackTarget, then
 * copies trackTarget's local pose onto this object. This object thus takes the camera's pose
 * relative to trackTarget's parent.
 */
using UnityEngine;
using UnityEngine.AI;

public class PlayerAgentController : MonoBehaviour
{
    public Transform ARContentCamera;
    public Transform trackTarget;
    public Vector3 targetPos;
    public Vector3 nextPoint;

    void Start()
    {

    }

    void Update()
    {
        SetPlayerPos();
    }

    public void SetPlayerPos()
    {
        trackTarget.position = ARContentCamera.position;
        trackTarget.rotation = ARContentCamera.rotation;

        transform.localPosition = trackTarget.localPosition;
        transform.localRotation = trackTarget.localRotation;
    }

    public void BeginNavigation(Vector3 pos)
    {


    }

    public void StopNavigation()
    {

    }
}

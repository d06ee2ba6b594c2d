using System.Collections;
using UnityEngine;

/// <summary>
/// Floating text: Move lets it rise, then hides it so its pool can take it again.
/// </summary>
public class AutoHide : MonoBehaviour
{
    public float speed = 100f;
    public float lifeTime = 1f;

    public void Move()
    {
        StopAllCoroutines();
        StartCoroutine(Rise());
    }

    IEnumerator Rise()
    {
        float endTime = Time.time + lifeTime;
        while (Time.time < endTime)
        {
            transform.localPosition += Vector3.up * speed * Time.deltaTime;
            yield return null;
        }
        gameObject.SetActive(false);
    }
}

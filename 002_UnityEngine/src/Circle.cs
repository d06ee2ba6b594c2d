using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The turning target of the knife game: knives that reach it stick in it.
/// </summary>
public class Circle : MonoBehaviour
{
    public int totalKnife = 8;
    public List<Knife> hitedKnife = new List<Knife>();
    public float rotateSpeed = 90f;
    /// <summary>Distance from the centre at which a thrown knife reaches the circle.</summary>
    public float radius = 200f;
    /// <summary>Two knives closer than this angle on the circle hit each other.</summary>
    public float knifeAngle = 10f;

    void Update()
    {
        transform.Rotate(Vector3.forward, rotateSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Frees the knives stuck in the circle: each goes back under the root it was thrown from.
    /// </summary>
    public IEnumerator RelaseAllKnife()
    {
        foreach (Knife knife in GetComponentsInChildren<Knife>(true))
        {
            knife.Release();
        }
        yield return null;
    }

    /// <summary>
    /// A knife arrived at this angle (in the circle's own frame): false when a stuck knife is there.
    /// </summary>
    public bool TryStick(Knife knife, float angle)
    {
        foreach (Knife other in hitedKnife)
        {
            float delta = Mathf.Abs(((other.stuckAngle - angle) % 360f + 540f) % 360f - 180f);
            if (delta < knifeAngle)
            {
                return false;
            }
        }
        knife.stuckAngle = angle;
        knife.transform.SetParent(transform, true);
        hitedKnife.Add(knife);
        return true;
    }
}

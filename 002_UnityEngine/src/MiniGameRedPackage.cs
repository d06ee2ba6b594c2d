/*
 * A falling red package that carries a coupon id and a scene id. Init gives it a random tilt and
 * size and hides it after 3.5 seconds. Disabling it resets both ids to -1.
 */
using UnityEngine;
using System;
using System.Collections;

public class MiniGameRedPackage : MonoBehaviour
{
    public int couponId;
    public int sceneId;
    public int addTime;

    private void Awake()
    {

    }

    void Start()
    {
    }

    private void OnDisable()
    {
        couponId = -1;
        sceneId = -1;
        gameObject.SetActive(false);
    }
    void Update()
    {
    }

    public void Init(int _couponId, int _sceneId)
    {
        couponId = _couponId;
        sceneId = _sceneId;
        // The tilt is a multiple of 4 from -40 to 40 degrees, because the integer range excludes
        // 11.
        int randomRotation = UnityEngine.Random.Range(-10, 11);
        transform.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0, 0, randomRotation * 4);
        float randomScale = UnityEngine.Random.Range(0.4f, 0.75f);
        transform.localScale = Vector3.one * randomScale;
        StartCoroutine(Hide());
    }

    IEnumerator Hide()
    {
        yield return new WaitForSeconds(3.5f);
        gameObject.SetActive(false);
    }
}

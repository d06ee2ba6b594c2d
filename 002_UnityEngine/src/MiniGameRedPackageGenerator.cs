/*
 * Drops red packages from the top of the play area at a fixed interval and gives each one a coupon
 * id taken from a pool of slots. OnEnable fills the pool with one slot per interval of the game:
 * the first slots come from couponIdList and the rest are empty (-1). Play starts dropping and
 * Stop halts it. Spawn reuses inactive package objects before creating new ones under the package
 * root.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MiniGameRedPackageGenerator : MonoBehaviour
{
    public List<int> couponIdList = new List<int>();
    /// <summary>
    /// Holds the slots not yet dropped; each Shoot removes one at random.
    /// </summary>
    List<int> m_redPackageList = new List<int>();
    public List<MiniGameRedPackage> redPackageList = new List<MiniGameRedPackage>();
    public float moveSpeed = 400;
    [SerializeField]
    float moveScale = 1;
    [SerializeField]
    float randomScale = 1;
    [SerializeField]
    float intervalTime = 0.333f;

    private Transform m_RedPackageRoot;
    MiniGameRedPackage m_RedPackagePrefab;

    public int sceneId;
    RectTransform rect;
    Vector2 direct;
    float lastShootTime;

    [SerializeField]
    bool canMove;
    [SerializeField]
    bool canShoot;

    void Start()
    {
        rect = GetComponent<RectTransform>();
        direct = Vector2.up;
    }

    private void OnEnable()
    {
        // With a duration of 20 and an interval of 0.333, i runs from 0 to 60, giving 61 slots.
        // couponIdList must be set before this object is enabled, as GameBegin does before Run
        // activates it.
        for (int i = 0; i < MiniGameMgr.Instance.gameDuration / intervalTime; i++)
        {
            int couponId = -1;
            if (i < couponIdList.Count)
            {
                couponId = couponIdList[i];
            }

            m_redPackageList.Add(couponId);
        }
        Debug.Log(m_redPackageList.Count);
    }


    void Update()
    {
        if (canShoot) Shoot();
    }

    public void Init()
    {
        m_RedPackageRoot = transform.parent.Find("RedPackageRoot");
        m_RedPackagePrefab = transform.Find("RedPackagePrefab").gameObject.AddComponent<MiniGameRedPackage>();
    }

    void Move()
    {
        // Reverses direction at x = ±500 and picks a new target speed factor between 0.9 and 2.
        if (rect.anchoredPosition.x < -500)
        {
            direct = Vector2.right;
            randomScale = UnityEngine.Random.Range(0.9f, 2f);
        }
        else if (rect.anchoredPosition.x > 500)
        {
            direct = Vector2.left;
            randomScale = UnityEngine.Random.Range(0.9f, 2f);
        }
        // The speed factor eases toward the target instead of jumping to it.
        moveScale = Mathf.Lerp(moveScale, randomScale, Time.deltaTime);
        rect.anchoredPosition += direct * moveSpeed * moveScale * Time.deltaTime;
    }

    void Shoot()
    {
        // Drops at most one package per frame, and only once more than intervalTime has passed
        // since the last drop.
        if (lastShootTime + intervalTime < Time.time)
        {
            var mgr = Spawn();
            // The horizontal spread stays 100 units inside each half of the screen, and the
            // package starts 0.6 screen heights above the generator.
            float randomX = UnityEngine.Random.Range(-Screen.width * 0.5f + 100, Screen.width * 0.5f - 100);
            mgr.GetComponent<RectTransform>().anchoredPosition = rect.anchoredPosition + Vector2.right * randomX + Vector2.up * Screen.height * 0.6f;
            int randomVal = UnityEngine.Random.Range(0, 20);
            // Picking and removing a random slot spreads the real coupons across the round.
            int index = UnityEngine.Random.Range(0, m_redPackageList.Count);
            int couponId = m_redPackageList[index];
            m_redPackageList.RemoveAt(index);
            mgr.gameObject.SetActive(true);
            mgr.Init(couponId, sceneId);
            // The package then falls under physics at 1000 units per second.
            mgr.GetComponent<Rigidbody2D>().velocity = Vector2.down * 1000;
            lastShootTime = Time.time;
        }
    }

    public void Play()
    {
        canMove = true;
        canShoot = true;
        lastShootTime = Time.time;
    }

    public void Stop()
    {
        canMove = false;
        canShoot = false;
    }

    public MiniGameRedPackage Spawn()
    {
        MiniGameRedPackage redPackage = null;
        for (int i = 0; i < redPackageList.Count; i++)
        {
            if (redPackageList[i].gameObject.activeSelf == false)
            {
                redPackage = redPackageList[i];
                break;
            }
        }
        if (redPackage == null)
        {
            redPackage = Instantiate(m_RedPackagePrefab, m_RedPackageRoot);
            redPackageList.Add(redPackage);
        }
        return redPackage;
    }

    /// <summary>
    /// Clears what a round left: stops dropping, empties the slots and takes back every package.
    /// </summary>
    public void Reset()
    {
        Stop();
        m_redPackageList.Clear();
        foreach (MiniGameRedPackage redPackage in redPackageList)
        {
            UnSpawn(redPackage);
        }
    }

    public void UnSpawn(MiniGameRedPackage redPackage)
    {
        redPackage.gameObject.SetActive(false);
    }
}

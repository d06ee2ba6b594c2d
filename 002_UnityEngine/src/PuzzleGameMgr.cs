/*
 * Runs the puzzle mini-game, in which pieces are dragged to swap places until each sits in the
 * slot matching its sprite. GameInit assigns a random permutation of sprites and stores it as
 * m_result. ChangeItemPos, called when a PuzzleItem drag ends, swaps two pieces' positions and
 * itemIndex slots and then checks for completion. On a match it marks the activity game won,
 * claims coupons, and shows the success panel through GameEnd 0.75 s later. Reset puts every piece
 * back in the slot equal to its list index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PuzzleGameMgr : GameMgrBase
{
    public static PuzzleGameMgr Instance;
    public List<PuzzleItem> itemList;
    public Sprite[] sprites;
    public Text resultText;

    /// <summary>
    /// Concatenated sprite indices in list order; for sprites 2, 0, 1 it is "201".
    /// </summary>
    private string m_result = "";

    void Awake()
    {
        Instance = this;
    }

    public override void Start()
    {
        base.Start();
    }

    public override void GameBegin()
    {
        base.GameBegin();
        GameInit();
    }

    public override void GameEnd()
    {
        base.GameEnd();
        successEndPanel.SetActive(true);
    }

    public override void GameRePlay()
    {
        base.GameRePlay();
        Reset();
        GameInit();
    }

    public override void GameClose2()
    {
        base.GameClose2();
        Reset();
    }

    private void GameInit()
    {
        m_result = "";
        List<int> list = new List<int>();
        for (int i = 0; i < itemList.Count; i++)
        {
            list.Add(i);
        }
        for (int i = 0; i < itemList.Count; i++)
        {
            // Drawing from the shrinking list gives a permutation with no repeats; sprites must
            // hold at least itemList.Count entries.
            int index = Random.Range(0, list.Count);
            m_result += list[index].ToString();
            itemList[i].Init(i, sprites[list[index]], list[index]);
            list.RemoveAt(index);
        }
        Debug.Log("----" + m_result);

    }

    public override void Reset()
    {
        base.Reset();
        for (int i = 0; i < itemList.Count; i++)
        {
            // For each slot i, the item holding it is swapped into list position i, so afterwards
            // item i has itemIndex i and sits at slot i's position; this assumes the itemIndex
            // values are distinct.
            for (int j = 0; j < itemList.Count; j++)
            {
                if (itemList[j].itemIndex == i)
                {
                    Vector2 pos = itemList[i].rect.anchoredPosition;
                    int index = itemList[i].itemIndex;
                    itemList[i].rect.anchoredPosition = itemList[j].rect.anchoredPosition;
                    itemList[i].itemIndex = itemList[j].itemIndex;
                    itemList[j].rect.anchoredPosition = pos;
                    itemList[j].itemIndex = index;
                }
            }
        }
    }

    void Update()
    {

    }

    public void ChangeItemPos(PuzzleItem item1)
    {
        Vector2 pos1, pos2 = Vector2.zero;
        PuzzleItem item2 = null;
        // OrginalPos is the position saved when the drag began, not the drop point.
        pos1 = item1.OrginalPos;
        for (int i = 0; i < itemList.Count; i++)
        {
            if (item1 != itemList[i])
            {
                // Any other item within 125 units of the drop point becomes the swap partner, and
                // the last such item in the list wins. The MoveTo in the else branch is overridden
                // by the final MoveTo below, because MoveTo only stores a target.
                if ((itemList[i].rect.anchoredPosition - item1.rect.anchoredPosition).magnitude < 125)
                {
                    item2 = itemList[i];
                    pos2 = itemList[i].rect.anchoredPosition;
                }
                else
                {
                    item1.MoveTo(pos1);
                }
            }
        }
        if (item2 != null)
        {
            int index = item1.itemIndex;
            item1.itemIndex = item2.itemIndex;
            item2.itemIndex = index;
            item1.MoveTo(pos2);
            item2.MoveTo(pos1);
            item2.canvas.sortingOrder = 4;
        }
        else
        {
            item1.MoveTo(pos1);
        }
        // itemIndex values are already swapped, so the check does not wait for the pieces to
        // finish moving.
        CheckGameOver();
    }

    private void CheckGameOver()
    {
        string result = "";
        foreach (var item in itemList)
        {
            // itemIndex is the slot an item occupies, so the string matches m_result when item i
            // sits in slot spriteIndex i; with m_result "201", item 0 must be in slot 2.
            result += item.itemIndex.ToString();
        }
        Debug.Log(result);
        if (result == m_result)
        {
            Debug.Log("GameOver");
            if (ActivityMgr.Instance != null)
            {
                ActivityMgr.Instance.SetCurrentGameState();
            }
            Utility.Instance.GainCoupon(sceneId, couponIdList, (resultData) =>
            {
                for (int i = 0; i < resultData.gainResultList.Count; i++)
                {
                    if (resultData.gainResultList[i].gainResult == "success")
                    {
                        Debug.Log("领券成功：" + resultData.gainResultList[i].couponId);
                        if (GameMgr.Instance.couponDic.ContainsKey(resultData.gainResultList[i].couponId))
                        {
                            resultText.text = GameMgr.Instance.couponDic[resultData.gainResultList[i].couponId].couponName;
                        }
                        else
                        {
                            Utility.Instance.QueryCouponInfo(resultData.gainResultList[i].couponId, (coupon) =>
                            {
                                if (!GameMgr.Instance.couponDic.ContainsKey(coupon.couponId))
                                {
                                    GameMgr.Instance.couponDic.Add(coupon.couponId, coupon);
                                }
                                resultText.text = coupon.couponName;
                            });
                        }
                    }
                    else
                    {
                        Debug.Log("领券失败:" + resultData.gainResultList[i].couponId);
                        resultText.text = "";
                    }
                }
            });
            // Invoke looks the method up by name, so the override that shows the success panel
            // runs after 0.75 s.
            Invoke("GameEnd", 0.75f);
        }
    }
}

/*
 * On area entry this prop hands its coupons, scene id and game length to MiniGameMgr and asks
 * UIMgr to show the mini game. On exit it hides the mini game and deactivates itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class MiniGameController : PropControllerBase
{
    public float gameDuration;
    public bool gameSucceed;
    string postHeaderJson;

    List<bool> queryCouponStateList = new List<bool>();

    public override void Init()
    {
        base.Init();
        int count = couponList.Count;
        gameObject.SetActive(false);
    }


    #region 道具行为事件
    // 进入范围事件
    public override void EnterPropArea()
    {
        base.EnterPropArea();
        // The list reference is shared, not copied, so MiniGameMgr sees the same list object this
        // prop holds.
        MiniGameMgr.Instance.couponIdList = couponList;
        MiniGameMgr.Instance.sceneId = sceneId;
        MiniGameMgr.Instance.gameDuration = gameDuration;


        UIMgr.Instance.ShowMiniGame();
    }

    // 离开范围事件
    public override void ExitPropArea()
    {
        UIMgr.Instance.HideMiniGame();
        gameObject.SetActive(false);
    }
    #endregion
}

/*
 * Reuses the gain-coupon panel behaviour unchanged under a separate type.
 */
using UnityEngine;

public class UINoCouponTips : UIGainCouponTips
{

}

/*
 * Defines the serializable data shapes for requests, replies and scene content, plus the endpoint
 * and page paths. RequestBaseDTO pairs a Header with a typed request body such as
 * GainCouponRequest. ResultBaseDTO carries resultCode, errMsg, success and a typed resultData.
 * Scene data nests from SceneListByModel through SceneListItem to props, resources, coupons and
 * stores. Unity serializes public fields of System.Serializable classes by name, so renaming a
 * field changes the key it maps to.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


[System.Serializable]
public class AREntity
{
    public string pageName;
    public string url;
    public string hash;
    public string sharePageImage;
    public string msg;
    public int msgTime;
    //卡片数量
    public int pageNum;
    public string color;
    public string backgroundColor;
    public string num;
    //道具ID
    public string key;
    public string data;
    public double latitude;
    public double longitude;

    public string floor;

    public string name;
    public string title;
    public string type;
    //子view高度
    public int height;

    /// <summary>
    /// The initializer gives "2" to any instance created without this field being set; all other
    /// fields start at their type defaults.
    /// </summary>
    public string showBar = "2";
}

[System.Serializable]
public class BarHeight
{
    public int height;
}

[System.Serializable]
public class AvailableListItem
{
    public int couponId;
    public string couponName;
}

/// <summary>
/// startDate and endDate are strings that TicketController.ConvertToDateTime reads as 10-character
/// seconds or 13-character millisecond timestamps. TicketController shows couponName, subTitle1,
/// and discountValue followed by displayUnitName.
/// </summary>
[System.Serializable]
public class Coupon
{
    public int couponId;
    public string couponName;
    public string startDate;
    public int gainType;
    public string endDate;
    public int status;
    public string gainStartTime;
    public string gainEndTime;
    public string channels;
    public int reduceType;
    public int discountType;
    public int totalLimit;
    public int issueCount;
    public int displayIssueCount;
    public string description;
    public int discountValue;
    public string displayDiscountValue;
    public string displayUnitName;
    public int usageModel;
    public string subTitle1;
    public string isExclusive;
    public GainRuleDTO gainRuleDTO;
    public int achievePrice;
    public int maxDiscount;
    public string businessType;
}

/// <summary>
/// DimandController treats status 1 as available and any other value as unavailable.
/// </summary>
[System.Serializable]
public class CouponAvailable
{
    public int status;
    public string tips;
}

/// <summary>
/// CouponInfo uses int for couponId and the flag fields, whereas Couponlist below carries the same
/// keys with every value as a string.
/// </summary>
[System.Serializable]
public class CouponInfo
{
    public string btnDisplayValue;
    public int couponId;
    public string couponName;
    public string discountValue;
    public int displayStatus;
    public string displayUnit;
    public string displayValidity;
    public string endValidDate;
    public int gotQuantity;
    public int isAllowGain;
    public int isGained;
    public int isGoUse;
    public int relationId;
    public string startValidDate;
    public string subTitle;
    public string unit;
    public string useRule;
}

[System.Serializable]
public class Couponlist
{
    public string btnDisplayValue;
    public string couponId;
    public string couponName;
    public string discountValue;
    public string displayStatus;
    public string endValidDate;
    public string gotQuantity;
    public string isAllowGain;
    public string isGained;
    public string isGoUse;
    public string relationId;
    public string startValidDate;
    public string subTitle;
    public string unit;
    public string useRule;
}

/// <summary>
/// DimandController reads only the first entry of gainResultList, compares gainResult with the
/// exact string "success", and looks up its couponId in GameMgr's coupon dictionary.
/// </summary>
[System.Serializable]
public class GainCoupon
{
    public List<AvailableListItem> availableList;
    public List<GainResultListItem> gainResultList;
}

[System.Serializable]
public class GainResultListItem
{
    public int couponId;
    public string gainResult;
}

[System.Serializable]
public class GainRuleDTO
{
    public int userLimit;
    public string gainRuleDesc;
}

/// <summary>
/// Every header value is a string, timestamp included, unlike the numeric ids in the request
/// bodies.
/// </summary>
[System.Serializable]
public class Header
{
    public string appId;
    public string channelSource;
    public string clientIp;
    public string clientName;
    public string clientVersion;
    public string customerData;
    public string deviceId;
    public string deviceType;
    public string requestId;
    public string sign;
    public string timestamp;
    public string token;
    public string uid;
    public string version;
}

[System.Serializable]
public class HeaderRequestData
{
    public string hash;
    public Header value;
}

[System.Serializable]
public class IconItem
{
    public string resourceType;
    public string resourceUrl;
}

[System.Serializable]
public class ModelListByAirport
{
    public List<ModelListItem> modelList;
}

[System.Serializable]
public class ModelListItem
{
    public string airportCode;
    public string arDesc;
    public string arIcon;
    public string arTitle;
    public string baiduLocation;
    public string enabled;
    public string floor;
    public string modelCode;
    public int modelId;
    public string modelUrl;
    public string projectId;
}

[System.Serializable]
public class NativeEnvironmentDaga
{
    public string value;
    public string apiUrl;
}

/// <summary>
/// The icon, 3D and video lists use three separately named classes that share the same two fields,
/// resourceType and resourceUrl.
/// </summary>
[System.Serializable]
public class PropsItem
{
    public List<IconItem> iconList;
    public string mappingNo;
    public string propsDesc;
    public int propsId;
    public string propsName;
    public string propsType;
    public List<ThreeDItem> threeDList;
    public List<VideoItem> videoList;
}

[System.Serializable]
public class QueryStoreID
{
    public int storeId;
}

/// <summary>
/// Generic envelope with the header first and then the typed body; for example,
/// RequestBaseDTO&lt;GainCouponRequest&gt; carries a list of coupon ids and a sceneId.
/// </summary>
[System.Serializable]
public class RequestBaseDTO<TRequest>
{
    public Header header;
    public TRequest request;
}

/// <summary>
/// Takes a list of coupon ids for one scene, whereas QueryCouponAvailableRequest carries a single
/// couponId.
/// </summary>
[System.Serializable]
public class GainCouponRequest
{
    public List<int> couponIds;
    public int sceneId;
}

[System.Serializable]
public class QueryCouponAvailableRequest
{
    public int couponId;
    public int sceneId;
}

[System.Serializable]
public class QueryCouponInfoRequest
{
    public int couponId;
}

[System.Serializable]
public class QueryModelListByAirportRequest
{
    public string airportCode;
    public string floor;
}

[System.Serializable]
public class QuerySceneListByModelRequest
{
    public int modelId;
}

[System.Serializable]
public class QueryStoreIdRequest
{
    public string objectId;
}

[System.Serializable]
public class QueryStoreInfoRequest
{
    public int storeId;
}

/// <summary>
/// Carries full Coupon objects, the same type TicketController.Init takes, together with a Store
/// and a VipRoom.
/// </summary>
[System.Serializable]
public class ResourceItem
{
    public List<Coupon> couponList;
    public string resourceId;
    public string resourceType;
    public int sceneId;
    public int sceneResourceRelId;
    public Store store;
    public VipRoom vipRoom;
}

/// <summary>
/// resultData is typed by TResult; for example, ResultBaseDTO&lt;GainCoupon&gt; holds a GainCoupon
/// there.
/// </summary>
[System.Serializable]
public class ResultBaseDTO<TResult>
{
    public string resultCode;
    public string errMsg;
    public TResult resultData;
    public string requestId;
    public bool success;
}

/// <summary>
/// Position, angle and size are stored as separate float components for x, y and z rather than as
/// vectors.
/// </summary>
[System.Serializable]
public class SceneInfo
{
    public float angleX;
    public float angleY;
    public float angleZ;
    public int arSceneId;
    public float duration;
    public string jumpUrl;
    public string mappingNo;
    public int modelId;
    public int num;
    public string picture;
    public float positionX;
    public float positionY;
    public float positionZ;
    public int resourceCount;
    public string sceneDesc;
    public string sceneName;
    public string sceneType;
    public float sizeX;
    public float sizeY;
    public float sizeZ;
}

[System.Serializable]
public class SceneListByModel
{
    public List<SceneListItem> sceneList;
}

[System.Serializable]
public class SceneListItem
{
    public List<PropsItem> propsList;
    public List<ResourceItem> resourceList;
    public SceneInfo sceneInfo;
}

[System.Serializable]
public class Store
{
    public int id;
    public string imageUrl;
    public string objectId;
    public string storeEnName;
    public string storeName;
}

[System.Serializable]
public class StoreInfo
{
    public string address;
    public string bookingFlag;
    public List<Couponlist> couponList;
    public string faceImg;
    public string firstRecommend;
    public string mainCategory;
    public List<string> openTime;
    public string prepareTime;
    public string score;
    public string storeCategory;
    public string storeId;
    public string storeName;
    public string storeDesc;
    public List<Taglist> tagList;
}

/// <summary>
/// Taglist further down repeats these keys but stores sort as a string; StoreItem uses this class,
/// while StoreInfo uses Taglist.
/// </summary>
[System.Serializable]
public class TagListItem
{
    public string tagId;
    public string tagContent;
    public string tagType;
    public string tagValue;
    public string tagIconUrl;
    public int sort;
}

/// <summary>
/// A third form of the coupon keys, used by StoreItem, with int couponId and isGoUse and strings
/// elsewhere.
/// </summary>
[System.Serializable]
public class CouponItem
{
    public int couponId;
    public string relationId;
    public string discountValue;
    public string unit;
    public string couponName;
    public string subTitle;
    public string useRule;
    public string startValidDate;
    public string endValidDate;
    public string gotQuantity;
    public string isAllowGain;
    public string isGained;
    public int isGoUse;
    public string btnDisplayValue;
    public string displayStatus;
}

[System.Serializable]
public class StoreItem
{
    public string storeId;
    public string storeName;
    public string score;
    public string faceImg;
    public List<string> openTime;
    public string address;
    public string prepareTime;
    public string mainCategory;
    public string firstRecommend;
    public string storeCategory;
    public string bookingFlag;
    public List<TagListItem> tagList;
    public List<CouponItem> couponList;
}

[System.Serializable]
public class UserARMapData
{
    public int userid;
    public string airportCode;
    public string floor;
    public string modleCode;
    public int modelId;
    public string modelUrl;
    public int projectId;
}

//查询模型列表请求数据
[System.Serializable]
public class PostQueryModelListData
{
    /// <summary>
    /// Holds the same airportCode and floor pair as QueryModelListByAirportRequest.
    /// </summary>
    public string airportCode;
    public string floor;
}

// 查询场景列表请求数据
[System.Serializable]
public class PostQuerySceneListData
{
    public int modelId;
}

[System.Serializable]
public class PostQueryStoreInfoData
{
   public int storeId;
}

[System.Serializable]
public class PostQueryCouponInfoData
{
    public int couponId;
}

[System.Serializable]
public class PostGainCouponData
{
    /// <summary>
    /// Holds a single couponId, whereas GainCouponRequest carries a list of ids and a sceneId.
    /// </summary>
    public int couponId;
}

[System.Serializable]
public class Taglist
{
    public string sort;
    public string tagContent;
    public string tagIconUrl;
    public string tagId;
    public string tagType;
    public string tagValue;
}

[System.Serializable]
public class ThreeDItem
{
    public string resourceType;
    public string resourceUrl;
}

[System.Serializable]
public class VideoItem
{
    public string resourceType;
    public string resourceUrl;
}

[System.Serializable]
public class VipRoom
{
    public int vipRoomId;
    public string vipRoomName;
}

/// <summary>
/// The query paths are relative and begin with a slash. The store-card page paths end in an empty
/// storeId parameter, so a store id is appended to form a full link. Each page has a Test and a Pro
/// form, and the suffix tells which.
/// </summary>
public static class GalneDexConfig
{
    public static string gainCouponURL = "/ar/gainCoupon";
    public static string queryCouponAvailable = "/ar/queryCouponAvailable";
    public static string queryCouponInfoURL = "/ar/queryCouponInfo";
    public static string queryModelListByAirportURL = "/ar/queryModelListByAirport";
    public static string querySceneListByModelURL = "/ar/querySceneListByModel";
    public static string queryStoreIdURL = "/ar/queryStoreId";
    public static string queryStoreInfoURL = "/ar/queryStoreInfo";

	public static string webStorePath_Test = "http://test.static.tripportal.example/AR/portal-ar-web/index.html#/ar/storeCard?storeId=";
    public static string webStorePath_Pro = "https://static.tripportal.example/AR/portal-ar-web/index.html#/ar/storeCard?storeId=";

    public static string webVideoPath_Test = "http://test.static.tripportal.example/AR/portal-ar-web/index.html#/ar/arGuide";
    public static string webVideoPath_Pro = "https://static.tripportal.example/AR/portal-ar-web/index.html#/ar/arGuide";

    public static string PORT_17101 = "/wireless";
}

/*
 * Gathers the string keys that name AR launch parameters, VPS location and signing fields, and
 * resource identifiers. The members are public static but neither const nor readonly, so any code
 * can reassign one at runtime and every later reader sees the new value. The class only supplies
 * names; it reads and writes no parameter values itself.
 */
using UnityEngine;

public class ARConfigKey
{
    public static string AR_VALUE = "arValue";          /// AR的值
    public static string AR_KEY = "ar_key";          /// AR的key
    /// <summary>
    /// Sits beside AR_KEY so code can look a parameter up under both the snake_case key and the
    /// older camelCase spelling; OLD_AR_TYPE pairs with AR_TYPE the same way.
    /// </summary>
    public static string OLD_AR_KEY = "arKey";          /// AR的key 支持不符合规范的参数
    public static string AR_TYPE = "ar_type";           /// AR的类型
    public static string AR_PATH = "ar_path";           /// AR的路径
    public static string OLD_AR_TYPE = "arType";           /// AR的类型
    public static string AR_LAUNCH_MODE = "ar_launch_mode";    /// AR的标识
    public static string AR_ID = "ar_id";                      /// 资源包的唯一标识
    public static string AR_FROM = "ar_from";                  /// AR 来源
    public static string POI_ID = "poi_id";                    /// 点的唯一标识
    public static string AR_CASE_NAME = "case_name";            /// 上屏云海报场景名
    public static string PHONE_TYPE = "phonetype";             /// 手机机型
    public static string AR_NEED_LAST_PREVIEW = "ar_last_preview";       /// 是否需要恢复上次预览
    public static string EXTRA_INFO = "extra_info";             /// Json Object

    //VPS相关参数
    public static string AR_VPS_GPS_LAT = "lat";                    /// GPS纬度
    public static string AR_VPS_GPS_LNG = "lng";                    /// GPS经度
    public static string AR_VPS_TIMESTAMP = "timestamp";            /// 时间戳
    public static string AR_VPS_SIGN = "sign";                      /// 签名信息
    public static string AR_VPS_SESSION_ID = "session_id";          /// 会话ID
    public static string AR_VPS_SALT_FIGURE = "<VPS_SALT>";          /// 盐值

    public static string RESOURCE_DATA_ID = "resource_data_id";       /// 草图资源id
    public static string PROJECT_ID = "project_id";                       /// 项目id
    public static string AR_POI_ID_SALT_FIGURE = "<POI_ID_SALT>";          /// POI盐值

}

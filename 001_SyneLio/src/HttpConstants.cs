/*
 * Holds request parameter names and default values as mutable static fields, for code that builds
 * HTTP requests to use. Most fields are key strings, while the timeouts and the gyroscope flags
 * are integers. Because nothing is readonly, reassigning a field changes the key or value for
 * every later request.
 */
using UnityEngine;

public class HttpConstants
{
    /// <summary>
    /// Integer timeouts with a connect limit of 20000 and a read limit of 30000; their units depend
    /// on the code that consumes them.
    /// </summary>
    public static int HTTP_CONNECT_TIMEOUT = 20000;
    public static int HTTP_READ_TIMEOUT = 30000;
    public static string AIP_APP_ID = "aip_app_id";
    public static string IS_AIP = "is_aip";
    public static string TIMESTAMP = "timestamp";
    public static string SIGN = "sign";
    public static string AR_KEY = "ar_key";
    public static string SDK_TYPE = "sdk_type";
    public static string FUNCTION_TYPE = "function_type";
    public static string SDK_VERSION_CODE = "sdk_version_code";
    public static string SDK_VERSION_NAME = "sdk_version_name";
    public static string NETWORK_TYPE = "network_type";
    public static string HTTP_USER_ID = "user_id";
    public static string HTTP_AR_VALUE = "ar_value";
    public static string HTTP_GLES_VERSION = "gles_version";
    /// <summary>
    /// Two keys name the same field in different spellings, so a request can send both forms.
    /// </summary>
    public static string HTTP_OS_TYPE_OLD = "osType";
    public static string HTTP_OS_TYPE = "os_type";
    public static string HTTP_ENGINE_VERSION = "engine_version";
    /// <summary>
    /// Fixed value paired with the os_type key, whatever the platform the code runs on.
    /// </summary>
    public static string OS_TYPE_VALUE = "android";
    public static string HTTP_APP_ID = "app_id";
    public static string HTTP_DEVICE_ID = "device_id";
    public static string CUID = "cuid";
    public static string HTTP_SYSTEM_VERSION = "system_version";
    public static string OS_BRAND = "os_brand";
    public static string OS_MODEL = "os_model";
    public static string OS_VERSION = "os_version";
    public static string OS_VERSION_SDK = "os_version_sdk";
    public static string OS_VERSION_RELESE = "os_version_release";
    public static string OS_WIDTH_PIXELS = "os_width_pixels";
    public static string OS_HEIGHT_PIXELS = "os_height_pixels";
    public static string OS_SCALE_PDI = "os_scale_pdi";
    public static string OS_RAM_AVAIL_MEMORY = "os_ram_avail_memory";
    public static string OS_RAM_MEMEORY = "os_ram_memory";
    public static string OS_ROM_AVAIL_MEMORY = "os_rom_avail_memory";
    public static string OS_ROM_MEMORY = "os_rom_memory";
    public static string OS_ROM_SDCARD_AVAIL_MEMORY = "os_sdcard_avail_memory";
    public static string OS_SDCARD_MEMORY = "os_sdcard_memory";
    public static string OS_GPU_VENDOR = "os_gpu_vendor";
    public static string OS_GPU_RENDERER = "os_gpu_renderer";
    public static string OS_GPU_VERSION = "os_gpu_verion";
    public static string OS_CPU_NAME = "os_cpu_name";
    public static string OS_CPU_NUM_CORES = "os_cpu_num_cores";
    public static string OS_CPU_MIN_FREQ = "os_cpu_min_freq";
    public static string OS_CPU_MAX_FREQ = "os_cpu_max_freq";
    public static string OS_CPU_CUR_FREQ = "os_cpu_cur_freq";
    public static string OS_CPU_SUPPORTED_ABIS = "os_cpu_supported_abis";
    public static string OS_CPU_ABI = "os_cpu_abi";
    public static string OS_NATIVE_HEAPSIZE = "os_native_heapsize";
    public static string OS_NATIVE_SENSOR = "os_native_sensor";
    public static string OS_HAS_GYROSCOPE = "os_has_gyroscope";
    /// <summary>
    /// Integer values for the gyroscope key: 1 when present, 0 when absent.
    /// </summary>
    public static int OS_HAS_GYROSCOPE_VALUE = 1;
    public static int OS_NOT_HAS_GYROSCOPE_VALUE = 0;
}

/*
 * Stand-in for the native "vpasplugin" library of the positioning SDK (built with gcc into
 * libvpasplugin.so and loaded by Mono through DllImport). It does the work the SDK hands it on the
 * platforms this program runs as, in a plain format of its own instead of protobuf:
 *   - pb_encode: request + device data -> bytes (see the layout below), freed by the caller;
 *   - pb_decode_only_loc / pb_decode: a server reply -> status, poses, scale and frame id;
 *   - init_video / decode_video / release_decoder: frames of a raw NV12 file of 1280x720, FrameID
 *     counting up from 1 and -2 at the end of the file;
 *   - render_frame_only_loc / render_and_track_frame: the Android camera (a grey frame) and tracker;
 *     the tracker asks the registered callback to localise each frame and tracks the last reply;
 *   - resize_image / crop_image, session and user data setters, pause/resume.
 * Struct layouts follow GlobalDataBundles.
 *
 * Request:  "VPRQ" int32 frame_id, float64 timestamp, int32 width, height, channels,
 *           float32[9] intrinsics, float32[12] camera_pose, then session, phone_type, user_id,
 *           version as int32 length + bytes, then width*height*channels frame bytes.
 * Reply:    "VPRP" int32 located (1/0), int32 frame_id, float32 scale, float32[12] vps_pose,
 *           float32[12] tracker_pose.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define FRAME_W 1280
#define FRAME_H 720

typedef struct {
    int method_type, tracker_type, frame_id;
    double timestamp;
    float *camera_intrinsics, *camera_distort;
    int tracker_status;
    float *camera_pose, *imu;
    unsigned char *frame;
    int frame_width, frame_height, frame_channels;
    int *point_indices;
    float *points2d, *points3d;
    int request_correspondence;
} VPASRequestData;

typedef struct {
    const char *phone_type, *session, *user_id, *version;
    float *gps, *gravity_direction;
} DeviceData;

typedef struct { unsigned char *data; int length; } PbBuffer;

typedef struct {
    int vps_status;
    float *vps_pose, *tracker_pose;
    float scale;
    int frame_id;
} ParsedVPSPbData;

typedef struct {
    unsigned char *y, *uv, *preview, *algo;
    int frame_id;
} CameraFrameData;

typedef struct {
    unsigned char *y, *uv, *frame;
    float *pose;
    int track_status;
} VPASReturnData;

typedef struct {
    int num;
    float *pose;
    int *status;
    char *map_tag; int map_tag_size;
    char *building_id; int building_id_size;
    char *floor_id; int floor_id_size;
} VPASResultDataList;

typedef void (*track_callback)(const unsigned char *data, int track_id, int size);
typedef void (*log_callback)(const char *message, int size);

static track_callback callback;
static log_callback logger;
static char session_id[256], phone_type[256], user_id[256], version[256];
static int paused;

static float vps_pose[12], tracker_pose[12];
static float device_pose[12] = {1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0};
static float located_pose[12];
static int located, track_id, camera_frames;

static FILE *video;
static int video_frames;
static unsigned char frame_y[FRAME_W * FRAME_H], frame_uv[FRAME_W * FRAME_H / 2];

void release_decoder(void);

static void log_message(const char *text)
{
    if (logger) logger(text, (int)strlen(text));
}

static void put(unsigned char **p, const void *v, size_t n) { memcpy(*p, v, n); *p += n; }
static void put_i(unsigned char **p, int32_t v) { put(p, &v, 4); }
static void put_s(unsigned char **p, const char *s)
{
    int32_t n = s ? (int32_t)strlen(s) : 0;
    put_i(p, n);
    if (n) put(p, s, (size_t)n);
}
static size_t slen(const char *s) { return s ? strlen(s) : 0; }

static void copy_text(char *dst, const char *src, int length)
{
    if (length < 0 || length > 255) length = 255;
    memcpy(dst, src, (size_t)length);
    dst[length] = 0;
}

/* ---- encoding ------------------------------------------------------------------------------- */

static PbBuffer encode(int frame_id, double timestamp, int w, int h, int channels, const float *intrinsics,
                       const float *pose, const char *session, const char *phone, const char *user,
                       const char *ver, const unsigned char *frame)
{
    static const float no_intrinsics[9] = {0};
    size_t frame_bytes = frame ? (size_t)w * h * channels : 0;
    size_t size = 4 + 4 + 8 + 12 + 36 + 48 + 16 + slen(session) + slen(phone) + slen(user) + slen(ver) + frame_bytes;
    PbBuffer out;
    out.data = malloc(size);
    out.length = (int)size;
    unsigned char *p = out.data;
    put(&p, "VPRQ", 4);
    put_i(&p, frame_id);
    put(&p, &timestamp, 8);
    put_i(&p, w); put_i(&p, frame ? h : 0); put_i(&p, channels);
    put(&p, intrinsics ? intrinsics : no_intrinsics, 36);
    put(&p, pose, 48);
    put_s(&p, session); put_s(&p, phone); put_s(&p, user); put_s(&p, ver);
    if (frame_bytes) put(&p, frame, frame_bytes);
    return out;
}

PbBuffer pb_encode(VPASRequestData request, DeviceData device)
{
    static const float no_pose[12] = {0};
    return encode(request.frame_id, request.timestamp, request.frame_width, request.frame_height,
                  request.frame_channels, request.camera_intrinsics,
                  request.camera_pose ? request.camera_pose : no_pose, device.session, device.phone_type,
                  device.user_id, device.version, request.frame);
}

/* ---- decoding ------------------------------------------------------------------------------- */

static int decode(const unsigned char *buf, int size, int *is_located, int *frame_id, float *scale)
{
    if (!buf || size < 4 + 4 + 4 + 4 + 48 + 48 || memcmp(buf, "VPRP", 4) != 0) return 0;
    memcpy(is_located, buf + 4, 4);
    memcpy(frame_id, buf + 8, 4);
    memcpy(scale, buf + 12, 4);
    memcpy(vps_pose, buf + 16, 48);
    memcpy(tracker_pose, buf + 64, 48);
    return 1;
}

int pb_decode_only_loc(const unsigned char *buf, int size, ParsedVPSPbData *parsed)
{
    int is_located, frame_id;
    float scale;
    if (!decode(buf, size, &is_located, &frame_id, &scale)) return 0;
    parsed->vps_status = is_located != 0;
    parsed->vps_pose = vps_pose;
    parsed->tracker_pose = tracker_pose;
    parsed->scale = scale;
    parsed->frame_id = frame_id;
    return 1;
}

/* The tracker's reply to the request it sent for track_id: remembered for the next frame. */
VPASResultDataList pb_decode(const unsigned char *buf, int id, int size)
{
    static int status;
    VPASResultDataList list;
    int is_located = 0, frame_id;
    float scale;
    memset(&list, 0, sizeof list);
    if (id == track_id && decode(buf, size, &is_located, &frame_id, &scale)) {
        located = is_located;
        if (located) memcpy(located_pose, vps_pose, sizeof located_pose);
    } else if (id == track_id) {
        located = 0;
    }
    status = located ? 0 : 1;
    list.num = 1;
    list.pose = located_pose;
    list.status = &status;
    return list;
}

/* ---- session and user data ------------------------------------------------------------------ */

void set_session_id(const char *s, int n) { copy_text(session_id, s, n); }
void set_phone_type(const char *s, int n) { copy_text(phone_type, s, n); }
void set_user_id(const char *s, int n) { copy_text(user_id, s, n); }
void set_version(const char *s, int n) { copy_text(version, s, n); }
int register_function_callback(track_callback cb) { callback = cb; return cb != 0; }
void init_csharp_delegate(log_callback cb) { logger = cb; }
int pause_vpas_loc(void) { paused = 1; return 0; }
int resume_vpas_loc(void) { paused = 0; return 0; }
const char *get_version(void) { return "vpasplugin stand-in 1.0"; }

/* The device pose the stand-in tracker reports (twelve floats, as TrackFrame lays them out). */
void standin_set_device_pose(const float *pose) { memcpy(device_pose, pose, sizeof device_pose); }

/* Back to the state of a freshly loaded library. */
void standin_reset(void)
{
    callback = 0; logger = 0; paused = 0;
    session_id[0] = phone_type[0] = user_id[0] = version[0] = 0;
    located = track_id = camera_frames = 0;
    memset(located_pose, 0, sizeof located_pose);
    static const float identity[12] = {1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0};
    memcpy(device_pose, identity, sizeof device_pose);
    release_decoder();
}

/* ---- camera, tracker and video -------------------------------------------------------------- */

static void grey_frame(void)
{
    memset(frame_y, 128, sizeof frame_y);
    memset(frame_uv, 128, sizeof frame_uv);
}

CameraFrameData render_frame_only_loc(double timestamp)
{
    CameraFrameData f;
    (void)timestamp;
    grey_frame();
    f.y = frame_y; f.uv = frame_uv; f.preview = 0; f.algo = frame_y;
    f.frame_id = ++camera_frames;
    return f;
}

/*
 * One tracker frame: -2 while there is no session or no callback (no frame to track); else the
 * frame is sent through the callback for localisation (unless paused) and the status is 0 with
 * the located pose, or 1 when the last reply did not locate it.
 */
VPASReturnData render_and_track_frame(double timestamp)
{
    VPASReturnData r;
    grey_frame();
    r.y = frame_y; r.uv = frame_uv; r.frame = frame_y; r.pose = located_pose;
    if (!callback || session_id[0] == 0) {
        r.track_status = -2;
        return r;
    }
    if (!paused) {
        PbBuffer req = encode(++track_id, timestamp, FRAME_W, FRAME_H, 1, 0, device_pose, session_id,
                              phone_type, user_id, version, frame_y);
        callback(req.data, track_id, req.length);
        free(req.data);
    }
    r.track_status = located ? 0 : 1;
    return r;
}

int init_video(const char *path)
{
    char text[512];
    if (video) fclose(video);
    video = path ? fopen(path, "rb") : 0;
    video_frames = 0;
    snprintf(text, sizeof text, "init_video %s: %s", path ? path : "(null)", video ? "opened" : "not found");
    log_message(text);
    return video != 0;
}

CameraFrameData decode_video(void)
{
    CameraFrameData f;
    memset(&f, 0, sizeof f);
    if (!video) return f;
    if (fread(frame_y, 1, sizeof frame_y, video) != sizeof frame_y ||
        fread(frame_uv, 1, sizeof frame_uv, video) != sizeof frame_uv) {
        f.frame_id = -2;
        return f;
    }
    f.y = frame_y; f.uv = frame_uv; f.preview = 0; f.algo = frame_y;
    f.frame_id = ++video_frames;
    return f;
}

void release_decoder(void)
{
    if (video) fclose(video);
    video = 0;
}

/* ---- images --------------------------------------------------------------------------------- */

unsigned char *resize_image(const unsigned char *src, int w, int h, int dw, int dh)
{
    unsigned char *dst = malloc((size_t)dw * dh);
    for (int y = 0; y < dh; y++)
        for (int x = 0; x < dw; x++)
            dst[y * dw + x] = src[(y * h / dh) * w + x * w / dw];
    return dst;
}

/* The centre dw x dh of the source. */
unsigned char *crop_image(const unsigned char *src, int w, int h, int dw, int dh)
{
    unsigned char *dst = malloc((size_t)dw * dh);
    int ox = (w - dw) / 2, oy = (h - dh) / 2;
    for (int y = 0; y < dh; y++) memcpy(dst + (size_t)y * dw, src + (size_t)(y + oy) * w + ox, (size_t)dw);
    return dst;
}

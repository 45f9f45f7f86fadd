/*
 * Stand-in for the camera SDK's native library "lucamapi" and the USB camera behind it, for
 * 025_Quabevel (Quabevel.USB.LucamNative). It simulates ONE colour camera (Bayer RGGB sensor,
 * 640x480, 12 bit) and exports only entry points that Quabevel.USB.api calls:
 *   enumerate/open/close/reset, version and id, last error (global and per camera);
 *   format (ROI, subsampling, pixel format PF_8/PF_16) and frame rate (snapped to the rate list);
 *   properties with value, range, default and flags (read-only ones refuse writes, values out of
 *   range are refused with ParameterNotWithinBoundaries);
 *   snapshots and video frames rendered from a moving synthetic pattern with the set exposure and
 *   gains, a streaming thread calling the streaming callbacks, TakeVideo/TakeVideoEx;
 *   conversion of raw frames to RGB24 (B,G,R byte order) and Greyscale8, saving .bmp files;
 *   one-shot auto exposure and auto white balance (need a running stream);
 *   display windows and property pages: there is no window on Linux, so these are no-ops.
 * Built by 025_Quabevel/Quabevel.csproj with gcc as liblucamapi.so.
 */
#define _GNU_SOURCE
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

typedef int BOOL;
#define TRUE 1
#define FALSE 0

/* LucamError codes (LucamNative.LucamError) */
enum {
    NoError = 0x00, SubsamplingZero = 0x04, PixelFormatNotSupported = 0x08, InvalidFrameFormat = 0x09,
    NotRunning = 0x0e, CameraNotFound = 0x12, Timeout = 0x13, PropertyUnsupported = 0x15,
    PropertyAccessFailed = 0x16, NoMoreCallbacks = 0x1b, InvalidParameter = 0x1d, NoSuchConversion = 0x1f,
    ParameterNotWithinBoundaries = 0x20, BadFileIo = 0x21, InvalidTarget = 0x2d, FrameTooDark = 0x2e,
    UnknownFileType = 0x3e, FrameTooBright = 0x42, CameraAlreadyOpened = 0x5d
};
enum { PF_8 = 0, PF_16 = 1, PF_24 = 2 };
enum { STOP_STREAMING = 0, START_STREAMING = 1, START_DISPLAY = 2, PAUSE_STREAM = 3, START_GDISTREAM = 5, START_RGBSTREAM = 6 };
enum {
    EXPOSURE = 20, GAIN = 40, GAIN_RED = 41, GAIN_BLUE = 42, GAIN_GREEN1 = 43, GAIN_GREEN2 = 44,
    DEMOSAICING_METHOD = 64, CORRECTION_MATRIX = 65, COLOR_FORMAT = 80, MAX_WIDTH = 81, MAX_HEIGHT = 82,
    AUTO_EXP_TARGET = 103
};
#define F_USE 0x80000000u
#define F_AUTO 0x40000000u
#define F_READONLY 0x00010000u

#define SENSOR_W 640
#define SENSOR_H 480
#define MAX_CALLBACKS 8

typedef struct { int32_t fw, fpga, api, driver; uint32_t serial; int32_t cameraId; } LucamVersion;
typedef struct { int32_t x, y, width, height; uint32_t pf; int16_t subX; uint16_t flagsX; int16_t subY; uint16_t flagsY; } FrameFormat;
typedef struct {
    float exposure, gain, gainRed, gainBlue, gainGrn1, gainGrn2; uint32_t strobeFlags; float strobeDelay;
    int32_t useHwTrigger; float timeout; FrameFormat format; int32_t shutterType; float exposureDelay;
    int32_t bufferLastFrame; int32_t reserved2; float flReserved1, flReserved2;
} Snapshot;
typedef struct { int32_t size, width, height; uint32_t pf; int32_t imageSize; int32_t reserved[8]; } ImageFormat;
typedef struct { int32_t demosaicMethod, correctionMatrix; } Conversion;
typedef struct { uint32_t id; float value, min, max, def; uint32_t flags, caps; } Property;
typedef void (*StreamingCallback)(void *context, void *data, int n);

static const Property defaultProperties[] = {
    { EXPOSURE, 10, 0.05f, 1000, 10, 0, F_AUTO },          /* ms; AUTO = continuous auto exposure */
    { GAIN, 1, 1, 16, 1, 0, 0 },
    { GAIN_RED, 1, 0.25f, 8, 1, 0, 0 },
    { GAIN_BLUE, 1, 0.25f, 8, 1, 0, 0 },
    { GAIN_GREEN1, 1, 0.25f, 8, 1, 0, 0 },
    { GAIN_GREEN2, 1, 0.25f, 8, 1, 0, 0 },
    { DEMOSAICING_METHOD, 2, 0, 8, 2, 0, 0 },
    { CORRECTION_MATRIX, 2, 0, 15, 2, 0, 0 },
    { COLOR_FORMAT, 8, 8, 8, 8, F_USE, F_READONLY },         /* BAYER_RGGB, 16-bit data little endian */
    { MAX_WIDTH, SENSOR_W, SENSOR_W, SENSOR_W, SENSOR_W, 0, F_READONLY },
    { MAX_HEIGHT, SENSOR_H, SENSOR_H, SENSOR_H, SENSOR_H, 0, F_READONLY },
    { AUTO_EXP_TARGET, 128, 0, 255, 128, 0, 0 },
};
#define NPROPS ((int)(sizeof(defaultProperties) / sizeof(defaultProperties[0])))
static const float frameRates[] = { 3.75f, 7.5f, 15, 30, 60 };
#define NRATES ((int)(sizeof(frameRates) / sizeof(frameRates[0])))

typedef struct {
    int open, error;
    FrameFormat format;
    float frameRate;
    Property props[NPROPS];
    int mode, threadRunning;
    pthread_t thread;
    StreamingCallback callbacks[MAX_CALLBACKS];
    void *contexts[MAX_CALLBACKS];
    uint8_t *frame;
    int frameBytes;
    uint64_t frameSeq;
    uint32_t frameNo;
} Camera;

static Camera cam;
static int lastError;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_mutex_t callbackLock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;

static BOOL fail(int e)
{
    lastError = e;
    if (cam.open) cam.error = e;
    return FALSE;
}

/* A valid handle is the open camera; takes the lock on success. */
static Camera *enter(void *h)
{
    pthread_mutex_lock(&lock);
    if (h != &cam || !cam.open) {
        lastError = InvalidParameter;
        pthread_mutex_unlock(&lock);
        return NULL;
    }
    return &cam;
}
static BOOL leave(BOOL r) { pthread_mutex_unlock(&lock); return r; }

static Property *findProperty(Camera *c, uint32_t id)
{
    for (int i = 0; i < NPROPS; i++)
        if (c->props[i].id == id) return &c->props[i];
    return NULL;
}
static float prop(Camera *c, uint32_t id) { return findProperty(c, id)->value; }

static int bytesPerPixel(uint32_t pf) { return pf == PF_16 ? 2 : 1; }
static int frameSize(const FrameFormat *f) { return f->width * f->height * bytesPerPixel(f->pf); }

static int checkFormat(const FrameFormat *f)
{
    if (f->pf != PF_8 && f->pf != PF_16) return PixelFormatNotSupported;
    if (f->subX == 0 || f->subY == 0) return SubsamplingZero;
    for (int i = 0; i < 2; i++) {
        int s = i ? f->subY : f->subX;
        if (s != 1 && s != 2 && s != 4 && s != 8) return InvalidFrameFormat;
    }
    if (f->x < 0 || f->y < 0 || (f->x & 1) || (f->y & 1) || f->width < 2 || f->height < 2 ||
        f->x + f->width * f->subX > SENSOR_W || f->y + f->height * f->subY > SENSOR_H)
        return InvalidFrameFormat;
    return NoError;
}

static void resetCamera(Camera *c)
{
    FrameFormat f = { 0, 0, SENSOR_W, SENSOR_H, PF_8, 1, 0, 1, 0 };
    c->format = f;
    c->frameRate = 15;
    memcpy(c->props, defaultProperties, sizeof(defaultProperties));
}

/*
 * The scene: a grey diagonal ramp with bright vertical bars (16 of every 64 columns) that move 4
 * pixels per frame, lit with a reddish cast (red 1.3, blue 0.7 of green), seen through a Bayer
 * RGGB mosaic. Level = scene * exposure/10ms * gains,
 * full scale at 1.0; PF_8 holds 8 bits, PF_16 holds 12 bits in the top bits (LSB 4).
 */
static void render(const FrameFormat *f, float exposure, float gain, const float channelGain[4], uint32_t frameNo, void *dst)
{
    static const double cast[4] = { 1.3, 1.0, 1.0, 0.7 };
    for (int y = 0; y < f->height; y++)
        for (int x = 0; x < f->width; x++) {
            int sx = f->x + x * f->subX, sy = f->y + y * f->subY, ch = (y & 1) * 2 + (x & 1);
            double scene = 0.2 + 0.6 * (sx + sy) / (SENSOR_W + SENSOR_H) + (((sx + 4 * frameNo) & 63) < 16 ? 0.2 : 0);
            double v = scene * cast[ch] * 0.8 * exposure / 10.0 * gain * channelGain[ch];
            if (v > 1) v = 1;
            if (f->pf == PF_16) ((uint16_t *)dst)[y * f->width + x] = (uint16_t)((int)(v * 4095 + 0.5) << 4);
            else ((uint8_t *)dst)[y * f->width + x] = (uint8_t)(v * 255 + 0.5);
        }
}

static void renderVideo(Camera *c, const FrameFormat *f, void *dst)
{
    float g[4] = { prop(c, GAIN_RED), prop(c, GAIN_GREEN1), prop(c, GAIN_GREEN2), prop(c, GAIN_BLUE) };
    render(f, prop(c, EXPOSURE), prop(c, GAIN), g, c->frameNo, dst);
}

static int sample8(const void *src, uint32_t pf, int i)
{
    return pf == PF_16 ? ((const uint16_t *)src)[i] >> 8 : ((const uint8_t *)src)[i];
}

/* Mean 8-bit level of each Bayer channel (R, G1, G2, B) inside a region of a raw frame. */
static void channelMeans(const FrameFormat *f, const void *raw, int x0, int y0, int w, int h, double mean[4])
{
    double sum[4] = { 0 }; int n[4] = { 0 };
    for (int y = y0; y < y0 + h; y++)
        for (int x = x0; x < x0 + w; x++) {
            int ch = (y & 1) * 2 + (x & 1);
            sum[ch] += sample8(raw, f->pf, y * f->width + x);
            n[ch]++;
        }
    for (int i = 0; i < 4; i++) mean[i] = n[i] ? sum[i] / n[i] : 0;
}

static float clampProp(Property *p, double v) { return (float)(v < p->min ? p->min : v > p->max ? p->max : v); }

/* One auto exposure step toward target (8-bit mean); returns the mean measured before the step. */
static double exposeStep(Camera *c, void *buf, int x, int y, int w, int h, double target)
{
    double m[4];
    renderVideo(c, &c->format, buf);
    channelMeans(&c->format, buf, x, y, w, h, m);
    double mean = (m[0] + m[1] + m[2] + m[3]) / 4;
    Property *e = findProperty(c, EXPOSURE);
    e->value = clampProp(e, mean > 0 ? e->value * target / mean : e->max);
    return mean;
}

static BOOL regionInFrame(Camera *c, int x, int y, int w, int h)
{
    return x >= 0 && y >= 0 && w > 0 && h > 0 && x + w <= c->format.width && y + h <= c->format.height;
}

static int streaming(Camera *c) { return c->threadRunning && c->mode != PAUSE_STREAM; }

static void *streamThread(void *arg)
{
    Camera *c = arg;
    pthread_mutex_lock(&lock);
    while (c->mode != STOP_STREAMING) {
        if (c->mode != PAUSE_STREAM) {
            int n = frameSize(&c->format);
            if (n != c->frameBytes) { c->frame = realloc(c->frame, n); c->frameBytes = n; }
            if (findProperty(c, EXPOSURE)->flags & F_AUTO)
                exposeStep(c, c->frame, 0, 0, c->format.width, c->format.height, prop(c, AUTO_EXP_TARGET));
            renderVideo(c, &c->format, c->frame);
            c->frameNo++;
            c->frameSeq++;
            pthread_cond_broadcast(&changed);
            pthread_mutex_unlock(&lock);
            /* Callbacks run without the camera lock, so they may call the API. Only this thread
               writes the frame buffer, so it stays valid while they read it. */
            pthread_mutex_lock(&callbackLock);
            for (int i = 0; i < MAX_CALLBACKS; i++)
                if (c->callbacks[i]) c->callbacks[i](c->contexts[i], c->frame, n);
            pthread_mutex_unlock(&callbackLock);
            pthread_mutex_lock(&lock);
        }
        struct timespec t;
        clock_gettime(CLOCK_REALTIME, &t);
        long long ns = t.tv_nsec + (long long)(1e9 / c->frameRate);
        t.tv_sec += ns / 1000000000; t.tv_nsec = ns % 1000000000;
        uint64_t seq = c->frameSeq;
        int mode = c->mode;
        while (c->mode == mode && c->frameSeq == seq && pthread_cond_timedwait(&changed, &lock, &t) == 0) { }
    }
    pthread_mutex_unlock(&lock);
    return NULL;
}

/* Waits (lock held) for the next streamed frame; FALSE on timeout or when streaming stops. */
static BOOL waitFrame(Camera *c, int timeoutMs)
{
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    long long ns = t.tv_nsec + timeoutMs * 1000000LL;
    t.tv_sec += ns / 1000000000; t.tv_nsec = ns % 1000000000;
    uint64_t seq = c->frameSeq;
    while (c->frameSeq == seq)
        if (!streaming(c) || pthread_cond_timedwait(&changed, &lock, &t) != 0)
            return fail(streaming(c) ? Timeout : NotRunning);
    return TRUE;
}

/* ---- enumeration, open, version, errors ---- */

int LucamNumCameras(void) { return 1; }

int LucamEnumCameras(LucamVersion *v, int count)
{
    LucamVersion one = { 0x0213, 0x0105, 0x06000100, 0x06000100, 20135001u, 0x49A };
    if (v && count > 0) v[0] = one;
    return 1;
}

void *LucamCameraOpen(int n)
{
    pthread_mutex_lock(&lock);
    void *h = NULL;
    if (n != 1) lastError = CameraNotFound;
    else if (cam.open) lastError = CameraAlreadyOpened;
    else {
        resetCamera(&cam);
        cam.open = 1;
        cam.error = NoError;
        h = &cam;
    }
    pthread_mutex_unlock(&lock);
    return h;
}

BOOL LucamStreamVideoControl(void *h, uint32_t mode, void *hWnd);

BOOL LucamCameraClose(void *h)
{
    if (!enter(h)) return FALSE;
    pthread_mutex_unlock(&lock);
    LucamStreamVideoControl(h, STOP_STREAMING, NULL);
    pthread_mutex_lock(&lock);
    memset(cam.callbacks, 0, sizeof(cam.callbacks));
    free(cam.frame);
    cam.frame = NULL;
    cam.frameBytes = 0;
    cam.open = 0;
    return leave(TRUE);
}

BOOL LucamCameraReset(void *h)
{
    Camera *c = enter(h);
    if (!c) return FALSE;
    resetCamera(c);
    return leave(TRUE);
}

BOOL LucamQueryVersion(void *h, LucamVersion *v)
{
    if (!enter(h)) return FALSE;
    LucamEnumCameras(v, 1);
    return leave(TRUE);
}

BOOL LucamGetCameraId(void *h, int32_t *id)
{
    LucamVersion v;
    if (!LucamQueryVersion(h, &v)) return FALSE;
    *id = v.cameraId;
    return TRUE;
}

int LucamGetLastError(void) { return lastError; }

int LucamGetLastErrorForCamera(void *h)
{
    return (h == &cam && cam.open) ? cam.error : lastError;
}

/* ---- format and frame rate ---- */

BOOL LucamGetFormat(void *h, FrameFormat *f, float *rate)
{
    Camera *c = enter(h);
    if (!c) return FALSE;
    *f = c->format;
    *rate = c->frameRate;
    return leave(TRUE);
}

BOOL LucamSetFormat(void *h, const FrameFormat *f, float rate)
{
    Camera *c = enter(h);
    if (!c) return FALSE;
    int e = checkFormat(f);
    if (e) return leave(fail(e));
    c->format = *f;
    /* The sensor runs only at the listed rates: the closest one is taken. */
    float best = frameRates[0];
    for (int i = 1; i < NRATES; i++)
        if (fabsf(frameRates[i] - rate) < fabsf(best - rate)) best = frameRates[i];
    c->frameRate = best;
    return leave(TRUE);
}

int LucamEnumAvailableFrameRates(void *h, int count, float *rates)
{
    if (!enter(h)) return 0;
    for (int i = 0; rates && i < count && i < NRATES; i++) rates[i] = frameRates[i];
    return leave(NRATES);
}

BOOL LucamGetTruePixelDepth(void *h, int32_t *bits)
{
    Camera *c = enter(h);
    if (!c) return FALSE;
    *bits = c->format.pf == PF_16 ? 12 : 8;
    return leave(TRUE);
}

BOOL LucamGetVideoImageFormat(void *h, ImageFormat *f)
{
    Camera *c = enter(h);
    if (!c) return FALSE;
    f->width = c->format.width;
    f->height = c->format.height;
    f->pf = c->format.pf;
    f->imageSize = frameSize(&c->format);
    return leave(TRUE);
}

/* ---- properties ---- */

BOOL LucamGetProperty(void *h, uint32_t id, float *value, uint32_t *flags)
{
    Camera *c = enter(h);
    if (!c) return FALSE;
    Property *p = findProperty(c, id);
    if (!p) return leave(fail(PropertyUnsupported));
    *value = p->value;
    *flags = p->flags;
    return leave(TRUE);
}

BOOL LucamSetProperty(void *h, uint32_t id, float value, uint32_t flags)
{
    Camera *c = enter(h);
    if (!c) return FALSE;
    Property *p = findProperty(c, id);
    if (!p) return leave(fail(PropertyUnsupported));
    if (p->caps & F_READONLY) return leave(fail(PropertyAccessFailed));
    if (flags & ~p->caps) return leave(fail(InvalidParameter));
    if (!(value >= p->min && value <= p->max)) return leave(fail(ParameterNotWithinBoundaries));
    p->value = value;
    p->flags = flags;
    return leave(TRUE);
}

BOOL LucamPropertyRange(void *h, uint32_t id, float *min, float *max, float *def, uint32_t *flags)
{
    Camera *c = enter(h);
    if (!c) return FALSE;
    Property *p = findProperty(c, id);
    if (!p) return leave(fail(PropertyUnsupported));
    *min = p->min; *max = p->max; *def = p->def; *flags = p->caps;
    return leave(TRUE);
}

/* ---- capture ---- */

BOOL LucamTakeSnapshot(void *h, const Snapshot *s, void *data)
{
    Camera *c = enter(h);
    if (!c) return FALSE;
    int e = checkFormat(&s->format);
    if (e) return leave(fail(e));
    if (!data || s->exposure <= 0 || s->gain <= 0) return leave(fail(InvalidParameter));
    if (s->timeout < s->exposure) return leave(fail(Timeout));  /* the frame cannot arrive in time */
    float g[4] = { s->gainRed, s->gainGrn1, s->gainGrn2, s->gainBlue };
    render(&s->format, s->exposure, s->gain, g, c->frameNo++, data);
    return leave(TRUE);
}

BOOL LucamStreamVideoControl(void *h, uint32_t mode, void *hWnd)
{
    Camera *c = enter(h);
    if (!c) return FALSE;
    (void)hWnd; /* START_DISPLAY streams without a window: there is no display on Linux */
    if (mode == STOP_STREAMING) {
        int running = c->threadRunning;
        c->mode = STOP_STREAMING;
        c->threadRunning = 0;
        pthread_cond_broadcast(&changed);
        pthread_mutex_unlock(&lock);
        if (running) pthread_join(c->thread, NULL);
        return TRUE;
    }
    if (mode == PAUSE_STREAM) {
        if (!c->threadRunning) return leave(fail(NotRunning));
    } else if (mode != START_STREAMING && mode != START_DISPLAY && mode != START_GDISTREAM && mode != START_RGBSTREAM)
        return leave(fail(InvalidParameter));
    c->mode = mode;
    pthread_cond_broadcast(&changed);
    if (!c->threadRunning) {
        c->threadRunning = 1;
        pthread_create(&c->thread, NULL, streamThread, c);
    }
    return leave(TRUE);
}

uint32_t LucamGetStreamState(void *h, BOOL still)
{
    Camera *c = enter(h);
    if (!c) return STOP_STREAMING;
    uint32_t m = (still || !c->threadRunning) ? STOP_STREAMING : c->mode;
    pthread_mutex_unlock(&lock);
    return m;
}

BOOL LucamTakeVideo(void *h, int n, void *buffer)
{
    Camera *c = enter(h);
    if (!c) return FALSE;
    for (int i = 0; i < n; i++) {
        if (!waitFrame(c, 2000 + (int)(1000 / c->frameRate))) return leave(FALSE);
        if (buffer) memcpy((uint8_t *)buffer + (size_t)i * c->frameBytes, c->frame, c->frameBytes);
    }
    return leave(TRUE);
}

BOOL LucamTakeVideoEx(void *h, void *buffer, int32_t *size, int timeout)
{
    Camera *c = enter(h);
    if (!c) return FALSE;
    if (!buffer || *size < frameSize(&c->format)) return leave(fail(InvalidParameter));
    if (!waitFrame(c, timeout)) return leave(FALSE);
    memcpy(buffer, c->frame, c->frameBytes);
    *size = c->frameBytes;
    return leave(TRUE);
}

int LucamAddStreamingCallback(void *h, StreamingCallback cb, void *context)
{
    Camera *c = enter(h);
    if (!c) return -1;
    pthread_mutex_unlock(&lock);
    pthread_mutex_lock(&callbackLock);
    int id = -1;
    for (int i = 0; i < MAX_CALLBACKS && id < 0; i++)
        if (!c->callbacks[i]) { c->callbacks[i] = cb; c->contexts[i] = context; id = i; }
    pthread_mutex_unlock(&callbackLock);
    if (id < 0) fail(NoMoreCallbacks);
    return id;
}

BOOL LucamRemoveStreamingCallback(void *h, int id)
{
    Camera *c = enter(h);
    if (!c) return FALSE;
    if (id < 0 || id >= MAX_CALLBACKS || !c->callbacks[id]) return leave(fail(InvalidParameter));
    pthread_mutex_unlock(&lock);
    /* Waits for a callback in progress, so the caller may free it once this returns. */
    pthread_mutex_lock(&callbackLock);
    c->callbacks[id] = NULL;
    pthread_mutex_unlock(&callbackLock);
    return TRUE;
}

/* ---- auto functions (work on the video stream) ---- */

BOOL LucamOneShotAutoExposure(void *h, int target, int x, int y, int w, int hgt)
{
    Camera *c = enter(h);
    if (!c) return FALSE;
    if (!streaming(c)) return leave(fail(NotRunning));
    if (target < 0 || target > 255) return leave(fail(InvalidTarget));
    if (!regionInFrame(c, x, y, w, hgt)) return leave(fail(InvalidParameter));
    uint8_t *buf = malloc(frameSize(&c->format));
    for (int i = 0; i < 10 && fabs(exposeStep(c, buf, x, y, w, hgt, target) - target) > 1; i++) { }
    free(buf);
    return leave(TRUE);
}

BOOL LucamOneShotAutoWhiteBalance(void *h, int x, int y, int w, int hgt)
{
    Camera *c = enter(h);
    if (!c) return FALSE;
    if (!streaming(c)) return leave(fail(NotRunning));
    if (!regionInFrame(c, x, y, w, hgt)) return leave(fail(InvalidParameter));
    uint8_t *buf = malloc(frameSize(&c->format));
    int e = NoError;
    /* Grey world: red and blue gains are scaled until their means match green. Repeated because
       clipped pixels make one step fall short. */
    for (int i = 0; i < 4 && !e; i++) {
        double m[4];
        renderVideo(c, &c->format, buf);
        channelMeans(&c->format, buf, x, y, w, hgt, m);
        double g = (m[1] + m[2]) / 2;
        if (g < 8 || m[0] < 1 || m[3] < 1) e = FrameTooDark;
        else if (g > 250) e = FrameTooBright;
        else {
            Property *r = findProperty(c, GAIN_RED), *b = findProperty(c, GAIN_BLUE);
            r->value = clampProp(r, r->value * g / m[0]);
            b->value = clampProp(b, b->value * g / m[3]);
        }
    }
    free(buf);
    return leave(e ? fail(e) : TRUE);
}

/* ---- conversion and saving ---- */

/* Demosaics a raw RGGB frame per 2x2 cell into 8-bit R, G, B. */
static BOOL convert(void *h, uint8_t *dst, const void *src, int w, int hgt, uint32_t pf, int rgb)
{
    if (!enter(h)) return FALSE;
    if (!dst || !src || w < 2 || hgt < 2) return leave(fail(InvalidParameter));
    if (pf != PF_8 && pf != PF_16) return leave(fail(NoSuchConversion));
    for (int y = 0; y < hgt; y++)
        for (int x = 0; x < w; x++) {
            int cx = (x & ~1) + 1 < w ? (x & ~1) : x - 1, cy = (y & ~1) + 1 < hgt ? (y & ~1) : y - 1;
            int i = cy * w + cx;
            int r = sample8(src, pf, i), b = sample8(src, pf, i + w + 1);
            int g = (sample8(src, pf, i + 1) + sample8(src, pf, i + w)) / 2;
            if (rgb) { uint8_t *p = dst + 3 * (y * w + x); p[0] = b; p[1] = g; p[2] = r; }
            else dst[y * w + x] = (uint8_t)((77 * r + 150 * g + 29 * b) >> 8);
        }
    return leave(TRUE);
}

BOOL LucamConvertFrameToRgb24(void *h, uint8_t *dst, const void *src, int w, int hgt, uint32_t pf, const Conversion *p)
{
    (void)p;
    return convert(h, dst, src, w, hgt, pf, 1);
}

BOOL LucamConvertFrameToGreyscale8(void *h, uint8_t *dst, const void *src, int w, int hgt, uint32_t pf, const Conversion *p)
{
    (void)p;
    return convert(h, dst, src, w, hgt, pf, 0);
}

static void put32(uint8_t *p, uint32_t v) { p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24; }

/* Writes a .bmp: PF_24 (B,G,R) as 24 bit, PF_8/PF_16 as 8-bit greyscale. */
static BOOL saveImage(int w, int h, uint32_t pf, const void *data, const char *file)
{
    const char *ext = file ? strrchr(file, '.') : NULL;
    if (!ext || strcasecmp(ext, ".bmp")) return fail(UnknownFileType);
    if (!data || w <= 0 || h <= 0) return fail(InvalidParameter);
    if (pf != PF_8 && pf != PF_16 && pf != PF_24) return fail(PixelFormatNotSupported);
    int bpp = pf == PF_24 ? 3 : 1, stride = (w * bpp + 3) & ~3, palette = bpp == 1 ? 1024 : 0;
    FILE *f = fopen(file, "wb");
    if (!f) return fail(BadFileIo);
    uint8_t hd[54] = { 'B', 'M' };
    put32(hd + 2, 54 + palette + stride * h); put32(hd + 10, 54 + palette); put32(hd + 14, 40);
    put32(hd + 18, w); put32(hd + 22, h); hd[26] = 1; hd[28] = bpp * 8; put32(hd + 34, stride * h);
    if (bpp == 1) put32(hd + 46, 256);
    fwrite(hd, 1, 54, f);
    for (int i = 0; i < palette / 4; i++) { uint8_t q[4] = { i, i, i, 0 }; fwrite(q, 1, 4, f); }
    uint8_t *row = calloc(stride, 1);
    for (int y = h - 1; y >= 0; y--) {
        for (int x = 0; x < w * bpp; x++)
            row[x] = pf == PF_24 ? ((const uint8_t *)data)[y * w * 3 + x] : sample8(data, pf, y * w + x);
        fwrite(row, 1, stride, f);
    }
    free(row);
    return fclose(f) == 0 ? TRUE : fail(BadFileIo);
}

BOOL LucamSaveImage(int w, int h, uint32_t pf, const void *data, const char *file)
{
    pthread_mutex_lock(&lock);
    return leave(saveImage(w, h, pf, data, file));
}

BOOL LucamSaveImageEx(void *h, int w, int hgt, uint32_t pf, const void *data, const char *file)
{
    if (!enter(h)) return FALSE;
    return leave(saveImage(w, hgt, pf, data, file));
}

/* ---- display windows: no-ops (no window system on Linux) ---- */

static BOOL noDisplay(void *h) { return enter(h) ? leave(TRUE) : FALSE; }
BOOL LucamCreateDisplayWindow(void *h, const char *t, uint32_t s, int x, int y, int w, int hg, int p, int c) { return noDisplay(h); }
BOOL LucamDestroyDisplayWindow(void *h) { return noDisplay(h); }
BOOL LucamAdjustDisplayWindow(void *h, const char *t, int x, int y, int w, int hg) { return noDisplay(h); }
BOOL LucamDisplayPutMessageDrain(void *h, void *hWnd) { return noDisplay(h); }
BOOL LucamDisplayPropertyPage(void *h, int parent) { return noDisplay(h); }
BOOL LucamDisplayVideoFormatPage(void *h, int parent) { return noDisplay(h); }

/* Stand-in for AlmevioNative, the device maker's link library that 010_Almevio P/Invokes; it is
 * not in the tree. Written from the managed declarations in 010_Almevio/src/NET/AlmevioNative.cs
 * (entry points, delegate types, struct layouts); it sends no network traffic.
 *
 * Devices. The devices that discovery reports come from the environment variable ALMEVIO_DEVICES
 * (none when it is unset or empty), read again on every announce and heartbeat:
 *
 *     ALMEVIO_DEVICES="amp1@127.0.0.1;amp2@127.0.0.2,model=3548,interface=2,password=abc"
 *
 *   entry      = NAME "@" IPV4 *( "," KEY "=" INTEGER / "," "password=" TEXT )   entries are separated by ";"
 *   NAME       = 1 to 63 characters other than "@", ";" and ","; it is the device's identity:
 *                its GarsanixHandle is the 32-bit FNV-1a hash of NAME (top bit cleared, never 0),
 *                so one NAME listed at two addresses is one device reached two ways
 *   IPV4       = dotted address of the device; use addresses on this machine (127.0.0.0/8)
 *   KEY        = model | firmware | interface | lindex | port   (defaults 0, 0, 1, 0, 3039)
 *   TEXT       = up to 63 characters other than ";" and ","; the device's OEM password (default empty).
 *                A connected device holds it, NUL-terminated, as a blob at object 1, method 9,
 *                layer 0 (data type 63) until something else is set there; the mediator reads it
 *                from there and checks it.
 *   Malformed entries are skipped with a warning on the log handlers.
 *
 * Optional timing settings: ALMEVIO_ANNOUNCE_MS (default 1000), how often a started discovery
 * service reports every listed device; ALMEVIO_HEARTBEAT_MS (default 1000), how often a
 * connection's heartbeat callback runs.
 *
 * Behaviour.
 *   - StartDiscoveryService starts a thread that reports each listed device through the
 *     discovered callback, every announce period. Only one discovery service may be live at a
 *     time: a second start, or a start while a released one is still tearing down, returns
 *     ALMEVIO_ERR_BUSY (nonzero), which DiscoveryService.Start turns into an ExternalException.
 *   - ConnectDeviceAndSubscribeWithContext accepts the dial and answers on the connection's own
 *     thread: completion(true) when a listed device has that handle at that address, else
 *     completion(false). A connected connection gets a heartbeat every heartbeat period; when its
 *     device is no longer listed, the heartbeats stop and the disconnected callback is called.
 *   - Each device (GarsanixHandle) has one in-memory table of parameter values keyed by
 *     (object, method index, layer); it lives as long as the process, like a device's memory.
 *     SetValue/SetBlob/SendSetParamMessage store into it and report the new value through the
 *     param callback of every connected connection to that device; GetValue/SendGetParamMessage
 *     answer with what the table holds (ALMEVIO_ERR_NO_VALUE when nothing was ever set there).
 *     SubscribeValue records a subscription and reports the current value; PlantAssignment
 *     records an assignment that reports the value every `period` milliseconds (once when the
 *     period is 0 or less); UnsubscribeValue/RemoveAssignment drop them. All of these need a
 *     connected connection to the device (else ALMEVIO_ERR_NOT_CONNECTED).
 *   - ReleaseDeviceConnection[WithContext] ends every connection to the handle, stops its
 *     heartbeats, drops the handle's subscriptions and assignments and, with a context, then
 *     calls released(context, handle) once no callback of those connections can run any more.
 *     ReleaseDiscoveryServiceWithContext likewise calls released(context, 0) after the service's
 *     last discovered callback.
 *   - RegisterLogLevelHandler(level, line) and RegisterLogHandler(line, length) receive the
 *     library's log lines (levels 0 debug .. 4 fatal). Lines about parameter traffic and
 *     heartbeats are the Garsanix log, which DisableGarsanixLog/EnableGarsanixLog turn off/on.
 *
 * Return codes (the E_DDERR_T values of this stand-in): 0 ok, see ALMEVIO_ERR_* below.
 *
 * Build: build.sh OUTDIR  (gcc -shared -fPIC -O2 -o OUTDIR/libAlmevioNative.so ... -lpthread).
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <errno.h>
#include <netinet/in.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdbool.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

enum {
    ALMEVIO_OK = 0,
    ALMEVIO_ERR_BUSY = 1,          /* a discovery service is live or still tearing down */
    ALMEVIO_ERR_ARGUMENT = 2,      /* null service, negative length, missing data */
    ALMEVIO_ERR_NOT_CONNECTED = 3, /* no connected connection to this handle */
    ALMEVIO_ERR_NO_VALUE = 4,      /* nothing was ever set at this object/method/layer */
    ALMEVIO_ERR_NOT_FOUND = 5,     /* no such subscription or assignment */
    ALMEVIO_ERR_NO_MEMORY = 6
};

enum { LOG_DEBUG = 0, LOG_INFO = 1, LOG_WARN = 2, LOG_ERROR = 3, LOG_FATAL = 4 };

/* ---- Layouts shared with AlmevioNative.cs (sequential, natural alignment) ---- */

typedef struct { uint8_t byte1, byte2, byte3, byte4; } IpAddressBytes;

typedef struct {
    int32_t PortNumber;
    IpAddressBytes DeviceIpAddressBytes;
    IpAddressBytes DestinationDeviceIpAddressBytes;
    int32_t GarsanixHandle;
    uint8_t DdpVersion;
    int32_t ModelNumber;
    int32_t FirmwareVersion;
    int32_t GarsanixProtocolType;
    int32_t InterfaceVersion;
    int32_t LindexType;
    const char *HostName;
    int32_t HostNameLength;
    const char *NetBiosName;
    int32_t NetBiosNameLength;
    const char *DeviceName;
    int32_t DeviceNameLength;
    const char *ModelName;
    int32_t ModelNameLength;
} DeviceConnectionDetails;

typedef struct { uint8_t byte1, byte2, byte3, byte4; int32_t padding1, padding2, padding3; } IpAddressBytes16;
typedef struct { int32_t eHandleType, handleNumber, objectNumber; } DataDevice;
typedef struct { int32_t index, layer, action, dataType; } DataMethod;

typedef struct {
    IpAddressBytes16 sourceIpAddressBytes;
    IpAddressBytes16 destinationIpAddressByte;
    DataDevice sourceDevice;
    DataDevice destinationDevice;
    DataMethod method;
    int32_t param;
    int32_t lBlobLength;
    const uint8_t *pBlobData;
} DataResults;

typedef struct { int32_t index, layer; } GetDataMethod;
typedef struct { int32_t index, layer, dataType; } SetDataParamMethod;
typedef struct { int32_t index, layer, dataType; } DataBuildAssignmentMethod;

typedef struct {
    IpAddressBytes sourceIpAddress, destinationIpAddress;
    int32_t sourceHandleNumber, sourceObjectNumber, destinationHandleNumber, destinationObjectNumber;
    GetDataMethod method;
} GetParamBuild;

typedef struct {
    IpAddressBytes sourceIpAddress, destinationIpAddress;
    int32_t sourceHandleNumber, sourceObjectNumber, destinationHandleNumber, destinationObjectNumber;
    SetDataParamMethod method;
    int32_t param;
} SetParamBuild;

typedef struct {
    IpAddressBytes sourceIpAddress, destinationIpAddress;
    int32_t sourceHandleNumber, sourceObjectNumber, destinationHandleNumber, destinationObjectNumber;
    SetDataParamMethod method;
} DataBlobBuild;

typedef struct {
    DataBlobBuild dataBuild;
    int32_t destinationHandleNumber;
    int32_t destinationObjectNumber;
    DataBuildAssignmentMethod method;
} AssignmentBuild;

typedef struct { AssignmentBuild assignment; int32_t period; } PlantAssignmentBuild;
typedef struct { AssignmentBuild assignment; } RemoveAssignmentBuild;

#if UINTPTR_MAX == 0xffffffffffffffffu
_Static_assert(sizeof(DeviceConnectionDetails) == 104, "DeviceConnectionDetails layout");
_Static_assert(offsetof(DeviceConnectionDetails, HostName) == 40, "DeviceConnectionDetails layout");
_Static_assert(sizeof(DataResults) == 88, "DataResults layout");
#endif
_Static_assert(sizeof(IpAddressBytes16) == 16, "IpAddressBytes16 layout");
_Static_assert(sizeof(GetParamBuild) == 32, "GetParamBuild layout");
_Static_assert(sizeof(SetParamBuild) == 40, "SetParamBuild layout");
_Static_assert(sizeof(PlantAssignmentBuild) == 60, "PlantAssignmentBuild layout");
_Static_assert(sizeof(RemoveAssignmentBuild) == 56, "RemoveAssignmentBuild layout");

/* Callback types. CompletionWithContextDelegate's bool is marshalled as a 4-byte BOOL. */
typedef void (*discovered_cb)(void *context, DeviceConnectionDetails *details);
typedef void (*param_cb)(void *context, DataResults *results);
typedef void (*heartbeat_cb)(void *context);
typedef void (*completion_cb)(void *context, int32_t success);
typedef void (*released_cb)(void *context, int32_t garsanixHandle);
typedef void (*log_level_cb)(int32_t level, const char *line);
typedef void (*log_cb)(const char *line, int32_t length);

/* ---- State ---- */

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER; /* everything below */
static pthread_cond_t g_cond;                              /* any change; monotonic clock */
static pthread_once_t g_once = PTHREAD_ONCE_INIT;

static pthread_mutex_t g_log_lock = PTHREAD_MUTEX_INITIALIZER;
static log_level_cb g_log_level_handler;
static log_cb g_log_handler;
static volatile int g_garsanix_log = 1;

typedef struct {
    int32_t object, method, layer, data_type;
    int is_blob;
    int32_t value;
    uint8_t *blob;
    int32_t blob_len;
} param_entry;

typedef struct { int32_t object, method, layer, data_type; } subscription;

typedef struct {
    int32_t object, method, layer, data_type, period_ms;
    uint64_t next_due_ms; /* 0: reported once, not periodic */
} assignment;

enum { CONN_DIALING, CONN_OPEN, CONN_ENDED, CONN_CLOSING };

struct device;

typedef struct connection {
    struct device *dev;
    void *ctx;
    param_cb on_param;
    heartbeat_cb on_heartbeat;
    discovered_cb on_disconnected;
    completion_cb on_completion;
    DeviceConnectionDetails details; /* string pointers point at the copies below */
    char *host_name, *netbios_name, *device_name, *model_name;
    int state;
    int inflight; /* callbacks of this connection running on other threads */
    pthread_t worker;
    struct connection *next;
} connection;

typedef struct device {
    int32_t handle;
    param_entry *params;
    size_t nparams, cap_params;
    subscription *subs;
    size_t nsubs, cap_subs;
    assignment *assigns;
    size_t nassigns, cap_assigns;
    connection *conns;
    struct device *next;
} device;

static device *g_devices;

typedef struct discovery {
    discovered_cb on_discovered;
    void *ctx;
    int started;
    int stop;
    int self_free;          /* the thread frees the service when it ends */
    released_cb on_released; /* called by the thread when it ends */
    void *released_ctx;
    pthread_t thread;
} discovery;

static discovery *g_live_discovery; /* started and not yet ended */

typedef struct {
    char name[64];
    uint8_t ip[4];
    int32_t handle, model, firmware, interface_version, lindex, port;
    char password[64];
} listed_device;

#define MAX_LISTED 64

static pthread_mutex_t g_listing_lock = PTHREAD_MUTEX_INITIALIZER;
static char *g_listing_warned; /* the listing whose problems were last logged */

/* ---- Helpers ---- */

static void init_once(void)
{
    pthread_condattr_t attr;
    pthread_condattr_init(&attr);
    pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
    pthread_cond_init(&g_cond, &attr);
    pthread_condattr_destroy(&attr);
}

static void lock(void)
{
    pthread_once(&g_once, init_once);
    pthread_mutex_lock(&g_lock);
}

static void unlock(void) { pthread_mutex_unlock(&g_lock); }

static uint64_t now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint64_t)ts.tv_sec * 1000u + (uint64_t)ts.tv_nsec / 1000000u;
}

/* Waits on g_cond (g_lock held) until the monotonic time `until_ms` or a broadcast. */
static void wait_until(uint64_t until_ms)
{
    struct timespec ts;
    ts.tv_sec = (time_t)(until_ms / 1000u);
    ts.tv_nsec = (long)(until_ms % 1000u) * 1000000L;
    pthread_cond_timedwait(&g_cond, &g_lock, &ts);
}

static int env_ms(const char *name, int fallback)
{
    const char *s = getenv(name);
    if (s == NULL || *s == '\0')
        return fallback;
    long v = strtol(s, NULL, 10);
    return v >= 10 && v <= 3600000 ? (int)v : fallback;
}

/* Sends one line to both log handlers. Must not be called with g_lock held. */
static void alog(int level, int garsanix, const char *fmt, ...)
{
    if (garsanix && !g_garsanix_log)
        return;
    char line[512];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(line, sizeof line, fmt, ap);
    va_end(ap);
    pthread_mutex_lock(&g_log_lock);
    log_level_cb level_handler = g_log_level_handler;
    log_cb handler = g_log_handler;
    pthread_mutex_unlock(&g_log_lock);
    if (level_handler != NULL)
        level_handler(level, line);
    if (handler != NULL)
        handler(line, (int32_t)strlen(line));
}

static int32_t name_handle(const char *name)
{
    uint32_t h = 2166136261u;
    for (const unsigned char *p = (const unsigned char *)name; *p; p++) {
        h ^= *p;
        h *= 16777619u;
    }
    h &= 0x7fffffffu;
    return h == 0 ? 1 : (int32_t)h;
}

static char *trim(char *s)
{
    while (*s == ' ' || *s == '\t' || *s == '\n' || *s == '\r')
        s++;
    char *e = s + strlen(s);
    while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\n' || e[-1] == '\r'))
        *--e = '\0';
    return s;
}

/* Parses ALMEVIO_DEVICES into out; returns the count. Problems are logged once per listing. */
static int read_listing(listed_device *out, int max)
{
    const char *env = getenv("ALMEVIO_DEVICES");
    if (env == NULL || *env == '\0')
        return 0;
    char *copy = strdup(env);
    if (copy == NULL)
        return 0;
    pthread_mutex_lock(&g_listing_lock);
    int warn = g_listing_warned == NULL || strcmp(g_listing_warned, env) != 0;
    if (warn) {
        free(g_listing_warned);
        g_listing_warned = strdup(env);
    }
    pthread_mutex_unlock(&g_listing_lock);

    int n = 0;
    char *save = NULL;
    for (char *tok = strtok_r(copy, ";", &save); tok != NULL && n < max; tok = strtok_r(NULL, ";", &save)) {
        char *entry = trim(tok);
        if (*entry == '\0')
            continue;
        char *opts = strchr(entry, ',');
        if (opts != NULL)
            *opts++ = '\0';
        char *at = strchr(entry, '@');
        listed_device d;
        memset(&d, 0, sizeof d);
        d.interface_version = 1;
        d.port = 3039;
        struct in_addr addr;
        if (at == NULL || at == entry || (size_t)(at - entry) >= sizeof d.name
            || inet_pton(AF_INET, trim(at + 1), &addr) != 1) {
            if (warn)
                alog(LOG_WARN, 0, "ALMEVIO_DEVICES: skipping '%s' (expected NAME@IPV4)", entry);
            continue;
        }
        *at = '\0';
        snprintf(d.name, sizeof d.name, "%s", trim(entry));
        if (d.name[0] == '\0') {
            if (warn)
                alog(LOG_WARN, 0, "ALMEVIO_DEVICES: skipping an entry without a name");
            continue;
        }
        memcpy(d.ip, &addr.s_addr, 4);
        d.handle = name_handle(d.name);
        char *osave = NULL;
        for (char *opt = opts ? strtok_r(opts, ",", &osave) : NULL; opt != NULL; opt = strtok_r(NULL, ",", &osave)) {
            char *eq = strchr(opt, '=');
            char *end = NULL;
            long v = 0;
            if (eq != NULL) {
                *eq = '\0';
                v = strtol(trim(eq + 1), &end, 10);
            }
            char *key = trim(opt);
            if (eq != NULL && strcmp(key, "password") == 0) {
                snprintf(d.password, sizeof d.password, "%s", trim(eq + 1));
                continue;
            }
            int32_t *field = NULL;
            if (strcmp(key, "model") == 0) field = &d.model;
            else if (strcmp(key, "firmware") == 0) field = &d.firmware;
            else if (strcmp(key, "interface") == 0) field = &d.interface_version;
            else if (strcmp(key, "lindex") == 0) field = &d.lindex;
            else if (strcmp(key, "port") == 0) field = &d.port;
            if (field == NULL || eq == NULL || end == NULL || *trim(end) != '\0') {
                if (warn)
                    alog(LOG_WARN, 0, "ALMEVIO_DEVICES: ignoring option '%s' of %s", key, d.name);
                continue;
            }
            *field = (int32_t)v;
        }
        out[n++] = d;
    }
    free(copy);
    return n;
}

/* Whether a device with this handle is listed at this address right now; its entry goes to
 * `found` when that is not NULL. */
static int is_listed(int32_t handle, const uint8_t ip[4], listed_device *found)
{
    listed_device list[MAX_LISTED];
    int n = read_listing(list, MAX_LISTED);
    for (int i = 0; i < n; i++)
        if (list[i].handle == handle && memcmp(list[i].ip, ip, 4) == 0) {
            if (found != NULL)
                *found = list[i];
            return 1;
        }
    return 0;
}

/* The local address this machine reaches ip from (the route's source); no packet is sent. */
static void arrival_address(const uint8_t ip[4], uint8_t out[4])
{
    memset(out, 0, 4);
    int s = socket(AF_INET, SOCK_DGRAM, 0);
    if (s < 0)
        return;
    struct sockaddr_in to;
    memset(&to, 0, sizeof to);
    to.sin_family = AF_INET;
    to.sin_port = htons(9);
    memcpy(&to.sin_addr.s_addr, ip, 4);
    struct sockaddr_in local;
    socklen_t len = sizeof local;
    if (connect(s, (struct sockaddr *)&to, sizeof to) == 0
        && getsockname(s, (struct sockaddr *)&local, &len) == 0)
        memcpy(out, &local.sin_addr.s_addr, 4);
    close(s);
}

static char *copy_name(const char *p, int32_t len)
{
    size_t n = (p != NULL && len > 0) ? strnlen(p, (size_t)len) : 0;
    char *s = malloc(n + 1);
    if (s != NULL) {
        if (n > 0)
            memcpy(s, p, n);
        s[n] = '\0';
    }
    return s;
}

static int grow(void **items, size_t *cap, size_t count, size_t size)
{
    if (count < *cap)
        return 1;
    size_t ncap = *cap ? *cap * 2 : 8;
    void *p = realloc(*items, ncap * size);
    if (p == NULL)
        return 0;
    *items = p;
    *cap = ncap;
    return 1;
}

/* g_lock held. */
static device *find_device(int32_t handle, int create)
{
    for (device *d = g_devices; d != NULL; d = d->next)
        if (d->handle == handle)
            return d;
    if (!create)
        return NULL;
    device *d = calloc(1, sizeof *d);
    if (d == NULL)
        return NULL;
    d->handle = handle;
    d->next = g_devices;
    g_devices = d;
    return d;
}

static int has_open_connection(const device *d)
{
    for (const connection *c = d ? d->conns : NULL; c != NULL; c = c->next)
        if (c->state == CONN_OPEN)
            return 1;
    return 0;
}

static param_entry *find_param(device *d, int32_t object, int32_t method, int32_t layer)
{
    for (size_t i = 0; i < d->nparams; i++)
        if (d->params[i].object == object && d->params[i].method == method && d->params[i].layer == layer)
            return &d->params[i];
    return NULL;
}

/* ---- Reporting through the param callback ---- */

typedef struct {
    connection *conn;
    DataResults results;
    uint8_t *blob;
} delivery;

typedef struct {
    delivery *items;
    size_t count;
} deliveries;

/* g_lock held: queues the value at p for every open connection of d (or only `only`). */
static void queue_value(deliveries *out, device *d, const param_entry *p, connection *only)
{
    for (connection *c = d->conns; c != NULL; c = c->next) {
        if (c->state != CONN_OPEN || (only != NULL && c != only) || c->on_param == NULL)
            continue;
        delivery *grown = realloc(out->items, (out->count + 1) * sizeof *grown);
        if (grown == NULL)
            return;
        out->items = grown;
        delivery *dv = &out->items[out->count];
        memset(dv, 0, sizeof *dv);
        if (p->is_blob && p->blob_len > 0) {
            dv->blob = malloc((size_t)p->blob_len);
            if (dv->blob == NULL)
                continue;
            memcpy(dv->blob, p->blob, (size_t)p->blob_len);
        }
        DataResults *r = &dv->results;
        const IpAddressBytes *dev_ip = &c->details.DeviceIpAddressBytes;
        const IpAddressBytes *host_ip = &c->details.DestinationDeviceIpAddressBytes;
        r->sourceIpAddressBytes.byte1 = dev_ip->byte1;
        r->sourceIpAddressBytes.byte2 = dev_ip->byte2;
        r->sourceIpAddressBytes.byte3 = dev_ip->byte3;
        r->sourceIpAddressBytes.byte4 = dev_ip->byte4;
        r->destinationIpAddressByte.byte1 = host_ip->byte1;
        r->destinationIpAddressByte.byte2 = host_ip->byte2;
        r->destinationIpAddressByte.byte3 = host_ip->byte3;
        r->destinationIpAddressByte.byte4 = host_ip->byte4;
        r->sourceDevice.handleNumber = d->handle;
        r->sourceDevice.objectNumber = p->object;
        r->destinationDevice.handleNumber = d->handle;
        r->destinationDevice.objectNumber = p->object;
        r->method.index = p->method;
        r->method.layer = p->layer;
        r->method.dataType = p->data_type;
        r->param = p->is_blob ? 0 : p->value;
        r->lBlobLength = p->is_blob ? p->blob_len : 0;
        r->pBlobData = dv->blob;
        dv->conn = c;
        c->inflight++;
        out->count++;
    }
}

/* Called without g_lock: runs the queued callbacks, then lets their connections go. */
static void deliver(deliveries *q)
{
    for (size_t i = 0; i < q->count; i++)
        q->items[i].conn->on_param(q->items[i].conn->ctx, &q->items[i].results);
    lock();
    for (size_t i = 0; i < q->count; i++)
        q->items[i].conn->inflight--;
    pthread_cond_broadcast(&g_cond);
    unlock();
    for (size_t i = 0; i < q->count; i++)
        free(q->items[i].blob);
    free(q->items);
    q->items = NULL;
    q->count = 0;
}

/* ---- Connections ---- */

static void free_connection(connection *c)
{
    free(c->host_name);
    free(c->netbios_name);
    free(c->device_name);
    free(c->model_name);
    free(c);
}

/* Next time an assignment of d is due, or `fallback`. g_lock held. */
static uint64_t next_assignment_due(const device *d, uint64_t fallback)
{
    for (size_t i = 0; i < d->nassigns; i++)
        if (d->assigns[i].next_due_ms != 0 && d->assigns[i].next_due_ms < fallback)
            fallback = d->assigns[i].next_due_ms;
    return fallback;
}

/* g_lock held: the listed OEM password, NUL-terminated, at object 1, method 9, layer 0, unless
 * something is held there already. Nothing is reported: the program asks for it. */
static void hold_password(device *d, const char *password)
{
    if (find_param(d, 1, 9, 0) != NULL)
        return;
    int32_t len = (int32_t)strlen(password) + 1;
    uint8_t *blob = malloc((size_t)len);
    if (blob == NULL || !grow((void **)&d->params, &d->cap_params, d->nparams, sizeof *d->params)) {
        free(blob);
        return;
    }
    memcpy(blob, password, (size_t)len);
    param_entry *p = &d->params[d->nparams++];
    memset(p, 0, sizeof *p);
    p->object = 1;
    p->method = 9;
    p->data_type = 63;
    p->is_blob = 1;
    p->blob = blob;
    p->blob_len = len;
}

static void *connection_worker(void *arg)
{
    connection *c = arg;
    device *d = c->dev;
    int32_t handle = d->handle;
    uint8_t ip[4] = { c->details.DeviceIpAddressBytes.byte1, c->details.DeviceIpAddressBytes.byte2,
                      c->details.DeviceIpAddressBytes.byte3, c->details.DeviceIpAddressBytes.byte4 };
    listed_device entry;
    int listed = is_listed(handle, ip, &entry);

    lock();
    int closing = c->state == CONN_CLOSING;
    if (!closing)
        c->state = listed ? CONN_OPEN : CONN_ENDED;
    if (!closing && listed)
        hold_password(d, entry.password);
    unlock();
    if (closing)
        return NULL;
    if (listed)
        alog(LOG_INFO, 0, "Connected to %s (handle %08x) at %u.%u.%u.%u", c->device_name, (unsigned)handle,
             ip[0], ip[1], ip[2], ip[3]);
    else
        alog(LOG_ERROR, 0, "Connect to handle %08x at %u.%u.%u.%u failed: no such device is listed",
             (unsigned)handle, ip[0], ip[1], ip[2], ip[3]);
    if (c->on_completion != NULL)
        c->on_completion(c->ctx, listed ? 1 : 0);
    if (!listed)
        return NULL;

    int heartbeat_ms = env_ms("ALMEVIO_HEARTBEAT_MS", 1000);
    uint64_t next_heartbeat = now_ms() + (uint64_t)heartbeat_ms;
    int lost = 0;
    lock();
    while (c->state == CONN_OPEN) {
        wait_until(next_assignment_due(d, next_heartbeat));
        if (c->state != CONN_OPEN)
            break;
        uint64_t now = now_ms();
        int beat = 0;
        if (now >= next_heartbeat) {
            unlock();
            listed = is_listed(handle, ip, NULL);
            lock();
            if (c->state != CONN_OPEN)
                break;
            if (!listed) {
                c->state = CONN_ENDED;
                lost = 1;
                break;
            }
            beat = 1;
            next_heartbeat = now + (uint64_t)heartbeat_ms;
        }
        deliveries q = { NULL, 0 };
        for (size_t i = 0; i < d->nassigns; i++) {
            assignment *a = &d->assigns[i];
            if (a->next_due_ms == 0 || a->next_due_ms > now)
                continue;
            a->next_due_ms = now + (uint64_t)a->period_ms;
            param_entry *p = find_param(d, a->object, a->method, a->layer);
            if (p != NULL)
                queue_value(&q, d, p, NULL);
        }
        unlock();
        if (q.count > 0) {
            alog(LOG_DEBUG, 1, "Assignment report to handle %08x (%zu)", (unsigned)handle, q.count);
            deliver(&q);
        }
        if (beat) {
            alog(LOG_DEBUG, 1, "Heartbeat %08x", (unsigned)handle);
            if (c->on_heartbeat != NULL)
                c->on_heartbeat(c->ctx);
        }
        lock();
    }
    unlock();
    if (lost) {
        alog(LOG_WARN, 0, "Lost %s (handle %08x): the device is no longer listed", c->device_name, (unsigned)handle);
        if (c->on_disconnected != NULL)
            c->on_disconnected(c->ctx, &c->details);
    }
    return NULL;
}

EXPORT bool ConnectDeviceAndSubscribeWithContext(DeviceConnectionDetails details, void *onParamCb,
    void *onHeartbeatCb, void *disconnectedCallback, void *completionCallback, void *context)
{
    connection *c = calloc(1, sizeof *c);
    if (c == NULL)
        return false;
    c->ctx = context;
    c->on_param = (param_cb)onParamCb;
    c->on_heartbeat = (heartbeat_cb)onHeartbeatCb;
    c->on_disconnected = (discovered_cb)disconnectedCallback;
    c->on_completion = (completion_cb)completionCallback;
    c->details = details;
    c->host_name = copy_name(details.HostName, details.HostNameLength);
    c->netbios_name = copy_name(details.NetBiosName, details.NetBiosNameLength);
    c->device_name = copy_name(details.DeviceName, details.DeviceNameLength);
    c->model_name = copy_name(details.ModelName, details.ModelNameLength);
    if (!c->host_name || !c->netbios_name || !c->device_name || !c->model_name) {
        free_connection(c);
        return false;
    }
    c->details.HostName = c->host_name;
    c->details.HostNameLength = (int32_t)strlen(c->host_name);
    c->details.NetBiosName = c->netbios_name;
    c->details.NetBiosNameLength = (int32_t)strlen(c->netbios_name);
    c->details.DeviceName = c->device_name;
    c->details.DeviceNameLength = (int32_t)strlen(c->device_name);
    c->details.ModelName = c->model_name;
    c->details.ModelNameLength = (int32_t)strlen(c->model_name);
    c->state = CONN_DIALING;

    lock();
    device *d = find_device(details.GarsanixHandle, 1);
    if (d == NULL) {
        unlock();
        free_connection(c);
        return false;
    }
    c->dev = d;
    if (pthread_create(&c->worker, NULL, connection_worker, c) != 0) {
        unlock();
        free_connection(c);
        alog(LOG_ERROR, 0, "Connect to handle %08x: no thread", (unsigned)details.GarsanixHandle);
        return false;
    }
    c->next = d->conns;
    d->conns = c;
    unlock();
    alog(LOG_DEBUG, 0, "Dialing %s (handle %08x) for %s", c->device_name, (unsigned)details.GarsanixHandle,
         c->host_name);
    return true;
}

typedef struct {
    connection *conns;
    released_cb on_released;
    void *ctx;
    int32_t handle;
} teardown_job;

/* Ends the detached connections once nothing of theirs can run, then acknowledges. */
static void *teardown_thread(void *arg)
{
    teardown_job *job = arg;
    for (connection *c = job->conns; c != NULL;) {
        connection *next = c->next;
        pthread_join(c->worker, NULL);
        lock();
        while (c->inflight > 0)
            pthread_cond_wait(&g_cond, &g_lock);
        unlock();
        free_connection(c);
        c = next;
    }
    alog(LOG_INFO, 0, "Released handle %08x", (unsigned)job->handle);
    if (job->on_released != NULL)
        job->on_released(job->ctx, job->handle);
    free(job);
    return NULL;
}

static void release_connections(int32_t handle, released_cb on_released, void *ctx)
{
    teardown_job *job = calloc(1, sizeof *job);
    if (job == NULL)
        return;
    job->on_released = on_released;
    job->ctx = ctx;
    job->handle = handle;
    lock();
    device *d = find_device(handle, 0);
    if (d != NULL) {
        job->conns = d->conns;
        d->conns = NULL;
        for (connection *c = job->conns; c != NULL; c = c->next)
            c->state = CONN_CLOSING;
        /* Subscriptions and assignments belong to the connection that is going; values stay. */
        d->nsubs = 0;
        d->nassigns = 0;
        pthread_cond_broadcast(&g_cond);
    }
    unlock();
    pthread_t t;
    pthread_attr_t attr;
    pthread_attr_init(&attr);
    pthread_attr_setdetachstate(&attr, PTHREAD_CREATE_DETACHED);
    if (pthread_create(&t, &attr, teardown_thread, job) != 0)
        teardown_thread(job);
    pthread_attr_destroy(&attr);
}

EXPORT void ReleaseDeviceConnection(int32_t garsanixHandle)
{
    release_connections(garsanixHandle, NULL, NULL);
}

EXPORT void ReleaseDeviceConnectionWithContext(int32_t garsanixHandle, void *releasedCallback, void *context)
{
    release_connections(garsanixHandle, (released_cb)releasedCallback, context);
}

/* ---- Values ---- */

/* Looks up the device for a value call; g_lock held on success (returns ALMEVIO_OK). */
static uint32_t open_device(int32_t handle, device **out, const char *what)
{
    lock();
    device *d = find_device(handle, 0);
    if (!has_open_connection(d)) {
        unlock();
        alog(LOG_ERROR, 0, "%s: handle %08x is not connected", what, (unsigned)handle);
        return ALMEVIO_ERR_NOT_CONNECTED;
    }
    *out = d;
    return ALMEVIO_OK;
}

static uint32_t store(int32_t handle, int32_t object, int32_t method, int32_t layer, int32_t data_type,
    int is_blob, int32_t value, const void *blob, int32_t blob_len, const char *what)
{
    if (is_blob && (blob_len < 0 || (blob_len > 0 && blob == NULL)))
        return ALMEVIO_ERR_ARGUMENT;
    device *d;
    uint32_t rc = open_device(handle, &d, what);
    if (rc != ALMEVIO_OK)
        return rc;
    uint8_t *copy = NULL;
    if (is_blob && blob_len > 0) {
        copy = malloc((size_t)blob_len);
        if (copy == NULL) {
            unlock();
            return ALMEVIO_ERR_NO_MEMORY;
        }
        memcpy(copy, blob, (size_t)blob_len);
    }
    param_entry *p = find_param(d, object, method, layer);
    if (p == NULL) {
        if (!grow((void **)&d->params, &d->cap_params, d->nparams, sizeof *d->params)) {
            unlock();
            free(copy);
            return ALMEVIO_ERR_NO_MEMORY;
        }
        p = &d->params[d->nparams++];
        memset(p, 0, sizeof *p);
        p->object = object;
        p->method = method;
        p->layer = layer;
    }
    if (!is_blob)
        p->data_type = data_type; /* SetBlob carries no data type: a blob keeps the one it had */
    free(p->blob);
    p->is_blob = is_blob;
    p->value = is_blob ? 0 : value;
    p->blob = copy;
    p->blob_len = is_blob ? blob_len : 0;
    deliveries q = { NULL, 0 };
    queue_value(&q, d, p, NULL);
    unlock();
    if (is_blob)
        alog(LOG_DEBUG, 1, "%s %08x obj %d method %d layer %d: %d bytes", what, (unsigned)handle, object, method,
             layer, blob_len);
    else
        alog(LOG_DEBUG, 1, "%s %08x obj %d method %d layer %d type %d: %d", what, (unsigned)handle, object, method,
             layer, data_type, value);
    deliver(&q);
    return ALMEVIO_OK;
}

static uint32_t answer(int32_t handle, int32_t object, int32_t method, int32_t layer, const char *what)
{
    device *d;
    uint32_t rc = open_device(handle, &d, what);
    if (rc != ALMEVIO_OK)
        return rc;
    param_entry *p = find_param(d, object, method, layer);
    if (p == NULL) {
        unlock();
        alog(LOG_WARN, 1, "%s %08x obj %d method %d layer %d: no value set", what, (unsigned)handle, object,
             method, layer);
        return ALMEVIO_ERR_NO_VALUE;
    }
    deliveries q = { NULL, 0 };
    queue_value(&q, d, p, NULL);
    unlock();
    alog(LOG_DEBUG, 1, "%s %08x obj %d method %d layer %d", what, (unsigned)handle, object, method, layer);
    deliver(&q);
    return ALMEVIO_OK;
}

EXPORT uint32_t SetValue(int32_t garsanixHandle, int32_t objectNumber, int32_t methodIndex, int32_t layer,
    int32_t dataType, int32_t value)
{
    return store(garsanixHandle, objectNumber, methodIndex, layer, dataType, 0, value, NULL, 0, "SetValue");
}

EXPORT uint32_t SetBlob(int32_t garsanixHandle, int32_t objectNumber, int32_t methodIndex, int32_t layer,
    int32_t blobLength, const void *pBlobData)
{
    return store(garsanixHandle, objectNumber, methodIndex, layer, 0, 1, 0, pBlobData, blobLength, "SetBlob");
}

EXPORT uint32_t SendSetParamMessage(int32_t garsanixHandle, SetParamBuild paramMessage)
{
    return store(garsanixHandle, paramMessage.destinationObjectNumber, paramMessage.method.index,
                 paramMessage.method.layer, paramMessage.method.dataType, 0, paramMessage.param, NULL, 0,
                 "SendSetParamMessage");
}

EXPORT uint32_t GetValue(int32_t garsanixHandle, int32_t objectNumber, int32_t methodIndex, int32_t layer,
    int32_t paramType)
{
    (void)paramType; /* the answer carries the data type the value was set with */
    return answer(garsanixHandle, objectNumber, methodIndex, layer, "GetValue");
}

EXPORT uint32_t SendGetParamMessage(int32_t garsanixHandle, GetParamBuild paramMessage, int32_t paramType)
{
    (void)paramType;
    return answer(garsanixHandle, paramMessage.destinationObjectNumber, paramMessage.method.index,
                  paramMessage.method.layer, "SendGetParamMessage");
}

EXPORT uint32_t SubscribeValue(int32_t garsanixHandle, int32_t objectNumber, int32_t methodIndex, int32_t layer,
    int32_t dataType)
{
    device *d;
    uint32_t rc = open_device(garsanixHandle, &d, "SubscribeValue");
    if (rc != ALMEVIO_OK)
        return rc;
    subscription *s = NULL;
    for (size_t i = 0; i < d->nsubs; i++)
        if (d->subs[i].object == objectNumber && d->subs[i].method == methodIndex && d->subs[i].layer == layer)
            s = &d->subs[i];
    if (s == NULL) {
        if (!grow((void **)&d->subs, &d->cap_subs, d->nsubs, sizeof *d->subs)) {
            unlock();
            return ALMEVIO_ERR_NO_MEMORY;
        }
        s = &d->subs[d->nsubs++];
    }
    s->object = objectNumber;
    s->method = methodIndex;
    s->layer = layer;
    s->data_type = dataType;
    deliveries q = { NULL, 0 };
    param_entry *p = find_param(d, objectNumber, methodIndex, layer);
    if (p != NULL)
        queue_value(&q, d, p, NULL);
    unlock();
    alog(LOG_DEBUG, 1, "SubscribeValue %08x obj %d method %d layer %d type %d", (unsigned)garsanixHandle,
         objectNumber, methodIndex, layer, dataType);
    deliver(&q);
    return ALMEVIO_OK;
}

EXPORT uint32_t UnsubscribeValue(int32_t garsanixHandle, int32_t objectNumber, int32_t methodIndex, int32_t layer,
    int32_t dataType)
{
    (void)dataType;
    device *d;
    uint32_t rc = open_device(garsanixHandle, &d, "UnsubscribeValue");
    if (rc != ALMEVIO_OK)
        return rc;
    rc = ALMEVIO_ERR_NOT_FOUND;
    for (size_t i = 0; i < d->nsubs; i++)
        if (d->subs[i].object == objectNumber && d->subs[i].method == methodIndex && d->subs[i].layer == layer) {
            d->subs[i] = d->subs[--d->nsubs];
            rc = ALMEVIO_OK;
            break;
        }
    unlock();
    alog(rc == ALMEVIO_OK ? LOG_DEBUG : LOG_WARN, 1, "UnsubscribeValue %08x obj %d method %d layer %d%s",
         (unsigned)garsanixHandle, objectNumber, methodIndex, layer, rc == ALMEVIO_OK ? "" : ": not subscribed");
    return rc;
}

EXPORT uint32_t PlantAssignment(int32_t garsanixHandle, PlantAssignmentBuild removeBuild)
{
    const AssignmentBuild *b = &removeBuild.assignment;
    device *d;
    uint32_t rc = open_device(garsanixHandle, &d, "PlantAssignment");
    if (rc != ALMEVIO_OK)
        return rc;
    assignment *a = NULL;
    for (size_t i = 0; i < d->nassigns; i++)
        if (d->assigns[i].object == b->destinationObjectNumber && d->assigns[i].method == b->method.index
            && d->assigns[i].layer == b->method.layer)
            a = &d->assigns[i];
    if (a == NULL) {
        if (!grow((void **)&d->assigns, &d->cap_assigns, d->nassigns, sizeof *d->assigns)) {
            unlock();
            return ALMEVIO_ERR_NO_MEMORY;
        }
        a = &d->assigns[d->nassigns++];
    }
    a->object = b->destinationObjectNumber;
    a->method = b->method.index;
    a->layer = b->method.layer;
    a->data_type = b->method.dataType;
    a->period_ms = removeBuild.period > 0 ? (removeBuild.period < 10 ? 10 : removeBuild.period) : 0;
    a->next_due_ms = a->period_ms > 0 ? now_ms() + (uint64_t)a->period_ms : 0;
    deliveries q = { NULL, 0 };
    param_entry *p = find_param(d, a->object, a->method, a->layer);
    if (p != NULL)
        queue_value(&q, d, p, NULL);
    pthread_cond_broadcast(&g_cond); /* workers recompute when they wake */
    unlock();
    alog(LOG_DEBUG, 1, "PlantAssignment %08x obj %d method %d layer %d period %d", (unsigned)garsanixHandle,
         b->destinationObjectNumber, b->method.index, b->method.layer, removeBuild.period);
    deliver(&q);
    return ALMEVIO_OK;
}

EXPORT uint32_t RemoveAssignment(int32_t garsanixHandle, RemoveAssignmentBuild removeBuild)
{
    const AssignmentBuild *b = &removeBuild.assignment;
    device *d;
    uint32_t rc = open_device(garsanixHandle, &d, "RemoveAssignment");
    if (rc != ALMEVIO_OK)
        return rc;
    rc = ALMEVIO_ERR_NOT_FOUND;
    for (size_t i = 0; i < d->nassigns; i++)
        if (d->assigns[i].object == b->destinationObjectNumber && d->assigns[i].method == b->method.index
            && d->assigns[i].layer == b->method.layer) {
            d->assigns[i] = d->assigns[--d->nassigns];
            rc = ALMEVIO_OK;
            break;
        }
    unlock();
    alog(rc == ALMEVIO_OK ? LOG_DEBUG : LOG_WARN, 1, "RemoveAssignment %08x obj %d method %d layer %d%s",
         (unsigned)garsanixHandle, b->destinationObjectNumber, b->method.index, b->method.layer,
         rc == ALMEVIO_OK ? "" : ": no such assignment");
    return rc;
}

/* ---- Discovery ---- */

static void announce(discovery *s)
{
    listed_device list[MAX_LISTED];
    int n = read_listing(list, MAX_LISTED);
    char host[256];
    if (gethostname(host, sizeof host) != 0)
        host[0] = '\0';
    host[sizeof host - 1] = '\0';
    for (int i = 0; i < n; i++) {
        DeviceConnectionDetails det;
        memset(&det, 0, sizeof det);
        uint8_t local[4];
        arrival_address(list[i].ip, local);
        det.PortNumber = list[i].port;
        det.DeviceIpAddressBytes = (IpAddressBytes){ list[i].ip[0], list[i].ip[1], list[i].ip[2], list[i].ip[3] };
        det.DestinationDeviceIpAddressBytes = (IpAddressBytes){ local[0], local[1], local[2], local[3] };
        det.GarsanixHandle = list[i].handle;
        det.DdpVersion = 1;
        det.ModelNumber = list[i].model;
        det.FirmwareVersion = list[i].firmware;
        det.GarsanixProtocolType = 0;
        det.InterfaceVersion = list[i].interface_version;
        det.LindexType = list[i].lindex;
        det.HostName = host;
        det.HostNameLength = (int32_t)strlen(host);
        det.NetBiosName = list[i].name;
        det.NetBiosNameLength = (int32_t)strlen(list[i].name);
        det.DeviceName = list[i].name;
        det.DeviceNameLength = (int32_t)strlen(list[i].name);
        det.ModelName = NULL;
        det.ModelNameLength = 0;
        if (s->on_discovered != NULL)
            s->on_discovered(s->ctx, &det);
    }
}

static void *discovery_thread(void *arg)
{
    discovery *s = arg;
    int announce_ms = env_ms("ALMEVIO_ANNOUNCE_MS", 1000);
    alog(LOG_INFO, 0, "Discovery started");
    lock();
    while (!s->stop) {
        unlock();
        announce(s);
        lock();
        uint64_t until = now_ms() + (uint64_t)announce_ms;
        while (!s->stop && now_ms() < until)
            wait_until(until);
    }
    if (g_live_discovery == s)
        g_live_discovery = NULL;
    int self_free = s->self_free;
    released_cb on_released = s->on_released;
    void *released_ctx = s->released_ctx;
    pthread_cond_broadcast(&g_cond);
    unlock();
    alog(LOG_INFO, 0, "Discovery stopped");
    if (self_free)
        free(s);
    if (on_released != NULL)
        on_released(released_ctx, 0);
    return NULL;
}

EXPORT void *CreateDiscoveryServiceWithContext(void *discoveredCallback, void *context)
{
    discovery *s = calloc(1, sizeof *s);
    if (s == NULL)
        return NULL;
    s->on_discovered = (discovered_cb)discoveredCallback;
    s->ctx = context;
    return s;
}

EXPORT int32_t StartDiscoveryService(void *discoveryServicePtr)
{
    discovery *s = discoveryServicePtr;
    if (s == NULL)
        return ALMEVIO_ERR_ARGUMENT;
    lock();
    if (g_live_discovery != NULL || s->started) {
        unlock();
        alog(LOG_ERROR, 0, "StartDiscoveryService refused: a discovery service is live or still tearing down");
        return ALMEVIO_ERR_BUSY;
    }
    if (pthread_create(&s->thread, NULL, discovery_thread, s) != 0) {
        unlock();
        alog(LOG_ERROR, 0, "StartDiscoveryService: no thread");
        return ALMEVIO_ERR_NO_MEMORY;
    }
    s->started = 1;
    g_live_discovery = s;
    unlock();
    return ALMEVIO_OK;
}

static void release_discovery(discovery *s, released_cb on_released, void *ctx, int wait)
{
    if (s == NULL)
        return;
    lock();
    if (!s->started) {
        unlock();
        free(s);
        if (on_released != NULL)
            on_released(ctx, 0);
        return;
    }
    s->stop = 1;
    pthread_cond_broadcast(&g_cond);
    if (!wait || pthread_equal(s->thread, pthread_self())) {
        /* The thread frees the service and acknowledges after its last discovered callback. */
        s->self_free = 1;
        s->on_released = on_released;
        s->released_ctx = ctx;
        pthread_detach(s->thread);
        unlock();
        return;
    }
    unlock();
    pthread_join(s->thread, NULL);
    free(s);
}

EXPORT void ReleaseDiscoveryService(void *ptr)
{
    release_discovery(ptr, NULL, NULL, 1);
}

EXPORT void ReleaseDiscoveryServiceWithContext(void *ptr, void *releasedCallback, void *context)
{
    release_discovery(ptr, (released_cb)releasedCallback, context, 0);
}

/* ---- Logging ---- */

EXPORT void RegisterLogHandler(void *logHandlerPtr)
{
    pthread_mutex_lock(&g_log_lock);
    g_log_handler = (log_cb)logHandlerPtr;
    pthread_mutex_unlock(&g_log_lock);
}

EXPORT void RegisterLogLevelHandler(void *logHandlerPtr)
{
    pthread_mutex_lock(&g_log_lock);
    g_log_level_handler = (log_level_cb)logHandlerPtr;
    pthread_mutex_unlock(&g_log_lock);
}

EXPORT void DisableGarsanixLog(void)
{
    g_garsanix_log = 0;
}

EXPORT void EnableGarsanixLog(void)
{
    g_garsanix_log = 1;
}

/*
 * Stand-in for the Windows API and C runtime functions that the bridge's externs name
 * (src/Module1.cs): the bridge's .config maps KERNEL32.dll, USER32.dll, msvcrt.dll ... here.
 * It holds only what the bridge calls. Wide strings are Windows' 16-bit UTF-16 (glibc's wchar_t
 * is 32-bit, so its own wcs* functions are not used). Heap blocks come from one arena below
 * 2 GiB, because the bridge and the interpreter keep pointers in 32-bit slots; the stand-in
 * interpreter builds its pockets there too.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <locale.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/syscall.h>
#include <time.h>
#include <unistd.h>

/* glibc's case mapping, declared here: <wctype.h> would clash with the 16-bit forms below. */
unsigned int towupper_l(unsigned int, locale_t);
unsigned int towlower_l(unsigned int, locale_t);
int iswalpha_l(unsigned int, locale_t);

typedef uint16_t wc;

/* ---- the low arena ---- */

#define ARENA_SIZE 0x40000000UL
#define CLASSES 27

static char *arena, *arena_top;
static void *free_list[CLASSES];
static pthread_mutex_t heap_lock = PTHREAD_MUTEX_INITIALIZER;

static void arena_init(void)
{
    for (uintptr_t base = 0x40000000UL; base >= 0x10000000UL; base -= 0x10000000UL) {
        void *p = mmap((void *)base, ARENA_SIZE, PROT_READ | PROT_WRITE,
                       MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE | MAP_FIXED_NOREPLACE, -1, 0);
        if (p != MAP_FAILED) {
            arena = arena_top = p;
            return;
        }
    }
    abort();
}

/*
 * Each block has a 16-byte header: its size class, and the link while it is free, so that the
 * block's own bytes stay as they were after it is freed.
 */
void *HeapAlloc(void *heap, uint32_t flags, uint32_t size)
{
    static pthread_once_t once = PTHREAD_ONCE_INIT;
    pthread_once(&once, arena_init);
    int k = 0;
    while (((size_t)32 << k) < (size_t)size + 16)
        k++;
    pthread_mutex_lock(&heap_lock);
    char *b = free_list[k];
    if (b)
        free_list[k] = *(void **)(b + 8);
    else if (arena_top + ((size_t)32 << k) <= arena + ARENA_SIZE) {
        b = arena_top;
        arena_top += (size_t)32 << k;
    }
    pthread_mutex_unlock(&heap_lock);
    if (!b)
        return 0;
    *(uint64_t *)b = k;
    if (flags & 8) /* HEAP_ZERO_MEMORY */
        memset(b + 16, 0, ((size_t)32 << k) - 16);
    return b + 16;
}

int HeapFree(void *heap, uint32_t flags, void *p)
{
    if (!p)
        return 1;
    char *b = (char *)p - 16;
    int k = (int)*(uint64_t *)b;
    pthread_mutex_lock(&heap_lock);
    *(void **)(b + 8) = free_list[k];
    free_list[k] = b;
    pthread_mutex_unlock(&heap_lock);
    return 1;
}

void *GetProcessHeap(void) { return (void *)1; }
void *malloc(size_t n) { return HeapAlloc(0, 0, (uint32_t)n); }
void free(void *p) { HeapFree(0, 0, p); }

/* ---- wide strings ---- */

static size_t wlen(const wc *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    return n;
}

static const wc *wfind(const wc *set, wc c)
{
    for (; *set; set++)
        if (*set == c)
            return set;
    return 0;
}

uint32_t wcscspn(const wc *s, const wc *set)
{
    size_t n = 0;
    while (s[n] && !wfind(set, s[n]))
        n++;
    return (uint32_t)n;
}

uint32_t wcsspn(const wc *s, const wc *set)
{
    size_t n = 0;
    while (s[n] && wfind(set, s[n]))
        n++;
    return (uint32_t)n;
}

wc *wcspbrk(const wc *s, const wc *set)
{
    s += wcscspn(s, set);
    return *s ? (wc *)s : 0;
}

wc *wcschr(const wc *s, wc c)
{
    for (;; s++) {
        if (*s == c)
            return (wc *)s;
        if (!*s)
            return 0;
    }
}

wc *wcsrchr(const wc *s, wc c)
{
    const wc *r = 0;
    for (;; s++) {
        if (*s == c)
            r = s;
        if (!*s)
            return (wc *)r;
    }
}

int wcsncmp(const wc *a, const wc *b, uint32_t n)
{
    for (; n; n--, a++, b++)
        if (*a != *b || !*a)
            return *a < *b ? -1 : *a > *b;
    return 0;
}

static locale_t c_locale(void)
{
    static locale_t loc;
    if (!loc)
        loc = newlocale(LC_CTYPE_MASK, "C.UTF-8", 0);
    return loc;
}

uint16_t towupper(uint16_t c) { return (uint16_t)towupper_l(c, c_locale()); }
uint16_t towlower(uint16_t c) { return (uint16_t)towlower_l(c, c_locale()); }
int iswalpha(uint16_t c) { return iswalpha_l(c, c_locale()) ? 1 : 0; }

int wcsnicmp(const wc *a, const wc *b, uint32_t n)
{
    for (; n; n--, a++, b++) {
        wc x = towlower(*a), y = towlower(*b);
        if (x != y || !x)
            return x < y ? -1 : x > y;
    }
    return 0;
}

wc *wcsstr(const wc *s, const wc *t)
{
    size_t n = wlen(t);
    for (; *s; s++)
        if (!wcsncmp(s, t, (uint32_t)n))
            return (wc *)s;
    return n ? 0 : (wc *)s;
}

wc *wcsncpy(wc *d, const wc *s, uint32_t n)
{
    uint32_t i = 0;
    for (; i < n && s[i]; i++)
        d[i] = s[i];
    for (; i < n; i++)
        d[i] = 0;
    return d;
}

wc *wcsncat(wc *d, const wc *s, uint32_t n)
{
    wc *e = d + wlen(d);
    while (n-- && *s)
        *e++ = *s++;
    *e = 0;
    return d;
}

/* The three-argument form: *ctx keeps the place between calls. */
wc *wcstok(wc *s, const wc *delim, wc **ctx)
{
    if (!s)
        s = *ctx;
    s += wcsspn(s, delim);
    if (!*s) {
        *ctx = s;
        return 0;
    }
    wc *e = s + wcscspn(s, delim);
    if (*e)
        *e++ = 0;
    *ctx = e;
    return s;
}

/* Numbers: the text is narrowed to bytes (only ASCII can be part of a number) and parsed. */
#define NARROW(s, buf)                                                                             \
    char buf[128];                                                                                 \
    size_t buf##n = 0;                                                                             \
    while (buf##n < sizeof buf - 1 && s[buf##n] && s[buf##n] < 128) {                               \
        buf[buf##n] = (char)s[buf##n];                                                             \
        buf##n++;                                                                                  \
    }                                                                                              \
    buf[buf##n] = 0

double wcstod(const wc *s, wc **end)
{
    NARROW(s, buf);
    char *e;
    double d = strtod(buf, &e);
    if (end)
        *end = (wc *)s + (e - buf);
    return d;
}

/* Windows' long is 32-bit. */
int32_t wcstol(const wc *s, wc **end, int base)
{
    NARROW(s, buf);
    char *e;
    long long v = strtoll(buf, &e, base);
    if (end)
        *end = (wc *)s + (e - buf);
    if (v > INT32_MAX || v < INT32_MIN) {
        errno = ERANGE;
        return v > 0 ? INT32_MAX : INT32_MIN;
    }
    return (int32_t)v;
}

uint32_t wcstoul(const wc *s, wc **end, int base)
{
    NARROW(s, buf);
    char *e;
    unsigned long long v = strtoull(buf, &e, base);
    if (end)
        *end = (wc *)s + (e - buf);
    if (v > UINT32_MAX && (long long)v > 0) {
        errno = ERANGE;
        return UINT32_MAX;
    }
    return (uint32_t)v;
}

/* As Windows: a negative value gets a sign only in radix 10. */
wc *_ltow(int32_t v, wc *out, int radix)
{
    char tmp[40];
    int n = 0, neg = radix == 10 && v < 0;
    uint32_t u = neg ? 0u - (uint32_t)v : (uint32_t)v;
    do {
        int d = (int)(u % (uint32_t)radix);
        tmp[n++] = (char)(d < 10 ? '0' + d : 'a' + d - 10);
        u /= (uint32_t)radix;
    } while (u);
    wc *o = out;
    if (neg)
        *o++ = '-';
    while (n)
        *o++ = (wc)tmp[--n];
    *o = 0;
    return out;
}

wc *_itow(int32_t v, wc *out, int radix) { return _ltow(v, out, radix); }

int *_errno(void) { return &errno; }

/* ---- threads ---- */

void Sleep(uint32_t ms)
{
    struct timespec t = {ms / 1000, (long)(ms % 1000) * 1000000L};
    nanosleep(&t, 0);
}

uint32_t GetCurrentThreadId(void) { return (uint32_t)syscall(SYS_gettid); }

/* Semaphores and events: signalled while count > 0; a wait takes one unless the event is manual. */
typedef struct {
    pthread_mutex_t m;
    pthread_cond_t c;
    int32_t count, max, manual;
} waitable;

static waitable *new_waitable(int32_t count, int32_t max, int32_t manual)
{
    waitable *w = HeapAlloc(0, 8, sizeof *w);
    pthread_mutex_init(&w->m, 0);
    pthread_cond_init(&w->c, 0);
    w->count = count;
    w->max = max;
    w->manual = manual;
    return w;
}

void *CreateSemaphoreW(void *sa, int32_t initial, int32_t max, const wc *name) { return new_waitable(initial, max, 0); }
void *CreateEventW(void *sa, int32_t manual, int32_t initial, const wc *name) { return new_waitable(initial != 0, 1, manual != 0); }

int ReleaseSemaphore(void *h, int32_t n, int32_t *prev)
{
    waitable *w = h;
    pthread_mutex_lock(&w->m);
    if (prev)
        *prev = w->count;
    int ok = w->count + n <= w->max;
    if (ok) {
        w->count += n;
        pthread_cond_broadcast(&w->c);
    }
    pthread_mutex_unlock(&w->m);
    return ok;
}

int SetEvent(void *h)
{
    waitable *w = h;
    pthread_mutex_lock(&w->m);
    w->count = 1;
    pthread_cond_broadcast(&w->c);
    pthread_mutex_unlock(&w->m);
    return 1;
}

/* 0 when signalled, 0x102 (WAIT_TIMEOUT) after ms milliseconds; 0xFFFFFFFF waits for ever. */
uint32_t WaitForSingleObject(void *h, uint32_t ms)
{
    waitable *w = h;
    struct timespec until;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += ms / 1000;
    until.tv_nsec += (long)(ms % 1000) * 1000000L;
    if (until.tv_nsec >= 1000000000L) {
        until.tv_sec++;
        until.tv_nsec -= 1000000000L;
    }
    pthread_mutex_lock(&w->m);
    while (w->count == 0)
        if (ms == 0xFFFFFFFFu)
            pthread_cond_wait(&w->c, &w->m);
        else if (pthread_cond_timedwait(&w->c, &w->m, &until)) {
            pthread_mutex_unlock(&w->m);
            return 0x102;
        }
    if (!w->manual)
        w->count--;
    pthread_mutex_unlock(&w->m);
    return 0;
}

/* No thread here has a message queue: posting only tells whether the thread is still there. */
int PostThreadMessageW(uint32_t tid, uint32_t msg, uint32_t wparam, int32_t lparam)
{
    char path[64];
    snprintf(path, sizeof path, "/proc/self/task/%u", tid);
    return access(path, F_OK) == 0;
}

/*
 * The registry: read-only, from the file that TELSALIN_REGISTRY names, one value a line as
 * HKEY_LOCAL_MACHINE\Key\Path\ValueName=text. Without the file no key is found. As on 64-bit
 * Windows, the 32-bit view (KEY_WOW64_32KEY) of HKEY_LOCAL_MACHINE\SOFTWARE is under Wow6432Node.
 */
typedef struct {
    char path[512];
} regkey;

static const char *hive(uintptr_t h)
{
    switch ((uint32_t)h) {
    case 0x80000000u: return "HKEY_CLASSES_ROOT";
    case 0x80000001u: return "HKEY_CURRENT_USER";
    case 0x80000002u: return "HKEY_LOCAL_MACHINE";
    default: return 0;
    }
}

static void narrow(char *out, size_t n, const wc *s)
{
    size_t i = 0;
    for (; s && s[i] && i + 1 < n; i++)
        out[i] = (char)s[i];
    out[i] = 0;
}

/* The data of value path\name in the registry file, or 0. */
static char *reg_find(const char *path, const char *name, char *line, size_t n)
{
    const char *file = getenv("TELSALIN_REGISTRY");
    FILE *f = file ? fopen(file, "r") : 0;
    if (!f)
        return 0;
    char want[1100];
    snprintf(want, sizeof want, "%s\\%s=", path, name);
    char *found = 0;
    while (!found && fgets(line, (int)n, f))
        if (!strncasecmp(line, want, strlen(want))) {
            found = line + strlen(want);
            found[strcspn(found, "\r\n")] = 0;
        }
    fclose(f);
    return found;
}

int32_t RegOpenKeyExW(void *h, const wc *sub, uint32_t options, uint32_t sam, void **out)
{
    char s[400], path[512];
    narrow(s, sizeof s, sub);
    const char *root = hive((uintptr_t)h);
    if (root && (sam & 0x200) && !strncasecmp(s, "SOFTWARE\\", 9))
        snprintf(path, sizeof path, "%s\\SOFTWARE\\Wow6432Node\\%s", root, s + 9);
    else
        snprintf(path, sizeof path, "%s\\%s", root ? root : ((regkey *)h)->path, s);
    char line[1200], prefix[520];
    snprintf(prefix, sizeof prefix, "%s\\", path);
    const char *file = getenv("TELSALIN_REGISTRY");
    FILE *f = file ? fopen(file, "r") : 0;
    int found = 0;
    while (f && !found && fgets(line, sizeof line, f))
        found = !strncasecmp(line, prefix, strlen(prefix));
    if (f)
        fclose(f);
    if (!found)
        return 2; /* ERROR_FILE_NOT_FOUND */
    regkey *k = HeapAlloc(0, 8, sizeof *k);
    strcpy(k->path, path);
    *out = k;
    return 0;
}

/* A string value (REG_SZ, type 1) as UTF-16 with its terminator; *size is in bytes. */
int32_t RegQueryValueExW(void *key, const wc *name, uint32_t *reserved, uint32_t *type, uint8_t *data, uint32_t *size)
{
    char n[256], line[1200];
    narrow(n, sizeof n, name);
    char *value = reg_find(((regkey *)key)->path, n, line, sizeof line);
    if (!value)
        return 2;
    uint32_t need = (uint32_t)(strlen(value) + 1) * 2;
    if (type)
        *type = 1;
    if (data && size && *size < need) {
        *size = need;
        return 234; /* ERROR_MORE_DATA */
    }
    if (data)
        for (size_t i = 0; i <= strlen(value); i++)
            ((wc *)data)[i] = (unsigned char)value[i];
    if (size)
        *size = need;
    return 0;
}

int32_t RegCloseKey(void *key)
{
    HeapFree(0, 0, key);
    return 0;
}

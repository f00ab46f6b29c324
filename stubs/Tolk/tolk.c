/*
 * Stand-in for the Tolk screen-reader library and for the kernel32 calls the mod
 * makes (LoadLibraryW, GetProcAddress, FreeLibrary, GetConsoleWindow). The build
 * compiles it with gcc (see Tolk.targets). It is not Tolk and not Windows: speech
 * is printed to stdout as "SPEAK: <text>" lines.
 */
#include <dlfcn.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

static bool loaded;
static const uint16_t reader_name[] = u"Speech stand-in";

/* Convert a NUL-terminated UTF-16 string to a malloc'd UTF-8 string. */
static char *utf16_to_utf8(const uint16_t *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1);
    if (!out)
        return NULL;
    char *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c <= 0xDBFF && s[i + 1] >= 0xDC00 && s[i + 1] <= 0xDFFF) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
            i++;
        } else if (c >= 0xD800 && c <= 0xDFFF) {
            c = 0xFFFD; /* unpaired surrogate */
        }
        if (c < 0x80) {
            *p++ = (char)c;
        } else if (c < 0x800) {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        } else {
            *p++ = (char)(0xF0 | (c >> 18));
            *p++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = '\0';
    return out;
}

/* kernel32 */

void *LoadLibraryW(const uint16_t *path)
{
    if (!path)
        return NULL;
    char *utf8 = utf16_to_utf8(path);
    if (!utf8)
        return NULL;
    void *module = dlopen(utf8, RTLD_NOW);
    free(utf8);
    return module;
}

void *GetProcAddress(void *module, const char *name)
{
    return dlsym(module, name);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}

void *GetConsoleWindow(void)
{
    return NULL;
}

/* Tolk */

void Tolk_Load(void)
{
    loaded = true;
}

void Tolk_Unload(void)
{
    loaded = false;
}

bool Tolk_IsLoaded(void)
{
    return loaded;
}

bool Tolk_Output(const uint16_t *str, bool interrupt)
{
    if (!loaded || !str)
        return false;
    char *utf8 = utf16_to_utf8(str);
    if (!utf8)
        return false;
    printf("SPEAK: %s%s\n", utf8, interrupt ? " [interrupt]" : "");
    fflush(stdout);
    free(utf8);
    return true;
}

bool Tolk_Silence(void)
{
    return loaded;
}

const uint16_t *Tolk_DetectScreenReader(void)
{
    return reader_name;
}

bool Tolk_HasSpeech(void)
{
    return true;
}

bool Tolk_HasBraille(void)
{
    return false;
}

void Tolk_TrySAPI(bool trySapi)
{
    (void)trySapi;
}

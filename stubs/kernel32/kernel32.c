/* Stand-in for the kernel32.dll calls the project makes (library loading and the DLL search
 * folder), mapped onto dlopen/dlsym/dlclose; wired to "kernel32.dll" by a dllmap in
 * UiPath.Terminal.dll.config. Strings marked Unicode in the C# declarations arrive as UTF-16. */
#include <dlfcn.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

static char dll_directory[PATH_MAX];

static void to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    for (; in && *in && n + 4 < size; in++) {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++in - 0xDC00);
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = 0xC0 | (c >> 6); out[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[n++] = 0xE0 | (c >> 12); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
        else { out[n++] = 0xF0 | (c >> 18); out[n++] = 0x80 | ((c >> 12) & 0x3F); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
    }
    out[n] = 0;
}

int SetDllDirectoryW(const uint16_t *path)
{
    to_utf8(path, dll_directory, sizeof dll_directory);
    return 1;
}

int SetDllDirectory(const uint16_t *path) { return SetDllDirectoryW(path); }

/* Copies the folder (ASCII paths) into the caller's buffer; returns its length, 0 when unset. */
int GetDllDirectoryW(int size, uint16_t *buffer)
{
    int n = (int)strlen(dll_directory);
    if (n == 0 || n >= size) return n == 0 ? 0 : n + 1;
    for (int i = 0; i <= n; i++) buffer[i] = (unsigned char)dll_directory[i];
    return n;
}

int GetDllDirectory(int size, uint16_t *buffer) { return GetDllDirectoryW(size, buffer); }

/* A bare file name is looked for in the DLL folder first, as the Windows search order does. */
void *LoadLibraryA(const char *name)
{
    if (!name) return NULL;
    if (!strchr(name, '/') && dll_directory[0]) {
        char path[PATH_MAX];
        snprintf(path, sizeof path, "%s/%s", dll_directory, name);
        void *handle = dlopen(path, RTLD_NOW);
        if (handle) return handle;
    }
    return dlopen(name, RTLD_NOW);
}

void *LoadLibrary(const char *name) { return LoadLibraryA(name); }

void *GetProcAddress(void *module, const char *name) { return module ? dlsym(module, name) : NULL; }

int FreeLibrary(void *module) { return module && dlclose(module) == 0; }

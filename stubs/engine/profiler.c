/* Stand-in for the engine's native profiler, MockWeaver.dll and ProfileLinker.dll: the build
 * compiles this file with gcc into both file names. The real profiler is not rebuilt; only its
 * COM self-registration is. DllRegisterServer records the engine's in-process server,
 * HKCR\CLSID\{E1A6A8C8-C7FA-4F97-843F-83F638EA4248}\InprocServer32, whose default value is the
 * full path of the file it was loaded from; DllUnregisterServer removes that key. Both write
 * Mono's file registry: $MONO_REGISTRY_PATH when set, else /etc/mono/registry. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define S_OK 0
#define E_FAIL ((int)0x80004005)
#define CLSID_DIR "/ClassesRoot/clsid/{e1a6a8c8-c7fa-4f97-843f-83f638ea4248}"

static void key_dir(char *dir, size_t size, const char *subkey)
{
    const char *root = getenv("MONO_REGISTRY_PATH");
    snprintf(dir, size, "%s" CLSID_DIR "%s", root && *root ? root : "/etc/mono/registry", subkey);
}

int DllRegisterServer(void)
{
    Dl_info info;
    char dir[4096], file[4200], *path, *p;
    FILE *values;
    int written;
    if (!dladdr((void *)DllRegisterServer, &info) || !(path = realpath(info.dli_fname, NULL)))
        return E_FAIL;
    key_dir(dir, sizeof dir, "/inprocserver32");
    for (p = strchr(dir + 1, '/'); p; p = strchr(p + 1, '/')) {
        *p = 0;
        mkdir(dir, 0755);
        *p = '/';
    }
    snprintf(file, sizeof file, "%s/values.xml", dir);
    if ((mkdir(dir, 0755) != 0 && errno != EEXIST) || !(values = fopen(file, "w"))) {
        free(path);
        return E_FAIL;
    }
    fputs("<values><value name=\"\" type=\"string\">", values);
    for (p = path; *p; p++)
        if (*p == '&') fputs("&amp;", values);
        else if (*p == '<') fputs("&lt;", values);
        else fputc(*p, values);
    fputs("</value></values>", values);
    written = fclose(values) == 0;
    free(path);
    return written ? S_OK : E_FAIL;
}

int DllUnregisterServer(void)
{
    char dir[4096], file[4200];
    key_dir(dir, sizeof dir, "/inprocserver32");
    snprintf(file, sizeof file, "%s/values.xml", dir);
    if ((unlink(file) != 0 && errno != ENOENT) || (rmdir(dir) != 0 && errno != ENOENT))
        return E_FAIL;
    key_dir(dir, sizeof dir, "");
    rmdir(dir); /* the CLSID key too, once nothing else is under it */
    return S_OK;
}

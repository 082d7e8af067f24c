/* Stand-in for Windows' regsvr32.exe, which Deploy/Utils.RegisterDll starts by the quoted name
 * "regsvr32.exe" from the system folder (empty under Mono): the build compiles this file with gcc
 * under that name. Given "/s" and one path, it loads the named file (backslashes read as slashes),
 * calls its DllRegisterServer and exits 0 when that returns S_OK; without /s it also says so. */
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

int main(int argc, char **argv)
{
    int silent = 0, i, result = 1;
    char *path = NULL, *p;
    void *library;
    int (*registerServer)(void);
    for (i = 1; i < argc; i++)
        if (strcmp(argv[i], "/s") == 0) silent = 1;
        else path = argv[i];
    if (path) {
        for (p = path; *p; p++)
            if (*p == '\\') *p = '/';
        if ((library = dlopen(path, RTLD_NOW)) &&
            (registerServer = (int (*)(void))dlsym(library, "DllRegisterServer")))
            result = registerServer() != 0;
    }
    if (!silent)
        printf("DllRegisterServer in %s %s.\n", path ? path : "(no file)", result ? "failed" : "succeeded");
    return result;
}

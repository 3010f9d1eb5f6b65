/* Replacement for the three kernel32 calls that src/WinIO.cs imports, for Linux where there is
 * no kernel32: each hands on to the dynamic loader. BOOL is an int, non-zero for true. */
#include <dlfcn.h>

void *LoadLibrary(const char *name)
{
    return dlopen(name, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *name)
{
    return dlsym(module, name);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}

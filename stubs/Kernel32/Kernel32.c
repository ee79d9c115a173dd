/* Stand-in for Windows' Kernel32.dll: the one function that the connector calls, RtlMoveMemory, copying
   from a 32-bit address that the AnvizNew stand-in handed out. The build compiles it with gcc into a
   shared library named Kernel32.dll, beside the assemblies of each project that uses the connector. */
#include <stdint.h>
#include <string.h>

int RtlMoveMemory(void *destination, int source, int length)
{
    memmove(destination, (const void *)(uintptr_t)(uint32_t)source, (size_t)length);
    return 1;
}

/*
 * Stand-in for the one member of Windows' user32 that frmHelp calls: RegisterWindowMessage.
 * Mono has no user32, so NativeMethods.WM_SHOWME could not be set. Built into libuser32.so,
 * which Mono finds on LD_LIBRARY_PATH. Like the real one it gives every process the same id for
 * the same name (names compared without case), in the registered-message range 0xC000 to 0xFFFF.
 */
#include <ctype.h>

int RegisterWindowMessage(const char *name)
{
    unsigned int hash = 2166136261u;
    for (; *name; name++)
    {
        hash = (hash ^ (unsigned char)tolower((unsigned char)*name)) * 16777619u;
    }
    return 0xC000 + (int)(hash % 0x4000);
}

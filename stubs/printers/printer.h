/* Stand-in for the receipt printers' native libraries (shared by the .c files here): what a call
   would print is appended to $NFCE_PRINTER_DIR/<library>.txt (default /tmp/<library>.txt); calls
   that print nothing append one "[call args]" line. Nothing is sent to a device. */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>

static void printer_log(const char *lib, const char *fmt, ...)
{
    char path[4096];
    const char *dir = getenv("NFCE_PRINTER_DIR");
    snprintf(path, sizeof path, "%s/%s.txt", dir && *dir ? dir : "/tmp", lib);
    FILE *f = fopen(path, "ab");
    if (!f) return;
    va_list ap;
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fclose(f);
}

#define S(s) ((s) ? (s) : "")

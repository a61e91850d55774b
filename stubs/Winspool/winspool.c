/* Stand-in for winspool.drv, the Windows print spooler (OpenPrinterW, StartDocPrinterW,
 * StartPagePrinter, WritePrinter, EndPagePrinter, EndDocPrinter, ClosePrinter as
 * dortarel/Printing/RawPrinterHelper calls them). Mono reaches it through the <dllmap> in
 * App.exe.config. What a printer is sent is appended to <printer>.txt in the folder named by the
 * environment variable WINSPOOL_PRINT_DIR (else Printouts in the working folder).
 * Build: gcc -shared -fPIC -o stubs/Winspool/bin/libwinspool.so stubs/Winspool/winspool.c */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <sys/stat.h>

typedef struct { FILE *file; } printer;

/* UTF-16 (as Mono passes CharSet.Unicode strings) to UTF-8. */
static void to_utf8(const uint16_t *s, char *out, size_t size)
{
    size_t n = 0;
    for (; s && *s && n + 4 < size; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[1] - 0xDC00);
            s++;
        }
        if (c == '/' || c == '\\' || c == ':') c = '_';
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = 0xC0 | (c >> 6); out[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[n++] = 0xE0 | (c >> 12); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
        else { out[n++] = 0xF0 | (c >> 18); out[n++] = 0x80 | ((c >> 12) & 0x3F); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
    }
    out[n] = 0;
}

int OpenPrinterW(const uint16_t *name, void **handle, void *defaults)
{
    char printerName[1024], path[4096];
    const char *dir = getenv("WINSPOOL_PRINT_DIR");
    if (!dir || !*dir) dir = "Printouts";
    to_utf8(name, printerName, sizeof printerName);
    if (!*printerName) return 0;
    mkdir(dir, 0777);
    snprintf(path, sizeof path, "%s/%s.txt", dir, printerName);
    FILE *file = fopen(path, "ab");
    if (!file) return 0;
    printer *p = malloc(sizeof *p);
    p->file = file;
    *handle = p;
    return 1;
}

int ClosePrinter(void *handle)
{
    printer *p = handle;
    if (!p) return 0;
    fclose(p->file);
    free(p);
    return 1;
}

int StartDocPrinterW(void *handle, int level, void *docInfo) { return handle != NULL; }
int EndDocPrinter(void *handle) { return handle != NULL; }
int StartPagePrinter(void *handle) { return handle != NULL; }
int EndPagePrinter(void *handle) { return handle != NULL; }

int WritePrinter(void *handle, const void *bytes, int count, int *written)
{
    printer *p = handle;
    *written = 0;
    if (!p) return 0;
    *written = (int)fwrite(bytes, 1, (size_t)count, p->file);
    fflush(p->file);
    return *written == count;
}

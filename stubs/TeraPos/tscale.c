/*
 * Stand-in for TScale_X10.dll, the TeraPOS scales' library (dortarel.Weighing.terapos.CppDLL), as
 * libTScale_X10.so behind a Mono <dllmap> in App.config. The folder named by the environment
 * setting TSCALE_DIR (default "tscale" in the working folder) holds one folder per scale address:
 *   SendToScale(ip) writes the files handed to AddFileToZip into TSCALE_DIR/<ip>/ (after
 *   AddDeleteAllProductToZip the scale's old files go first), as the scale would receive them;
 *   GetReportFile(cb, path, ip) copies the scale's sales TSCALE_DIR/<ip>/sales.csv (lines
 *   "order number,product id,price,quantity") to path and answers cb(0), or cb(-1) when the scale
 *   has none. StartServer answers 0. Only the members the program calls are here.
 */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef void (*connected_cb)(const char *connected_ip, const char *leave_ip);
typedef void (*file_cb)(int ret);

static char *files[64];
static int nfiles, deleteAll;

static const char *folder(void)
{
    const char *d = getenv("TSCALE_DIR");
    return d && *d ? d : "tscale";
}

static int copy(const char *from, const char *to)
{
    FILE *in = fopen(from, "rb"), *out;
    char buf[8192];
    size_t n;
    if (!in) return -1;
    out = fopen(to, "wb");
    if (!out) { fclose(in); return -1; }
    while ((n = fread(buf, 1, sizeof buf, in)) > 0) fwrite(buf, 1, n, out);
    fclose(in);
    return fclose(out) == 0 ? 0 : -1;
}

int StartServer(unsigned int port) { (void)port; return 0; }

void GetConnectedInfo(connected_cb cb) { (void)cb; }

int AddDeleteAllProductToZip(void) { deleteAll = 1; return 0; }

int AddFileToZip(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f || nfiles == 64) { if (f) fclose(f); return -1; }
    fclose(f);
    files[nfiles++] = strdup(path);
    return 0;
}

void ClearSetFile(void)
{
    while (nfiles > 0) free(files[--nfiles]);
    deleteAll = 0;
}

int SendToScale(const char *ip)
{
    char dir[4096], to[4096];
    int i, ret = 0;
    mkdir(folder(), 0777);
    snprintf(dir, sizeof dir, "%s/%s", folder(), ip);
    mkdir(dir, 0777);
    if (deleteAll) {
        DIR *d = opendir(dir);
        struct dirent *e;
        while (d && (e = readdir(d)))
            if (e->d_name[0] != '.' && strcmp(e->d_name, "sales.csv") != 0) {
                snprintf(to, sizeof to, "%s/%s", dir, e->d_name);
                remove(to);
            }
        if (d) closedir(d);
    }
    for (i = 0; i < nfiles; i++) {
        const char *base = strrchr(files[i], '/');
        snprintf(to, sizeof to, "%s/%s", dir, base ? base + 1 : files[i]);
        if (copy(files[i], to) != 0) ret = -1;
    }
    return ret;
}

void GetReportFile(file_cb cb, const char *save_file_path, const char *scale_ip)
{
    char from[4096];
    snprintf(from, sizeof from, "%s/%s/sales.csv", folder(), scale_ip);
    cb(copy(from, save_file_path));
}

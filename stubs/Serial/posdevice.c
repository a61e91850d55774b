/*
 * Stand-in for the POS terminals on a serial port (lordetra.Pos.Implementations: GenericPos,
 * GenericPos2728, Hugin.HuginCashRegister), the device at the far end of the serial stand-in:
 *   socat pty,link=/tmp/ttyPOS,raw,echo=0 EXEC:"posdevice generic pos.txt"
 * It reads what the program sends on stdin and rings each sale up in its journal (the file named,
 * or stdout). The program only writes to these terminals and reads nothing back, so the device
 * answers nothing on the line; what it refuses it writes to the journal as an error.
 *   generic: a record a sale, "PPPPPPPNNNNNC\r": 7-character barcode, 5 digits (quantity, or for
 *            the 2728 the amount, with 2 implied decimals) and a check digit (EAN weights 3/1
 *            from the right); a wrong check digit or length is refused.
 *   hugin:   records end "\n\r", a sale is two records: the PLU, then the line total in kurus.
 * It is also the weighing scale (dortarel.Weighing.WeighingHelper), on the serial stand-in or on
 * loopback TCP, where it listens itself on PORT (127.0.0.1; the program uses port 1001):
 *   posdevice scale MODEL NET [CONTAINER [PORT]]
 *   the load is NET kg of product in a CONTAINER kg dish (default 0). It sends the reading each
 *   second and at once on a poll ("$", "W"): "S%7.3fkg" + CRLF, S for stable (models 4, 5, 13,
 *   and the line reader over TCP), for model 7 "S%6.3fKG" + CRLF, for model 12 the bare "%7.3f". A tare command ("T",
 *   "<TK>", "KEY17", "TARE", on any connection) takes the container off, so it then reads NET.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <arpa/inet.h>
#include <netinet/in.h>
#include <sys/select.h>
#include <sys/socket.h>
#include <unistd.h>

static FILE *out;

static void generic(const char *r)
{
    size_t n = strlen(r), i;
    int sum = 0;
    for (i = 0; i < n; i++)
        if (r[i] < '0' || r[i] > '9') break;
    if (n != 13 || i < 12) { fprintf(out, "HATA kayit: %s\n", r); fflush(out); return; }
    for (i = 12; i >= 1; i--)
        sum += (r[i - 1] - '0') * (i % 2 == 0 ? 3 : 1);
    if ((10 - sum % 10) % 10 != r[12] - '0') { fprintf(out, "HATA kontrol hanesi: %s\n", r); fflush(out); return; }
    fprintf(out, "SATIS %.7s %.3s.%.2s\n", r, r + 7, r + 10);
    fflush(out);
}

/* The scale's reading, sent to out. */
static void reading(int out, int model, double load)
{
    char frame[32];
    int n = model == 12 ? snprintf(frame, sizeof frame, "%7.3f\r\n", load)
          : model == 7  ? snprintf(frame, sizeof frame, "S%6.3fKG\r\n", load)
                        : snprintf(frame, sizeof frame, "S%7.3fkg\r\n", load);
    if (write(out, frame, n) < 0) { }
}

static int scale(int model, double net, double container, int port)
{
    int in[16], n = 1, i, lsn = -1;
    char cmd[16][64];
    size_t len[16] = { 0 };
    double tare = 0;
    in[0] = 0;
    if (port > 0) {
        struct sockaddr_in a;
        int one = 1;
        memset(&a, 0, sizeof a);
        a.sin_family = AF_INET;
        a.sin_port = htons(port);
        a.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
        lsn = socket(AF_INET, SOCK_STREAM, 0);
        setsockopt(lsn, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
        if (bind(lsn, (struct sockaddr *)&a, sizeof a) < 0 || listen(lsn, 8) < 0) { perror("scale"); return 1; }
        n = 0;
    }
    for (;;) {
        fd_set fds;
        struct timeval tv = { 1, 0 };
        int max = lsn;
        FD_ZERO(&fds);
        if (lsn >= 0) FD_SET(lsn, &fds);
        for (i = 0; i < n; i++) { FD_SET(in[i], &fds); if (in[i] > max) max = in[i]; }
        if (select(max + 1, &fds, NULL, NULL, &tv) == 0) {
            for (i = 0; i < n; i++) reading(lsn >= 0 ? in[i] : 1, model, net + container - tare);
            continue;
        }
        if (lsn >= 0 && FD_ISSET(lsn, &fds) && n < 16) { in[n] = accept(lsn, NULL, NULL); len[n++] = 0; }
        for (i = 0; i < n; i++) {
            char c;
            if (!FD_ISSET(in[i], &fds)) continue;
            if (read(in[i], &c, 1) <= 0) {
                if (lsn < 0) return 0;
                close(in[i]);
                in[i] = in[--n];
                len[i] = len[n];
                memcpy(cmd[i], cmd[n], sizeof cmd[i]);
                i--;
                continue;
            }
            if (len[i] < sizeof cmd[i] - 1) cmd[i][len[i]++] = c;
            cmd[i][len[i]] = 0;
            if ((c == 'T' && len[i] == 1) || strstr(cmd[i], "<TK>") || strstr(cmd[i], "KEY17") || strstr(cmd[i], "TARE")) tare = container;
            if (c == '$' || c == 'W') reading(lsn >= 0 ? in[i] : 1, model, net + container - tare);
            if (c == '$' || c == 'W' || c == '\t' || c == '\n' || c == '\r' || c == '>') len[i] = 0;
        }
    }
}

int main(int argc, char **argv)
{
    const char *model = argc > 1 ? argv[1] : "generic";
    char rec[256], plu[256] = "";
    size_t len = 0;
    int c, hugin = strcmp(model, "hugin") == 0;
    if (strcmp(model, "scale") == 0)
        return argc > 3 ? scale(atoi(argv[2]), atof(argv[3]), argc > 4 ? atof(argv[4]) : 0, argc > 5 ? atoi(argv[5]) : 0) : 2;
    out = argc > 2 ? fopen(argv[2], "a") : stdout;
    if (!out) { perror(argv[2]); return 1; }
    setvbuf(stdin, NULL, _IONBF, 0);
    while ((c = getchar()) != EOF) {
        if (hugin ? c == '\n' : c == '\r') {
            rec[len] = 0;
            len = 0;
            if (!hugin) generic(rec);
            else if (!*plu) strcpy(plu, rec);
            else {
                long kurus = 0;
                sscanf(rec, "%ld", &kurus);
                fprintf(out, "SATIS PLU %s %ld.%02ld\n", plu, kurus / 100, kurus % 100);
                fflush(out);
                *plu = 0;
            }
        } else if (!(hugin && c == '\r' && len == 0) && len < sizeof rec - 1)
            rec[len++] = (char)c;
    }
    return 0;
}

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
 */
#include <stdio.h>
#include <string.h>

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

int main(int argc, char **argv)
{
    const char *model = argc > 1 ? argv[1] : "generic";
    char rec[256], plu[256] = "";
    size_t len = 0;
    int c, hugin = strcmp(model, "hugin") == 0;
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

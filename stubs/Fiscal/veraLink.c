/*
 * Stand-in for veraLink.dll, the Vera fiscal register's device library that VeraCashreg calls
 * through DllImport (SendToVera, initVera, closeVera, veraCihazEslestir, getSonReferansNo).
 * Mono maps veraLink.dll to this library (libveraLink.so beside App.exe) with the <dllmap> in
 * App.config. It plays a register that works: it takes the record VeraCashreg builds (one line
 * "department;name;quantity;price" a sale, then "cash;credit;discount;debit;0/1;ticket" and the
 * invoice fields), adds the sales up, takes the payments, prints the receipt into its journal
 * (veraLink.txt in the working folder, or VERALINK_JOURNAL) and answers
 * "cash;credit;discount;debit;0/1;status", status 0 when the receipt is printed, 1 when the
 * record has no sale, 2 when the payments do not cover the total.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static int lastReceipt = 0;

static FILE *journal(void)
{
    const char *path = getenv("VERALINK_JOURNAL");
    return fopen(path && *path ? path : "veraLink.txt", "a");
}

/* "12.50" as hundredths (1250); the record always uses '.' whatever the locale. */
static long amount(const char *s, int decimals)
{
    long whole = 0, frac = 0;
    int neg = 0, n = 0;
    if (*s == '-') { neg = 1; s++; }
    while (*s >= '0' && *s <= '9') whole = whole * 10 + (*s++ - '0');
    if (*s == '.') s++;
    while (n < decimals && *s >= '0' && *s <= '9') { frac = frac * 10 + (*s++ - '0'); n++; }
    while (n++ < decimals) frac *= 10;
    while (decimals-- > 0) whole *= 10;
    return neg ? -(whole + frac) : whole + frac;
}

/* Splits s on ';' in place into at most max fields; returns how many. */
static int fields(char *s, char **f, int max)
{
    int n = 0;
    f[n++] = s;
    while (*s && n < max) { if (*s == ';') { *s = 0; f[n++] = s + 1; } s++; }
    return n;
}

char *SendToVera(int satisTuruFis, const char *record)
{
    char *copy = strdup(record ? record : ""), *line, *save = NULL, *f[10];
    char *lines[256];
    int nlines = 0, sales = 0, status = 0, i;
    long total = 0; /* hundredths */
    for (line = strtok_r(copy, "\r\n", &save); line && nlines < 256; line = strtok_r(NULL, "\r\n", &save))
        lines[nlines++] = line;

    FILE *j = journal();
    char *reply = malloc(256);
    if (j) fprintf(j, "---- %s\n", satisTuruFis ? "FIS" : "FATURA");
    for (i = 0; i + 1 < nlines; i++) {
        if (fields(lines[i], f, 4) < 4) continue;
        long qty = amount(f[2], 3), price = amount(f[3], 2);
        total += (qty * price + 500) / 1000;
        sales++;
        if (j) fprintf(j, "%-20s %s x %s  DEPARTMAN %s\n", f[1], f[2], f[3], f[0]);
    }
    if (nlines == 0) { strcpy(reply, ";;;;;1"); if (j) fclose(j); free(copy); return reply; }

    int n = fields(lines[nlines - 1], f, 10);
    const char *cash = n > 0 ? f[0] : "0", *credit = n > 1 ? f[1] : "0", *disc = n > 2 ? f[2] : "0",
               *debit = n > 3 ? f[3] : "0", *flag = n > 4 ? f[4] : "0", *ticket = n > 5 ? f[5] : "0";
    long paid = amount(cash, 2) + amount(credit, 2) + amount(debit, 2) + amount(ticket, 2);
    total -= amount(disc, 2);
    if (sales == 0) status = 1;
    else if (paid < total) status = 2;
    else lastReceipt++;

    if (j) {
        fprintf(j, "TOPLAM %ld.%02ld  NAKIT %s  KREDI %s  INDIRIM %s  ACIK HESAP %s  TICKET %s\n",
                total / 100, labs(total % 100), cash, credit, disc, debit, ticket);
        if (n > 7 && *f[6]) fprintf(j, "FATURA %s  VKN/TCKN %s\n", f[6], f[7]);
        fprintf(j, status == 0 ? "FIS NO %d\n" : "HATA %d\n", status == 0 ? lastReceipt : status);
        fclose(j);
    }
    snprintf(reply, 256, "%s;%s;%s;%s;%s;%d", cash, credit, disc, debit, flag, status);
    free(copy);
    return reply;
}

void initVera(void)
{
    FILE *j = journal();
    if (j) { fprintf(j, "---- ACILIS\n"); fclose(j); }
}

void closeVera(void)
{
    FILE *j = journal();
    if (j) { fprintf(j, "---- KAPANIS\n"); fclose(j); }
}

int veraCihazEslestir(void)
{
    return 1;
}

int getSonReferansNo(void)
{
    return lastReceipt;
}

/*
 * Stand-in for shlwapi.dll's SHLoadIndirectString (the Windows shell's resolver of indirect strings
 * such as "@{PackageFullName?ms-resource://...}"). The strings it knows come from a UTF-8 text file
 * whose path the STORE_RESOURCES_FILE environment variable gives, one a line: the indirect string,
 * a tab, the text it resolves to. Strings come and go as UTF-16, as Mono marshals CharSet.Unicode.
 * An unknown string, a missing file or a too small buffer gives a failure HRESULT.
 */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define E_FAIL ((int32_t)0x80004005)
#define E_NOT_FOUND ((int32_t)0x80070490)

/* Converts inlen bytes; returns the bytes written, or -1. */
static long convert(const char *to, const char *from, const char *in, size_t inlen, char *out, size_t outlen)
{
    iconv_t cd = iconv_open(to, from);
    char *ip = (char *)in, *op = out;
    size_t il = inlen, ol = outlen;
    long written = iconv(cd, &ip, &il, &op, &ol) == (size_t)-1 ? -1 : (long)(outlen - ol);
    iconv_close(cd);
    return written;
}

int32_t SHLoadIndirectString(const uint16_t *source, uint16_t *out, uint32_t cch, void *reserved)
{
    const char *path = getenv("STORE_RESOURCES_FILE");
    char key[4096], line[8192];
    size_t n = 0;
    while (source[n])
        n++;
    long klen = convert("UTF-8", "UTF-16LE", (const char *)source, n * 2, key, sizeof key - 1);
    FILE *file = path && klen >= 0 && cch > 0 ? fopen(path, "r") : NULL;
    if (!file)
        return E_FAIL;
    key[klen] = 0;
    int32_t hr = E_NOT_FOUND;
    while (fgets(line, sizeof line, file))
    {
        char *tab = strchr(line, '\t');
        if (!tab)
            continue;
        *tab = 0;
        if (strcmp(line, key) != 0)
            continue;
        char *text = tab + 1;
        text[strcspn(text, "\r\n")] = 0;
        long bytes = convert("UTF-16LE", "UTF-8", text, strlen(text), (char *)out, (cch - 1) * 2);
        if (bytes < 0)
            hr = E_FAIL;
        else
        {
            out[bytes / 2] = 0;
            hr = 0;
        }
        break;
    }
    fclose(file);
    return hr;
}

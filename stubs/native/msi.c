/*
 * Stand-in for msi.dll's MsiQueryProductState (Windows Installer). The products it knows come from
 * a text file whose path the MSI_PRODUCTS_FILE environment variable gives, one a line: the braced
 * product code, a tab, the INSTALLSTATE number (5 installed, 1 advertised, 2 absent). A product
 * not in the file is unknown (-1), as with Windows Installer; a null code is invalid (-2).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

int32_t MsiQueryProductState(const char *product)
{
    const char *path = getenv("MSI_PRODUCTS_FILE");
    char line[512];
    int32_t state = -1;
    if (!product)
        return -2;
    FILE *file = path ? fopen(path, "r") : NULL;
    if (!file)
        return state;
    while (fgets(line, sizeof line, file))
    {
        char *tab = strchr(line, '\t');
        if (tab && (*tab = 0, strcasecmp(line, product) == 0))
        {
            state = atoi(tab + 1);
            break;
        }
    }
    fclose(file);
    return state;
}

/*
 * Stand-in for the one kernel32 call the program makes, GetPrivateProfileString: reads the value
 * of a key in a section of an INI file (names without regard to case). Mono loads it as
 * libkernel32.so from LD_LIBRARY_PATH; strings arrive as UTF-8.
 */
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *text)
{
    char *end;
    while (*text == ' ' || *text == '\t') text++;
    end = text + strlen(text);
    while (end > text && strchr(" \t\r\n", end[-1])) *--end = 0;
    return text;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *value, int size, const char *path)
{
    char line[4096], *text, *equals;
    int inSection = 0;
    FILE *file = path ? fopen(path, "r") : NULL;
    snprintf(value, size, "%s", def ? def : "");
    while (file && fgets(line, sizeof line, file))
    {
        text = trim(line);
        if (*text == '[')
        {
            text[strcspn(text, "]")] = 0;
            inSection = strcasecmp(text + 1, section) == 0;
        }
        else if (inSection && (equals = strchr(text, '=')))
        {
            *equals = 0;
            if (strcasecmp(trim(text), key) == 0)
            {
                snprintf(value, size, "%s", trim(equals + 1));
                break;
            }
        }
    }
    if (file) fclose(file);
    return (int)strlen(value);
}

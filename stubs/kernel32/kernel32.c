/* Stand-in for the two Windows kernel32 calls the project makes (GetPrivateProfileString and
   WritePrivateProfileString), built to libkernel32.so so that Mono's DllImport("kernel32") finds
   it beside the assemblies. Strings arrive as UTF-8; a '\' in a path is taken as '/'. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

static char *unixpath(const char *path)
{
    char *p = strdup(path ? path : ""), *c;
    for (c = p; *c; c++) if (*c == '\\') *c = '/';
    return p;
}

/* Reads the whole file; NULL when it is missing. */
static char *readall(const char *path)
{
    FILE *f = fopen(path, "rb");
    long n;
    char *buf;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    fseek(f, 0, SEEK_SET);
    buf = malloc(n + 1);
    n = (long)fread(buf, 1, n, f);
    buf[n] = 0;
    fclose(f);
    return buf;
}

/* Returns 1 when line is "[section]" (any case), 0 when another section, -1 when no section. */
static int issection(const char *line, const char *section)
{
    char tmp[1024], *t, *end;
    if (*line != '[') return -1;
    strncpy(tmp, line + 1, sizeof tmp - 1);
    tmp[sizeof tmp - 1] = 0;
    end = strchr(tmp, ']');
    if (end) *end = 0;
    t = trim(tmp);
    return strcasecmp(t, section) == 0;
}

/* Returns the value when line is "key=value" for this key (any case), else NULL. */
static char *keyvalue(char *line, const char *key)
{
    char *eq = strchr(line, '='), save;
    int same;
    if (!eq) return NULL;
    save = *eq;
    *eq = 0;
    same = strcasecmp(trim(line), key) == 0;
    *eq = save;
    return same ? trim(eq + 1) : NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    char *path = unixpath(file), *text = readall(path), *line, *next, *value = NULL;
    int in = 0;
    for (line = text; line && *line; line = next) {
        next = strchr(line, '\n');
        if (next) *next++ = 0;
        line = trim(line);
        if (*line == '[') { in = issection(line, section) == 1; continue; }
        if (in && (value = keyvalue(line, key))) break;
    }
    if (!value) value = (char *)(def ? def : "");
    if (size > 0) {
        strncpy(ret, value, size - 1);
        ret[size - 1] = 0;
    }
    free(text);
    free(path);
    return size > 0 ? (int)strlen(ret) : 0;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value,
                              const char *file)
{
    char *path = unixpath(file), *text = readall(path), *line, *next;
    FILE *out;
    int in = 0, found = 0, done = 0;
    out = fopen(path, "wb");
    if (!out) { free(text); free(path); return 0; }
    for (line = text; line && *line; line = next) {
        char copy[1024];
        next = strchr(line, '\n');
        if (next) *next++ = 0;
        strncpy(copy, line, sizeof copy - 1);
        copy[sizeof copy - 1] = 0;
        if (*trim(copy) == '[') {
            if (in && !done) { fprintf(out, "%s=%s\n", key, value); done = 1; }
            in = issection(trim(copy), section) == 1;
            found |= in;
        } else if (in && !done && keyvalue(copy, key)) {
            fprintf(out, "%s=%s\n", key, value);
            done = 1;
            continue;
        }
        fprintf(out, "%s\n", line);
    }
    if (!done) {
        if (!found) fprintf(out, "[%s]\n", section);
        fprintf(out, "%s=%s\n", key, value);
    }
    fclose(out);
    free(text);
    free(path);
    return 1;
}

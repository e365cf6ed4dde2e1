/* Stand-in for this project, not part of the product: the three Windows kernel32 profile (INI file)
 * functions that WmsConn.IniReader imports, for Mono on Linux, which has no kernel32. Mono's dllmap in
 * WMSService.dll.config points "kernel32.dll" at this library (libwmsprofile.so, built by
 * scripts/start.sh). Reads and writes real INI files with the Windows behaviour the class relies on:
 * section and key names match without regard to case, values are trimmed (and unquoted), a missing key
 * gives the default, a NULL key lists the section's key names (each ending in a zero, the list in two),
 * and writing a NULL value deletes the key, a NULL key the section. Strings arrive as UTF-8. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { char **line; int n; } Ini;

static char *trim(char *s) {
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

static void load(Ini *ini, const char *path) {
    char buf[4096];
    FILE *f = fopen(path, "r");
    ini->line = NULL; ini->n = 0;
    while (f && fgets(buf, sizeof buf, f)) {
        buf[strcspn(buf, "\r\n")] = 0;
        ini->line = realloc(ini->line, (ini->n + 1) * sizeof(char *));
        ini->line[ini->n++] = strdup(buf);
    }
    if (f) fclose(f);
}

static void unload(Ini *ini) {
    for (int i = 0; i < ini->n; i++) free(ini->line[i]);
    free(ini->line);
}

/* Is line i "[section]"? With section NULL: is it any section header? */
static int is_section(Ini *ini, int i, const char *section) {
    char tmp[4096], *s;
    snprintf(tmp, sizeof tmp, "%s", ini->line[i]);
    s = trim(tmp);
    if (*s != '[' || !strchr(s, ']')) return 0;
    *strchr(s, ']') = 0;
    return !section || strcasecmp(trim(s + 1), section) == 0;
}

/* The key of line i (into out), or 0 when the line holds no key=value. */
static int key_of(Ini *ini, int i, char *out, size_t size) {
    char *eq;
    snprintf(out, size, "%s", ini->line[i]);
    eq = strchr(out, '=');
    if (!eq || *trim(out) == ';') return 0;
    *eq = 0;
    memmove(out, trim(out), strlen(trim(out)) + 1);
    return 1;
}

/* First line of the section's body (or -1), and the end of the body in *end. */
static int find_section(Ini *ini, const char *section, int *end) {
    for (int i = 0; i < ini->n; i++) {
        if (is_section(ini, i, section)) {
            int j = i + 1;
            while (j < ini->n && !is_section(ini, j, NULL)) j++;
            *end = j;
            return i + 1;
        }
    }
    return -1;
}

static int copy_out(char *ret, int size, const char *s) {
    int len = (int)strlen(s);
    if (len > size - 1) len = size - 1;
    memcpy(ret, s, len);
    ret[len] = 0;
    return len;
}

int GetPrivateProfileStringA(const char *section, const char *key, const char *def, char *ret, int size,
                             const char *path) {
    Ini ini;
    char k[4096], *v, *value = NULL;
    int end, start, len = 0;
    if (!ret || size <= 0) return 0;
    load(&ini, path);
    start = section ? find_section(&ini, section, &end) : -1;
    if (!key) {  /* the section's key names, each ending in a zero, the list ending in two */
        ret[0] = 0;
        for (int i = start; start >= 0 && i < end; i++) {
            int n;
            if (!key_of(&ini, i, k, sizeof k)) continue;
            n = (int)strlen(k) + 1;
            if (len + n > size - 1) {  /* cut: as Windows, size - 2 and two zeros at the end */
                if (size >= 2) { memcpy(ret + len, k, size - 2 - len); ret[size - 2] = ret[size - 1] = 0; }
                unload(&ini);
                return size >= 2 ? size - 2 : 0;
            }
            memcpy(ret + len, k, n);
            len += n;
        }
        ret[len] = 0;
        unload(&ini);
        return len;
    }
    for (int i = start; start >= 0 && i < end && !value; i++) {
        if (key_of(&ini, i, k, sizeof k) && strcasecmp(k, key) == 0) {
            value = trim(strchr(ini.line[i], '=') + 1);
            v = value + strlen(value);
            if (v - value >= 2 && (*value == '"' || *value == '\'') && v[-1] == *value) {
                v[-1] = 0;
                value++;
            }
        }
    }
    if (!value) {
        snprintf(k, sizeof k, "%s", def ? def : "");
        value = trim(k);
    }
    len = copy_out(ret, size, value);
    unload(&ini);
    return len;
}

long GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size,
                             const char *path) {
    return GetPrivateProfileStringA(section, key, def, ret, size, path);
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path) {
    Ini ini;
    char k[4096];
    int end = 0, start, at = -1, ins = -1;
    FILE *f;
    if (!section || !path) return 0;
    load(&ini, path);
    start = find_section(&ini, section, &end);
    for (int i = start; start >= 0 && key && i < end && at < 0; i++)
        if (key_of(&ini, i, k, sizeof k) && strcasecmp(k, key) == 0) at = i;
    if (start >= 0 && key && val && at < 0)  /* a new key goes after the section's last line that is not blank */
        for (ins = end - 1; ins >= start && *trim(strcpy(k, ini.line[ins])) == 0; ins--) ;
    if (!(f = fopen(path, "w"))) { unload(&ini); return 0; }
    for (int i = 0; i < ini.n; i++) {
        if (start >= 0 && !key && i >= start - 1 && i < end) continue;  /* the section deleted */
        if (i == at) {
            if (val) fprintf(f, "%s=%s\n", key, val);  /* the key replaced, or deleted */
            continue;
        }
        fprintf(f, "%s\n", ini.line[i]);
        if (i == ins) fprintf(f, "%s=%s\n", key, val);
    }
    if (start < 0 && key && val) fprintf(f, "[%s]\n%s=%s\n", section, key, val);
    fclose(f);
    unload(&ini);
    return 1;
}

/* Stand-in for the Windows calls that Pdf995Routines makes through DllImport: kernel32's
   GetPrivateProfileString and WritePrivateProfileString, and shfolder's SHGetFolderPath.
   stubs/start-pdf995 builds it as libkernel32.so, with libshfolder.so beside it, next to
   Image2Pdf995.exe, where Mono looks for them. Paths come in Windows' form: a backslash
   is a folder separator. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

#define CSIDL_APPDATA 0x1a
#define CSIDL_COMMON_APPDATA 0x23
#define CSIDL_FLAG_CREATE 0x8000

static char *unix_path(const char *path)
{
    char *copy = strdup(path), *c;
    for (c = copy; *c; c++)
        if (*c == '\\')
            *c = '/';
    return copy;
}

/* The whole file as one string; NULL when it can't be read. */
static char *read_file(const char *path)
{
    char *text = NULL;
    size_t size = 0;
    FILE *f = fopen(path, "r");
    if (f && getdelim(&text, &size, '\0', f) < 0) {
        free(text);
        text = NULL;
    }
    if (f)
        fclose(f);
    return text;
}

/* Cuts the next line off *rest; NULL at the end. */
static char *next_line(char **rest)
{
    char *line = *rest, *end;
    if (!line || !*line)
        return NULL;
    end = strchr(line, '\n');
    if (end)
        *end++ = '\0';
    else
        end = line + strlen(line);
    *rest = end;
    return line;
}

/* Whether the text from start to end is the name, blanks around it and case aside. */
static int is_name(const char *start, const char *end, const char *name)
{
    while (start < end && isspace((unsigned char)*start))
        start++;
    while (end > start && isspace((unsigned char)end[-1]))
        end--;
    return end - start == (long)strlen(name) && !strncasecmp(start, name, end - start);
}

/* 0 for a line that is no [section] header, 2 for the header of this section, 1 for another. */
static int header(const char *line, const char *section)
{
    const char *start = strchr(line, '['), *end = start ? strchr(start, ']') : NULL;
    if (!start || !is_name(line, start, ""))
        return 0;
    return end && is_name(start + 1, end, section) ? 2 : 1;
}

/* The value of a "key=value" line when its key is this one, else NULL. */
static char *value_of(char *line, const char *key)
{
    char *eq = strchr(line, '=');
    return eq && is_name(line, eq, key) ? eq + 1 : NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *buffer, int size, const char *file)
{
    char *path = unix_path(file), *text = read_file(path), *rest = text, *line, *value = NULL;
    int in_section = 0, length;
    while (!value && (line = next_line(&rest))) {
        int kind = header(line, section);
        if (kind)
            in_section = kind == 2;
        else if (in_section)
            value = value_of(line, key);
    }
    if (value) {
        while (isspace((unsigned char)*value))
            value++;
        for (length = strlen(value); length > 0 && isspace((unsigned char)value[length - 1]); length--)
            ;
    } else {
        value = (char *)def;
        length = strlen(def);
    }
    if (length > size - 1)
        length = size - 1;
    memcpy(buffer, value, length);
    buffer[length] = '\0';
    free(text);
    free(path);
    return length;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    char *path = unix_path(file), *text = read_file(path), *rest = text, *line;
    int in_section = 0, done = 0;
    FILE *f = fopen(path, "w");
    free(path);
    if (!f) {
        free(text);
        return 0;
    }
    while ((line = next_line(&rest))) {
        int kind = header(line, section);
        if (in_section && !done && (kind || value_of(line, key))) {
            fprintf(f, "%s=%s\n", key, value);
            done = 1;
            if (!kind)
                continue;
        }
        if (kind)
            in_section = kind == 2;
        fprintf(f, "%s\n", line);
    }
    if (!done && !in_section)
        fprintf(f, "[%s]\n", section);
    if (!done)
        fprintf(f, "%s=%s\n", key, value);
    free(text);
    return fclose(f) == 0;
}

int SHGetFolderPath(void *owner, int folder, void *token, int flags, char *path)
{
    const char *dir = NULL;
    if ((folder & 0xff) == CSIDL_APPDATA)
        dir = getenv("APPDATA");
    else if ((folder & 0xff) == CSIDL_COMMON_APPDATA)
        dir = getenv("PROGRAMDATA");
    path[0] = '\0';
    if (!dir)
        return -1;
    snprintf(path, 260, "%s", dir);
    if (folder & CSIDL_FLAG_CREATE)
        mkdir(dir, 0777);
    return 0;
}

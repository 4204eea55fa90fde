/*
 * Stand-in for the Windows kernel32 private-profile (INI file) functions, which Mono lacks.
 * Called through [DllImport("kernel32")] by IniFile (NetworkModule, CharSet Ansi: Mono
 * passes UTF-8, found here under the A names) and NativeMethods (AutotuningModule, CharSet
 * Unicode: UTF-16, the W names); Mono tries the name with the A/W suffix when the plain name is
 * not exported. Files are read and written as UTF-8 text with CRLF line ends; sections and keys
 * match case-insensitively (ASCII); values are trimmed and lose one pair of enclosing quotes.
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* ---- file as a list of lines ---- */

typedef struct { char **line; int count; } ini_t;

static void ini_load(ini_t *ini, const char *path)
{
	FILE *f = fopen(path, "rb");
	char buf[4096];
	ini->line = NULL;
	ini->count = 0;
	if (!f)
		return;
	while (fgets(buf, sizeof buf, f)) {
		size_t n = strcspn(buf, "\r\n");
		buf[n] = 0;
		ini->line = realloc(ini->line, (ini->count + 1) * sizeof(char *));
		ini->line[ini->count++] = strdup(buf);
	}
	fclose(f);
}

static void ini_free(ini_t *ini)
{
	for (int i = 0; i < ini->count; i++)
		free(ini->line[i]);
	free(ini->line);
}

static int ini_save(ini_t *ini, const char *path)
{
	FILE *f = fopen(path, "wb");
	if (!f)
		return 0;
	for (int i = 0; i < ini->count; i++)
		if (ini->line[i])
			fprintf(f, "%s\r\n", ini->line[i]);
	return fclose(f) == 0;
}

static void ini_insert(ini_t *ini, int at, const char *text)
{
	ini->line = realloc(ini->line, (ini->count + 1) * sizeof(char *));
	memmove(ini->line + at + 1, ini->line + at, (ini->count - at) * sizeof(char *));
	ini->line[at] = strdup(text);
	ini->count++;
}

/* trimmed copy of s[0..n) */
static void trim(const char *s, size_t n, char *out, size_t outsize)
{
	while (n && isspace((unsigned char)*s)) { s++; n--; }
	while (n && isspace((unsigned char)s[n - 1])) n--;
	if (n >= outsize) n = outsize - 1;
	memcpy(out, s, n);
	out[n] = 0;
}

/* the section name if the line is a section header, else NULL */
static int section_of(const char *line, char *name, size_t size)
{
	const char *s = line, *e;
	while (isspace((unsigned char)*s)) s++;
	if (*s != '[' || !(e = strchr(s, ']')))
		return 0;
	trim(s + 1, e - s - 1, name, size);
	return 1;
}

/* index of the section header line, or -1 */
static int find_section(ini_t *ini, const char *section)
{
	char name[1024];
	for (int i = 0; i < ini->count; i++)
		if (ini->line[i] && section_of(ini->line[i], name, sizeof name) && !strcasecmp(name, section))
			return i;
	return -1;
}

/* splits an entry line into key and value; 0 for blank, comment or header lines */
static int entry_of(const char *line, char *key, size_t ksize, char *val, size_t vsize)
{
	const char *eq = strchr(line, '='), *s = line;
	char name[8];
	while (isspace((unsigned char)*s)) s++;
	if (!eq || *s == ';' || section_of(line, name, sizeof name))
		return 0;
	trim(line, eq - line, key, ksize);
	trim(eq + 1, strlen(eq + 1), val, vsize);
	size_t n = strlen(val);
	if (n >= 2 && (val[0] == '"' || val[0] == '\'') && val[n - 1] == val[0]) {
		memmove(val, val + 1, n - 2);
		val[n - 2] = 0;
	}
	return 1;
}

/* index of the key's line within the section starting at sec, or -1; *end = line after the
 * section's last entry */
static int find_key(ini_t *ini, int sec, const char *key, int *end)
{
	char k[1024], v[4096], name[8];
	int found = -1;
	*end = sec + 1;
	for (int i = sec + 1; i < ini->count && !section_of(ini->line[i], name, sizeof name); i++) {
		if (entry_of(ini->line[i], k, sizeof k, v, sizeof v)) {
			*end = i + 1;
			if (found < 0 && !strcasecmp(k, key))
				found = i;
		}
	}
	return found;
}

/* copies src to dst (size bytes incl. NUL); returns the count copied without the NUL */
static int copy_out(char *dst, const char *src, int size)
{
	int n = (int)strlen(src);
	if (size <= 0)
		return 0;
	if (n > size - 1)
		n = size - 1;
	memcpy(dst, src, n);
	dst[n] = 0;
	return n;
}

static int profile_string(const char *section, const char *key, const char *def, char *ret, int size, const char *path)
{
	ini_t ini;
	char k[1024], v[4096], d[4096];
	int sec, end, at, n;
	trim(def ? def : "", def ? strlen(def) : 0, d, sizeof d);
	if (!section || !key || !path)
		return copy_out(ret, d, size);
	ini_load(&ini, path);
	sec = find_section(&ini, section);
	at = sec < 0 ? -1 : find_key(&ini, sec, key, &end);
	if (at >= 0 && entry_of(ini.line[at], k, sizeof k, v, sizeof v))
		n = copy_out(ret, v, size);
	else
		n = copy_out(ret, d, size);
	ini_free(&ini);
	return n;
}

/* "key=value\0...key=value\0\0"; returns the count without the final NUL */
static int profile_section(const char *section, char *ret, int size, const char *path)
{
	ini_t ini;
	char k[1024], v[4096], name[8], entry[5200];
	int pos = 0, sec;
	if (size < 2)
		return 0;
	ret[0] = ret[1] = 0;
	if (!section || !path)
		return 0;
	ini_load(&ini, path);
	sec = find_section(&ini, section);
	for (int i = sec + 1; sec >= 0 && i < ini.count && !section_of(ini.line[i], name, sizeof name); i++) {
		if (!entry_of(ini.line[i], k, sizeof k, v, sizeof v))
			continue;
		snprintf(entry, sizeof entry, "%s=%s", k, v);
		int n = (int)strlen(entry);
		if (pos + n + 2 > size) {		/* truncated as Windows does: size - 2 */
			memcpy(ret + pos, entry, size - 2 - pos);
			pos = size - 2;
			ret[pos] = ret[pos + 1] = 0;
			break;
		}
		memcpy(ret + pos, entry, n + 1);
		pos += n + 1;
		ret[pos] = 0;
	}
	ini_free(&ini);
	return pos;
}

/* NULL key deletes the section, NULL value deletes the key */
static int profile_write(const char *section, const char *key, const char *val, const char *path)
{
	ini_t ini;
	char line[5200], name[8];
	int sec, end, at, ok;
	if (!section || !path)
		return 0;
	ini_load(&ini, path);
	sec = find_section(&ini, section);
	if (!key) {
		if (sec >= 0) {
			free(ini.line[sec]);
			ini.line[sec] = NULL;
			for (int i = sec + 1; i < ini.count && !section_of(ini.line[i], name, sizeof name); i++) {
				free(ini.line[i]);
				ini.line[i] = NULL;
			}
		}
	} else {
		if (sec < 0 && val) {
			snprintf(line, sizeof line, "[%s]", section);
			ini_insert(&ini, ini.count, line);
			sec = ini.count - 1;
		}
		at = sec < 0 ? -1 : find_key(&ini, sec, key, &end);
		if (val) {
			snprintf(line, sizeof line, "%s=%s", key, val);
			if (at >= 0) {
				free(ini.line[at]);
				ini.line[at] = strdup(line);
			} else
				ini_insert(&ini, end, line);
		} else if (at >= 0) {
			free(ini.line[at]);
			ini.line[at] = NULL;
		}
	}
	ok = ini_save(&ini, path);
	ini_free(&ini);
	return ok;
}

/* ---- A: UTF-8 as Mono marshals CharSet.Ansi ---- */

int GetPrivateProfileStringA(const char *section, const char *key, const char *def, char *ret, int size, const char *path)
{
	return profile_string(section, key, def, ret, size, path);
}

int GetPrivateProfileSectionA(const char *section, char *ret, int size, const char *path)
{
	return profile_section(section, ret, size, path);
}

long WritePrivateProfileStringA(const char *section, const char *key, const char *val, const char *path)
{
	return profile_write(section, key, val, path);
}

/* ---- W: UTF-16 (CharSet.Unicode) ---- */

static char *to_utf8(const uint16_t *w)
{
	size_t n = 0, o = 0;
	char *s;
	if (!w)
		return NULL;
	while (w[n]) n++;
	s = malloc(n * 3 + 1);
	for (size_t i = 0; i < n; i++) {
		uint32_t c = w[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
		if (c < 0x80) s[o++] = c;
		else if (c < 0x800) { s[o++] = 0xC0 | c >> 6; s[o++] = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { s[o++] = 0xE0 | c >> 12; s[o++] = 0x80 | (c >> 6 & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
		else { s[o++] = 0xF0 | c >> 18; s[o++] = 0x80 | (c >> 12 & 0x3F); s[o++] = 0x80 | (c >> 6 & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
	}
	s[o] = 0;
	return s;
}

/* converts n bytes of UTF-8 (NULs included) to at most size - 1 UTF-16 units plus a NUL */
static int to_utf16(const char *s, int n, uint16_t *w, int size)
{
	int o = 0;
	const unsigned char *p = (const unsigned char *)s, *e = p + n;
	if (size <= 0)
		return 0;
	while (p < e && o < size - 1) {
		uint32_t c = *p++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more) c &= 0x3F >> more;
		while (more-- && p < e) c = c << 6 | (*p++ & 0x3F);
		if (c >= 0x10000) {
			if (o + 2 > size - 1) break;
			c -= 0x10000;
			w[o++] = 0xD800 | c >> 10;
			w[o++] = 0xDC00 | (c & 0x3FF);
		} else
			w[o++] = c;
	}
	w[o] = 0;
	return o;
}

int GetPrivateProfileStringW(const uint16_t *section, const uint16_t *key, const uint16_t *def, uint16_t *ret, int size, const uint16_t *path)
{
	char *s = to_utf8(section), *k = to_utf8(key), *d = to_utf8(def), *p = to_utf8(path);
	char *buf = malloc((size > 0 ? size : 1) * 4 + 1);
	int n = profile_string(s, k, d, buf, (size > 0 ? size : 1) * 4 + 1, p);
	n = to_utf16(buf, n, ret, size);
	free(s); free(k); free(d); free(p); free(buf);
	return n;
}

int WritePrivateProfileStringW(const uint16_t *section, const uint16_t *key, const uint16_t *val, const uint16_t *path)
{
	char *s = to_utf8(section), *k = to_utf8(key), *v = to_utf8(val), *p = to_utf8(path);
	int ok = profile_write(s, k, v, p);
	free(s); free(k); free(v); free(p);
	return ok;
}

/*
 * Stand-in for Windows' kernel32 profile-string functions, WritePrivateProfileString and
 * GetPrivateProfileString, which IniFile imports with DllImport("kernel32"). Built with gcc into
 * libkernel32.so, the name .NET looks for on Linux, it reads and writes the INI file at the given
 * path. Section and key names match without regard to case.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

struct entry
{
	long section_end;	/* where a new key of the section goes, -1 when the section is missing */
	long line_start;	/* the key's line, -1 when the key is missing */
	long line_end;
	long value_start;	/* the key's value, blanks trimmed */
	long value_end;
};

/* Reads the whole file, NUL-terminated; a missing file reads as empty. */
static char *read_file(const char *path, long *length)
{
	FILE *file = fopen(path, "rb");
	char *text;
	*length = 0;
	if (file == NULL)
	{
		return calloc(1, 1);
	}
	fseek(file, 0, SEEK_END);
	*length = ftell(file);
	fseek(file, 0, SEEK_SET);
	text = malloc(*length + 1);
	*length = (long)fread(text, 1, *length, file);
	text[*length] = 0;
	fclose(file);
	return text;
}

static void trim(const char *text, long *start, long *end)
{
	while (*start < *end && isspace((unsigned char)text[*start]))
	{
		(*start)++;
	}
	while (*end > *start && isspace((unsigned char)text[*end - 1]))
	{
		(*end)--;
	}
}

static int same(const char *text, long start, long end, const char *name)
{
	return (long)strlen(name) == end - start && strncasecmp(text + start, name, end - start) == 0;
}

static void find(const char *text, long length, const char *section, const char *key, struct entry *found)
{
	long position = 0;
	int inside = 0;
	found->section_end = found->line_start = -1;
	while (position < length)
	{
		long start = position, end = position, next, equals;
		while (end < length && text[end] != '\n')
		{
			end++;
		}
		next = end < length ? end + 1 : end;
		trim(text, &start, &end);
		if (start < end && text[start] == '[' && text[end - 1] == ']')
		{
			start++;
			end--;
			trim(text, &start, &end);
			inside = same(text, start, end, section);
			if (inside)
			{
				found->section_end = next;
			}
		}
		else if (inside && start < end)
		{
			found->section_end = next;
			for (equals = start; equals < end && text[equals] != '='; equals++)
			{
			}
			if (equals < end)
			{
				long key_end = equals;
				trim(text, &start, &key_end);
				if (same(text, start, key_end, key))
				{
					found->line_start = position;
					found->line_end = next;
					found->value_start = equals + 1;
					found->value_end = end;
					trim(text, &found->value_start, &found->value_end);
					return;
				}
			}
		}
		position = next;
	}
}

/* Sets key=val in the section, adding the file, section or key as needed; other lines stay. */
long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *filePath)
{
	long length, cut, resume;
	char *text = read_file(filePath, &length);
	struct entry found;
	FILE *file;
	find(text, length, section, key, &found);
	if (found.line_start >= 0)
	{
		cut = found.line_start;
		resume = found.line_end;
	}
	else
	{
		cut = resume = found.section_end >= 0 ? found.section_end : length;
	}
	file = fopen(filePath, "wb");
	if (file == NULL)
	{
		free(text);
		return 0;
	}
	fwrite(text, 1, cut, file);
	if (cut > 0 && text[cut - 1] != '\n')
	{
		fputc('\n', file);
	}
	if (found.section_end < 0)
	{
		fprintf(file, "[%s]\n", section);
	}
	fprintf(file, "%s=%s\n", key, val);
	fwrite(text + resume, 1, length - resume, file);
	fclose(file);
	free(text);
	return 1;
}

/* Copies the key's value, or def when it is missing, cut to size - 1 chars; returns the count. */
int GetPrivateProfileString(const char *section, const char *key, const char *def, char *retVal, int size, const char *filePath)
{
	long length, count;
	char *text = read_file(filePath, &length);
	const char *source = def;
	struct entry found;
	find(text, length, section, key, &found);
	if (found.line_start >= 0)
	{
		source = text + found.value_start;
		count = found.value_end - found.value_start;
	}
	else
	{
		count = (long)strlen(def);
	}
	if (count > size - 1)
	{
		count = size - 1;
	}
	memcpy(retVal, source, count);
	retVal[count] = 0;
	free(text);
	return (int)count;
}

/* Plain stand-in for an emulator's EHLLAPI library, for the generic provider. It exports the
 * entry point "hllapi" and answers the EHLLAPI functions the project calls on one presentation
 * space, loaded from the screen file named by the environment variable EHLLAPI_SCREEN_FILE:
 *   field <row> <col> <length> <P|U> <colour 0-15>   a field definition
 *   any other line                                    the next text row (row 1 first)
 * Connecting loads the presentation space anew. Typing changes the unprotected field under the cursor, Tab moves between the unprotected
 * fields, and every key press raises the host-update flag. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ROWS 24
#define COLS 80
#define SIZE (ROWS * COLS)
#define MAX_FIELDS 64

enum { RC_OK = 0, RC_NOT_CONNECTED = 1, RC_PARAMETER = 2, RC_INHIBITED = 5, RC_TRUNCATED = 6,
       RC_INVALID_POSITION = 7, RC_NOT_STARTED = 8, RC_SYSTEM = 9, RC_PS_UPDATED = 22, RC_NOT_FOUND = 24, RC_ZERO_LENGTH = 28 };

typedef struct { int start, length, protect; unsigned char colour; } field_t;

static char ps[SIZE];
static field_t fields[MAX_FIELDS];
static int field_count, cursor = 1, connected, eab, host_updated, host_notify, comm_notify;
static char session = 'A';

static void load(void)
{
    field_count = 0;
    cursor = 1;
    memset(ps, ' ', SIZE);
    const char *path = getenv("EHLLAPI_SCREEN_FILE");
    FILE *file = path ? fopen(path, "r") : NULL;
    if (!file) return;
    char line[512];
    int row = 0;
    while (fgets(line, sizeof line, file)) {
        line[strcspn(line, "\r\n")] = 0;
        int r, c, len, colour;
        char kind;
        if (sscanf(line, "field %d %d %d %c %d", &r, &c, &len, &kind, &colour) == 5) {
            if (field_count < MAX_FIELDS)
                fields[field_count++] = (field_t){ (r - 1) * COLS + c, len, kind == 'P', (unsigned char)colour };
        } else if (row < ROWS) {
            size_t n = strlen(line);
            memcpy(ps + row++ * COLS, line, n > COLS ? COLS : n);
        }
    }
    fclose(file);
    for (int i = 0; i < field_count; i++)
        if (!fields[i].protect) { cursor = fields[i].start; break; }
}

static field_t *field_at(int pos)
{
    for (int i = 0; i < field_count; i++)
        if (pos >= fields[i].start && pos < fields[i].start + fields[i].length) return &fields[i];
    return NULL;
}

/* The next (or previous) field after (before) pos; kind ' ' any, 'P' protected, 'U' unprotected. */
static field_t *find(int pos, int previous, char kind)
{
    field_t *best = NULL;
    for (int i = 0; i < field_count; i++) {
        field_t *f = &fields[i];
        if ((kind == 'P' && !f->protect) || (kind == 'U' && f->protect)) continue;
        if (previous ? (f->start < pos && (!best || f->start > best->start))
                     : (f->start > pos && (!best || f->start < best->start))) best = f;
    }
    return best;
}

static void tab(int previous)
{
    field_t *f = find(cursor, previous, 'U');
    if (!f) f = find(previous ? SIZE + 1 : 0, previous, 'U');
    if (f) cursor = f->start;
}

static void type(char c)
{
    field_t *f = field_at(cursor);
    if (!f || f->protect) return;
    ps[cursor - 1] = c;
    if (cursor < f->start + f->length - 1) cursor++; else tab(0);
}

static void key(char mnemonic)
{
    field_t *f = field_at(cursor);
    switch (mnemonic) {
    case 'T': tab(0); break;
    case 'B': tab(1); break;
    case 'U': if (cursor > COLS) cursor -= COLS; break;
    case 'V': if (cursor <= SIZE - COLS) cursor += COLS; break;
    case 'L': if (cursor > 1) cursor--; break;
    case 'Z': if (cursor < SIZE) cursor++; break;
    case '0': cursor = 0; tab(0); break;
    case '<': if (f && !f->protect && cursor > f->start) ps[--cursor - 1] = ' '; break;
    case 'F': if (f && !f->protect) memset(ps + cursor - 1, ' ', f->start + f->length - cursor); break;
    case 'D':
        if (f && !f->protect) {
            int end = f->start + f->length - 1;
            memmove(ps + cursor - 1, ps + cursor, end - cursor);
            ps[end - 1] = ' ';
        }
        break;
    }
}

static int send_keys(const char *data, int length)
{
    for (int i = 0; i < length; i++) {
        if (data[i] != '@') { type(data[i]); continue; }
        if (++i >= length) return RC_PARAMETER;
        if (data[i] == '@') type('@');
        else if (data[i] == 'A' && i + 2 < length && data[i + 1] == '@') i += 2; /* Alt combinations */
        else key(data[i]);
    }
    host_updated = 1;
    return RC_OK;
}

unsigned short hllapi(unsigned short *function, unsigned char *data, unsigned short *length, unsigned short *rc)
{
    int pos = *rc;
    field_t *f;
    if (*function != 1 && *function != 99 && !connected) { *rc = RC_NOT_CONNECTED; return *rc; }
    switch (*function) {
    case 1: /* connect presentation space, loading it from the screen file */
        connected = data[0] == session;
        if (connected) load();
        *rc = connected ? RC_OK : RC_NOT_CONNECTED;
        break;
    case 2: connected = 0; *rc = RC_OK; break;
    case 3: *rc = send_keys((const char *)data, *length); break;
    case 4: *rc = RC_OK; break;
    case 5: /* copy presentation space, with a colour byte after each character when EAB is on */
        if (*length < (eab ? 2 : 1) * SIZE) { *rc = RC_PARAMETER; break; }
        for (int i = 0; i < SIZE; i++) {
            f = field_at(i + 1);
            if (eab) { data[2 * i] = ps[i]; data[2 * i + 1] = f ? f->colour : 0; }
            else data[i] = ps[i];
        }
        *length = (unsigned short)((eab ? 2 : 1) * SIZE);
        *rc = RC_OK;
        break;
    case 7: *length = (unsigned short)cursor; *rc = RC_OK; break;
    case 8: /* copy presentation space to string */
        if (pos < 1 || pos - 1 + *length > SIZE) { *rc = RC_INVALID_POSITION; break; }
        memcpy(data, ps + pos - 1, *length);
        *rc = RC_OK;
        break;
    case 9: /* set session parameters */
        if (strstr((const char *)data, "NOEAB")) eab = 0;
        else if (strstr((const char *)data, "EAB")) eab = 1;
        *rc = RC_OK;
        break;
    case 18: *rc = RC_OK; break;
    case 22: { /* query session status: the standard (18 byte) or enhanced (20 byte) layout */
        int enhanced = *length >= 20, at = enhanced ? 12 : 9;
        memset(data + 1, ' ', *length - 1);
        data[at] = 'D';
        data[at + 2] = ROWS; data[at + 3] = 0;
        data[at + 4] = COLS; data[at + 5] = 0;
        *rc = RC_OK;
        break;
    }
    case 23: host_notify = 1; *rc = RC_OK; break;
    case 25: *rc = host_notify ? RC_OK : RC_NOT_STARTED; host_notify = 0; break;
    case 80: comm_notify = 1; *rc = RC_OK; break;
    case 82: *rc = comm_notify ? RC_OK : RC_NOT_STARTED; comm_notify = 0; break;
    case 24: *rc = !host_notify ? RC_NOT_STARTED : host_updated ? RC_PS_UPDATED : RC_OK; host_updated = 0; break;
    case 81: *rc = comm_notify ? RC_OK : RC_NOT_STARTED; break;
    case 31: /* find field position: "T " this field, or N/P and  / P / U */
        if (pos < 1 || pos > SIZE) { *rc = RC_INVALID_POSITION; break; }
        f = data[0] == 'T' ? field_at(pos) : find(pos, data[0] == 'P', (char)data[1]);
        if (!f) { *rc = RC_NOT_FOUND; break; }
        *length = (unsigned short)f->start;
        *rc = f->length ? RC_OK : RC_ZERO_LENGTH;
        break;
    case 32: /* find field length */
        f = field_at(pos);
        if (!f) { *rc = RC_NOT_FOUND; break; }
        *length = (unsigned short)f->length;
        *rc = RC_OK;
        break;
    case 33: /* copy string to field */
        f = field_at(pos);
        if (!f) { *rc = RC_INVALID_POSITION; break; }
        if (f->protect) { *rc = RC_INHIBITED; break; }
        {
            int room = f->start + f->length - pos, n = *length < room ? *length : room;
            memcpy(ps + pos - 1, data, n);
            *rc = n < *length ? RC_TRUNCATED : RC_OK;
        }
        host_updated = 1;
        break;
    case 34: /* copy field to string */
        f = field_at(pos);
        if (!f) { *rc = RC_INVALID_POSITION; break; }
        {
            int n = *length < f->length ? *length : f->length;
            memcpy(data, ps + f->start - 1, n);
            *rc = n < f->length ? RC_TRUNCATED : RC_OK;
        }
        break;
    case 40:
        if (pos < 1 || pos > SIZE) { *rc = RC_INVALID_POSITION; break; }
        cursor = pos;
        *rc = RC_OK;
        break;
    case 99: { /* convert position: 'P' position to row/column, 'R' row/column to position */
        char kind = (char)(data[1] ? data[1] : data[4]); /* standard or enhanced layout */
        if (kind == 'P') {
            if (pos < 1 || pos > SIZE) { *rc = 0; break; }
            *length = (unsigned short)((pos - 1) / COLS + 1);
            *rc = (unsigned short)((pos - 1) % COLS + 1);
        } else if (kind == 'R') {
            int row = *length, col = *rc;
            *rc = (row < 1 || row > ROWS || col < 1 || col > COLS) ? 0 : (unsigned short)((row - 1) * COLS + col);
        } else *rc = 9999;
        break;
    }
    default: *rc = RC_SYSTEM; break;
    }
    return *rc;
}

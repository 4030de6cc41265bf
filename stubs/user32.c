/* Stand-in for Windows' user32.dll, built as libuser32.dll.so for DwimeApi's DllImport: only
   the functions it calls. A window is a Unix-domain socket <temp>/<class>.<title> made by another
   process (stubs/dwmain.c); a handle points to its address. A message goes as {msg, dwData,
   cbData} and the data; the reply is 8 bytes. No desktop: message boxes go to stderr. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <sys/un.h>
#include <unistd.h>

typedef struct { uint64_t msg, data, len; } head;
typedef struct { uintptr_t dwData; int cbData; void *lpData; } COPYDATASTRUCT;

static void where(struct sockaddr_un *a, const char *cls, const char *title) {
  const char *t = getenv("TMPDIR");
  a->sun_family = AF_UNIX;
  snprintf(a->sun_path, sizeof a->sun_path, "%s/%s.%s", t && *t ? t : "/tmp", cls, title);
}

/* Reads (out == 0) or writes all n bytes; 0 when the peer is gone or too slow. */
static int full(int fd, void *p, size_t n, int out) {
  for (ssize_t k; n; p = (char *)p + k, n -= k)
    if ((k = out ? send(fd, p, n, MSG_NOSIGNAL) : recv(fd, p, n, 0)) <= 0) return 0;
  return 1;
}

/* Writes UTF-16 up to its terminator or n units as UTF-8. */
static void put16(FILE *f, const uint16_t *s, size_t n) {
  for (size_t i = 0; i < n && s[i]; i++) {
    uint32_t c = s[i];
    if (c >> 10 == 0x36 && i + 1 < n && s[i + 1] >> 10 == 0x37)
      c = 0x10000 + ((c & 0x3FF) << 10) + (s[++i] & 0x3FF);
    int k = c < 0x80 ? 0 : c < 0x800 ? 1 : c < 0x10000 ? 2 : 3; /* continuation bytes */
    fputc(k ? (0xFF00 >> (k + 1) & 0xFF) | c >> 6 * k : c, f);
    while (k--) fputc(0x80 | (c >> 6 * k & 0x3F), f);
  }
}

static int dial(void *h) {
  int s = h ? socket(AF_UNIX, SOCK_STREAM, 0) : -1;
  if (s >= 0 && connect(s, h, sizeof(struct sockaddr_un))) close(s), s = -1;
  return s;
}

int IsWindow(void *h) {
  int s = dial(h);
  if (s >= 0) close(s);
  return s >= 0;
}

void *FindWindow(const char *cls, const char *title) {
  struct sockaddr_un *a = calloc(1, sizeof *a); /* the handle: never freed */
  where(a, cls, title);
  if (IsWindow(a)) return a;
  free(a);
  return NULL;
}

unsigned SendMessageTimeout(void *h, unsigned msg, uintptr_t wParam, COPYDATASTRUCT *cds,
                            unsigned flags, unsigned ms, uintptr_t *result) {
  int s = dial(h);
  if (s < 0) return 0;
  struct timeval tv = {ms / 1000, ms % 1000 * 1000};
  setsockopt(s, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
  setsockopt(s, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
  head m = {msg, cds->dwData, cds->cbData};
  uint64_t r;
  int ok = full(s, &m, sizeof m, 1) && full(s, cds->lpData, m.len, 1) && full(s, &r, sizeof r, 0);
  close(s);
  if (ok) *result = r;
  return ok;
}

int MessageBox(void *h, const uint16_t *text, const uint16_t *caption, unsigned type) {
  put16(stderr, caption, SIZE_MAX);
  fputs(": ", stderr);
  put16(stderr, text, SIZE_MAX);
  fputc('\n', stderr);
  return 1;
}

void *GetForegroundWindow(void) { return NULL; }

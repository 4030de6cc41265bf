/* Stand-in for the receiver's main window: creates the window of class Qt5QWindowToolSaveBits
   titled DWMain as stubs/user32.c finds it, and runs until stopped. Each WM_COPYDATA under tag
   "aCmd" (ASCII) or "wCmd" (UTF-16LE) is printed at once as one line, the tag and the text; the
   reply is 1 for a non-empty command under one of those tags, else 0. */
#include "user32.c" /* the window address, full() and put16() */

int main(void) {
  struct sockaddr_un a = {0};
  where(&a, "Qt5QWindowToolSaveBits", "DWMain");
  int s = socket(AF_UNIX, SOCK_STREAM, 0);
  unlink(a.sun_path);
  if (bind(s, (struct sockaddr *)&a, sizeof a) || listen(s, 8)) return perror(a.sun_path), 1;
  for (int c; (c = accept(s, NULL, NULL)) >= 0; close(c)) {
    head m;
    if (!full(c, &m, sizeof m, 0)) continue; /* FindWindow and IsWindow only connect */
    char *d = calloc(1, m.len + 2);
    uint64_t ok = 0;
    int w = m.data == 0x646D4377;
    if (full(c, d, m.len, 0) && m.msg == 0x4A && (w || m.data == 0x646D4361)) {
      fputs(w ? "wCmd " : "aCmd ", stdout);
      if (w) put16(stdout, (uint16_t *)d, m.len / 2);
      else fwrite(d, 1, strnlen(d, m.len), stdout);
      putchar('\n');
      fflush(stdout);
      ok = w ? m.len > 1 && *(uint16_t *)d : *d != 0;
    }
    full(c, &ok, sizeof ok, 1);
    free(d);
  }
}

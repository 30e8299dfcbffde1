/*
 * Stand-in for the Windows message box (MessageBoxW from user32.dll), built as libuser32.so
 * beside the launcher: writes the caption and the text to standard error as UTF-8 and returns
 * IDOK, as if the user had pressed OK.
 */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>

static void put(const uint16_t *s)
{
    size_t n = 0;
    while (s[n])
    {
        n++;
    }
    /* One UTF-16 unit never takes more than three bytes of UTF-8. */
    char out[3 * n + 1];
    char *in = (char *)s, *o = out;
    size_t inLeft = 2 * n, outLeft = sizeof out;
    iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
    iconv(cd, &in, &inLeft, &o, &outLeft);
    iconv_close(cd);
    fwrite(out, 1, o - out, stderr);
}

int MessageBoxW(void *hWnd, const uint16_t *text, const uint16_t *caption, unsigned type)
{
    put(caption);
    fputs(": ", stderr);
    put(text);
    fputc('\n', stderr);
    return 1;
}

/*
 * STAND-IN for the five gdi32 functions that RealUpdatePanel draws with (CreatePen,
 * SelectObject, DeleteObject, MoveToEx, LineTo), written over libgdiplus for Mono off Windows.
 * Under Mono, Graphics.GetHdc() hands out libgdiplus's GpGraphics pointer as the HDC, and
 * libgdiplus refuses drawing while that DC is out; each line releases the DC, draws and takes
 * the DC again. The program's App.config maps gdi32.dll here for non-Windows systems only.
 */
#include <stdlib.h>

typedef void GpGraphics;
typedef void GpPen;
extern int GdipReleaseDC(GpGraphics *graphics, void *hdc);
extern int GdipGetDC(GpGraphics *graphics, void **hdc);
extern int GdipCreatePen1(unsigned int argb, float width, int unit, GpPen **pen);
extern int GdipDeletePen(GpPen *pen);
extern int GdipDrawLineI(GpGraphics *graphics, GpPen *pen, int x1, int y1, int x2, int y2);

typedef struct { unsigned int argb; int width; } Pen;
typedef struct { int x, y; } Point;

/* One DC is drawn on at a time: the panel takes it, draws and gives it back in one paint. */
static void *current_dc;
static Pen *current_pen;
static Point position;

void *CreatePen(int style, int width, unsigned int colorref)
{
    Pen *pen = malloc(sizeof(Pen));
    /* COLORREF is 0x00BBGGRR; GDI+ wants opaque 0xAARRGGBB. */
    pen->argb = 0xFF000000u | ((colorref & 0xFF) << 16) | (colorref & 0xFF00) | ((colorref >> 16) & 0xFF);
    pen->width = width < 1 ? 1 : width;
    return pen;
}

void *SelectObject(void *hdc, void *object)
{
    Pen *old = hdc == current_dc ? current_pen : NULL;
    current_dc = hdc;
    current_pen = object;
    return old;
}

void *DeleteObject(void *object)
{
    if (object == current_pen)
        current_pen = NULL;
    free(object);
    return (void *)1;
}

int MoveToEx(void *hdc, int x, int y, Point *previous)
{
    if (previous)
        *previous = position;
    position.x = x;
    position.y = y;
    return 1;
}

int LineTo(void *hdc, int x, int y)
{
    GpPen *pen;
    void *dc;
    int status = 0;
    if (hdc == current_dc && current_pen) {
        GdipReleaseDC(hdc, hdc);
        if (GdipCreatePen1(current_pen->argb, (float)current_pen->width, 2 /* UnitPixel */, &pen) == 0) {
            status = GdipDrawLineI(hdc, pen, position.x, position.y, x, y);
            GdipDeletePen(pen);
        }
        GdipGetDC(hdc, &dc);
    }
    position.x = x;
    position.y = y;
    return status == 0;
}

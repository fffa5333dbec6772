/* A stand-in for GDI+'s GdipEmfToWmfBits, which libgdiplus (Mono's GDI+) lacks; GDI+ is a renderer, so
 * this converts nothing. It builds a valid WMF from its arguments alone: the standard 18-byte header, a
 * SETMAPMODE record carrying mappingMode, and the end record; the EMF and the flags are not read, so the
 * picture's own drawing is not in the WMF. With a null buffer it returns the size the WMF needs; with a
 * buffer of at least that size it writes the WMF there and returns its size; with a smaller one, 0. */

static void put16(unsigned char *p, unsigned int v) { p[0] = v & 0xFF; p[1] = (v >> 8) & 0xFF; }
static void put32(unsigned char *p, unsigned int v) { put16(p, v & 0xFFFF); put16(p + 2, v >> 16); }

unsigned int GdipEmfToWmfBits(void *hEmf, unsigned int bufferSize, unsigned char *buffer, int mappingMode, int flags)
{
    enum { HEADER = 18, SETMAPMODE = 8, END = 6, SIZE = HEADER + SETMAPMODE + END }; /* bytes */
    (void)hEmf;
    (void)flags;
    if (!buffer)
        return SIZE;
    if (bufferSize < SIZE)
        return 0;
    put16(buffer, 1);                   /* type: in memory */
    put16(buffer + 2, HEADER / 2);      /* header size, in 16-bit words like every size here */
    put16(buffer + 4, 0x0300);          /* version */
    put32(buffer + 6, SIZE / 2);        /* size of the whole WMF */
    put16(buffer + 10, 0);              /* number of objects */
    put32(buffer + 12, SETMAPMODE / 2); /* largest record */
    put16(buffer + 16, 0);              /* number of members (unused) */
    put32(buffer + 18, SETMAPMODE / 2); /* META_SETMAPMODE */
    put16(buffer + 22, 0x0103);
    put16(buffer + 24, (unsigned int)mappingMode);
    put32(buffer + 26, END / 2);        /* META_EOF */
    put16(buffer + 30, 0);
    return SIZE;
}

/* GDI's DeleteEnhMetaFile, which Mono lacks. On Mono, Metafile.GetHenhmetafile hands out the GDI+ metafile
 * itself, which Metafile.Dispose frees, so there is no separate EMF handle to delete: it returns TRUE. */
int DeleteEnhMetaFile(void *hEmf)
{
    (void)hEmf;
    return 1;
}

/*
 * Stand-in for the native engine library talvidor_core_rs.
 *
 * The real engine cannot be had here. This plain C replacement exports every
 * function that the C# bindings in VelleNor/src/CsBindgen/VelleNor.cs
 * import (Cdecl), with the same signatures and struct layouts. It was written
 * from those bindings and their only caller (SaveWorldComponent), nothing else.
 *
 * What it does: a world keeps panels (thickness, position, rotation) and 2D
 * polylines; polylines are registered to panels, each registration carries a
 * line type (outer, hole, pocket with a depth, nobody) and a visibility flag.
 * WorldOperator_Save writes the world as JSON to the UTF-16 path it is given.
 * Meshing is a renderer's work: WorldOperator_CreatePanelMesh answers an empty
 * mesh.
 *
 * Conventions (from the C# side):
 *   - Panels and polylines share one id space; ids start at 1 and are never 0.
 *   - WorldOperator_CratePolyline2d's `length` is the number of doubles
 *     (x0, y0, x1, y1, ...), as WorldOperator.CreatePolyline2d passes
 *     points.Length; the point count is length / 2 (an odd trailing double is
 *     ignored). A polyline is closed when it has at least 3 points and its last
 *     point equals its first (the points are kept as given).
 *   - Polyline2dHandle.vertices_count is the number of points; vertices_ptr
 *     points to 2 * vertices_count doubles owned by the world.
 *   - Functions answering bool answer false for unknown ids.
 *   - Save's path_length is in UTF-16 code units; the path is converted to
 *     UTF-8 for fopen. Save creates no directories and nothing but the file.
 */

#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define TALVIDOR_EXPORT __attribute__((visibility("default")))
#define TALVIDOR_CDECL

/* ---- Structs exchanged with C# (LayoutKind.Sequential, default packing) ---- */

typedef struct Vector3dHandle {
    double x;
    double y;
    double z;
} Vector3dHandle;

typedef struct Mesh3dGeometryHandle {
    size_t vertices_count;
    void *vertices_ptr;
    size_t faces_count;
    void *faces_ptr;
} Mesh3dGeometryHandle;

typedef struct PanelHandle {
    uint32_t id;
    double thickness;
    Vector3dHandle position;
    Vector3dHandle rotation;
} PanelHandle;

typedef struct Polyline2dHandle {
    uint32_t id;
    size_t vertices_count;
    double *vertices_ptr;
    uint8_t closed; /* C# bool, MarshalAs U1 */
} Polyline2dHandle;

/* ---- World ---- */

enum LineType { LINE_NOBODY = 0, LINE_OUTER, LINE_HOLE, LINE_POCKET };

typedef struct Registration {
    uint32_t polyline_id;
    int line_type;
    double depth;
    uint8_t visible;
} Registration;

typedef struct Panel {
    uint32_t id;
    double thickness;
    Vector3dHandle position;
    Vector3dHandle rotation;
    Registration *regs;
    size_t reg_count;
    size_t reg_cap;
} Panel;

typedef struct Polyline {
    uint32_t id;
    double *xy;        /* 2 * count doubles */
    size_t count;      /* number of points */
    uint8_t closed;
} Polyline;

typedef struct World {
    uint32_t next_id; /* panels and polylines share one id space, from 1 */
    Panel *panels;
    size_t panel_count;
    size_t panel_cap;
    Polyline *polylines;
    size_t polyline_count;
    size_t polyline_cap;
} World;

static int grow(void **ptr, size_t *cap, size_t need, size_t elem)
{
    if (need <= *cap) return 1;
    size_t n = *cap ? *cap * 2 : 8;
    while (n < need) n *= 2;
    void *p = realloc(*ptr, n * elem);
    if (!p) return 0;
    *ptr = p;
    *cap = n;
    return 1;
}

static Panel *find_panel(World *w, uint32_t id)
{
    for (size_t i = 0; w && i < w->panel_count; i++)
        if (w->panels[i].id == id) return &w->panels[i];
    return NULL;
}

static Polyline *find_polyline(World *w, uint32_t id)
{
    for (size_t i = 0; w && i < w->polyline_count; i++)
        if (w->polylines[i].id == id) return &w->polylines[i];
    return NULL;
}

static Registration *find_registration(World *w, uint32_t panel_id, uint32_t polyline_id)
{
    Panel *p = find_panel(w, panel_id);
    if (!p || !find_polyline(w, polyline_id)) return NULL;
    for (size_t i = 0; i < p->reg_count; i++)
        if (p->regs[i].polyline_id == polyline_id) return &p->regs[i];
    return NULL;
}

/* ---- Exports ---- */

TALVIDOR_EXPORT void *TALVIDOR_CDECL WorldOperator_New(void)
{
    World *w = (World *)calloc(1, sizeof(World));
    if (w) w->next_id = 1; /* id 0 is never handed out */
    return w;
}

TALVIDOR_EXPORT void TALVIDOR_CDECL WorldOperator_Delete(void *ptr)
{
    World *w = (World *)ptr;
    if (!w) return;
    for (size_t i = 0; i < w->panel_count; i++) free(w->panels[i].regs);
    for (size_t i = 0; i < w->polyline_count; i++) free(w->polylines[i].xy);
    free(w->panels);
    free(w->polylines);
    free(w);
}

TALVIDOR_EXPORT Polyline2dHandle TALVIDOR_CDECL
WorldOperator_CratePolyline2d(void *ptr, const double *points, size_t length)
{
    Polyline2dHandle h;
    memset(&h, 0, sizeof h);
    World *w = (World *)ptr;
    if (!w) return h;

    size_t count = points ? length / 2 : 0;
    double *xy = NULL;
    if (count > 0) {
        xy = (double *)malloc(count * 2 * sizeof(double));
        if (!xy) return h;
        memcpy(xy, points, count * 2 * sizeof(double));
    }
    if (!grow((void **)&w->polylines, &w->polyline_cap, w->polyline_count + 1, sizeof(Polyline))) {
        free(xy);
        return h;
    }
    uint32_t id = w->next_id++;
    Polyline *pl = &w->polylines[w->polyline_count++];
    pl->id = id;
    pl->xy = xy;
    pl->count = count;
    pl->closed = (uint8_t)(count >= 3 && xy[0] == xy[2 * (count - 1)] &&
                           xy[1] == xy[2 * (count - 1) + 1]);

    h.id = id;
    h.vertices_count = count;
    h.vertices_ptr = xy;
    h.closed = pl->closed;
    return h;
}

TALVIDOR_EXPORT PanelHandle TALVIDOR_CDECL WorldOperator_CreatePanel(void *ptr, double thickness)
{
    PanelHandle h;
    memset(&h, 0, sizeof h);
    World *w = (World *)ptr;
    if (!w) return h;
    if (!grow((void **)&w->panels, &w->panel_cap, w->panel_count + 1, sizeof(Panel))) return h;
    uint32_t id = w->next_id++;
    Panel *p = &w->panels[w->panel_count++];
    memset(p, 0, sizeof *p);
    p->id = id;
    p->thickness = thickness;

    h.id = id;
    h.thickness = thickness;
    h.position = p->position;
    h.rotation = p->rotation;
    return h;
}

TALVIDOR_EXPORT void TALVIDOR_CDECL
WorldOperator_SetPanelPosition(void *ptr, uint32_t panel_id, double x, double y, double z)
{
    Panel *p = find_panel((World *)ptr, panel_id);
    if (!p) return;
    p->position.x = x;
    p->position.y = y;
    p->position.z = z;
}

TALVIDOR_EXPORT void TALVIDOR_CDECL
WorldOperator_SetPanelRotation(void *ptr, uint32_t panel_id, double x, double y, double z)
{
    Panel *p = find_panel((World *)ptr, panel_id);
    if (!p) return;
    p->rotation.x = x;
    p->rotation.y = y;
    p->rotation.z = z;
}

/* Registering an already registered polyline again succeeds and changes nothing.
 * A new registration has line type "nobody", depth 0 and is visible. */
TALVIDOR_EXPORT uint8_t TALVIDOR_CDECL
WorldOperator_RegistPolylineToPanel(void *ptr, uint32_t panel_entity_id, uint32_t polyline_entity_id)
{
    World *w = (World *)ptr;
    Panel *p = find_panel(w, panel_entity_id);
    if (!p || !find_polyline(w, polyline_entity_id)) return 0;
    if (find_registration(w, panel_entity_id, polyline_entity_id)) return 1;
    if (!grow((void **)&p->regs, &p->reg_cap, p->reg_count + 1, sizeof(Registration))) return 0;
    Registration *r = &p->regs[p->reg_count++];
    r->polyline_id = polyline_entity_id;
    r->line_type = LINE_NOBODY;
    r->depth = 0.0;
    r->visible = 1;
    return 1;
}

static uint8_t set_line_type(void *ptr, uint32_t panel_id, uint32_t polyline_id, int type, double depth)
{
    Registration *r = find_registration((World *)ptr, panel_id, polyline_id);
    if (!r) return 0;
    r->line_type = type;
    r->depth = depth;
    return 1;
}

TALVIDOR_EXPORT uint8_t TALVIDOR_CDECL
WorldOperator_SetLineType_Outer(void *ptr, uint32_t panel_entity_id, uint32_t polyline_entity_id)
{
    return set_line_type(ptr, panel_entity_id, polyline_entity_id, LINE_OUTER, 0.0);
}

TALVIDOR_EXPORT uint8_t TALVIDOR_CDECL
WorldOperator_SetLineType_Hole(void *ptr, uint32_t panel_entity_id, uint32_t polyline_entity_id)
{
    return set_line_type(ptr, panel_entity_id, polyline_entity_id, LINE_HOLE, 0.0);
}

TALVIDOR_EXPORT uint8_t TALVIDOR_CDECL
WorldOperator_SetLineType_Pocket(void *ptr, uint32_t panel_entity_id, uint32_t polyline_entity_id,
                                 double depth)
{
    return set_line_type(ptr, panel_entity_id, polyline_entity_id, LINE_POCKET, depth);
}

TALVIDOR_EXPORT uint8_t TALVIDOR_CDECL
WorldOperator_SetLineType_Nobody(void *ptr, uint32_t panel_entity_id, uint32_t polyline_entity_id)
{
    return set_line_type(ptr, panel_entity_id, polyline_entity_id, LINE_NOBODY, 0.0);
}

/* Meshing is a renderer's work: an empty mesh for every panel. */
TALVIDOR_EXPORT Mesh3dGeometryHandle TALVIDOR_CDECL
WorldOperator_CreatePanelMesh(void *ptr, uint32_t panel_entity_id)
{
    Mesh3dGeometryHandle m;
    (void)ptr;
    (void)panel_entity_id;
    memset(&m, 0, sizeof m);
    return m;
}

TALVIDOR_EXPORT void TALVIDOR_CDECL
WorldOperator_SetThickness(void *ptr, uint32_t panel_entity_id, double thickness)
{
    Panel *p = find_panel((World *)ptr, panel_entity_id);
    if (p) p->thickness = thickness;
}

/* Sets the visibility of every polyline registered to the panel so far. */
TALVIDOR_EXPORT void TALVIDOR_CDECL
WorldOperator_SetVisibleForPolylinesInPanel(void *ptr, uint32_t panel_entity_id, uint8_t visible)
{
    Panel *p = find_panel((World *)ptr, panel_entity_id);
    if (!p) return;
    for (size_t i = 0; i < p->reg_count; i++) p->regs[i].visible = visible ? 1 : 0;
}

/* ---- Save ---- */

/* UTF-16 (path_length code units) to a NUL-terminated UTF-8 string; NULL on
 * failure or an embedded NUL. Lone surrogates become U+FFFD. */
static char *utf16_to_utf8(const uint16_t *s, size_t n)
{
    char *out = (char *)malloc(n * 3 + 1);
    if (!out) return NULL;
    size_t o = 0;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c == 0) {
            free(out);
            return NULL;
        }
        if (c >= 0xD800 && c <= 0xDBFF && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] <= 0xDFFF) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
            i++;
        } else if (c >= 0xD800 && c <= 0xDFFF) {
            c = 0xFFFD;
        }
        if (c < 0x80) {
            out[o++] = (char)c;
        } else if (c < 0x800) {
            out[o++] = (char)(0xC0 | (c >> 6));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[o++] = (char)(0xE0 | (c >> 12));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[o++] = (char)(0xF0 | (c >> 18));
            out[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[o] = '\0';
    return out;
}

/* Shortest of %.15g/%.16g/%.17g that reads back to the same double;
 * non-finite values (not valid JSON numbers) are written as null. */
static void write_number(FILE *f, double v)
{
    char buf[64];
    if (!isfinite(v)) {
        fputs("null", f);
        return;
    }
    for (int prec = 15; prec <= 17; prec++) {
        snprintf(buf, sizeof buf, "%.*g", prec, v);
        if (prec == 17 || strtod(buf, NULL) == v) break;
    }
    fputs(buf, f);
}

static void write_vec3(FILE *f, Vector3dHandle v)
{
    fputc('[', f);
    write_number(f, v.x);
    fputc(',', f);
    write_number(f, v.y);
    fputc(',', f);
    write_number(f, v.z);
    fputc(']', f);
}

static const char *line_type_name(int t)
{
    switch (t) {
    case LINE_OUTER: return "outer";
    case LINE_HOLE: return "hole";
    case LINE_POCKET: return "pocket";
    default: return "nobody";
    }
}

static void write_world(FILE *f, World *w)
{
    fputs("{\"panels\":[", f);
    for (size_t i = 0; i < w->panel_count; i++) {
        Panel *p = &w->panels[i];
        if (i) fputc(',', f);
        fprintf(f, "\n{\"id\":%u,\"thickness\":", (unsigned)p->id);
        write_number(f, p->thickness);
        fputs(",\"position\":", f);
        write_vec3(f, p->position);
        fputs(",\"rotation\":", f);
        write_vec3(f, p->rotation);
        fputs(",\"polylines\":[", f);
        for (size_t j = 0; j < p->reg_count; j++) {
            Registration *r = &p->regs[j];
            Polyline *pl = find_polyline(w, r->polyline_id);
            if (j) fputc(',', f);
            fprintf(f, "\n {\"id\":%u,\"type\":\"%s\",\"depth\":", (unsigned)r->polyline_id,
                    line_type_name(r->line_type));
            write_number(f, r->depth);
            fprintf(f, ",\"visible\":%s,\"closed\":%s,\"points\":[", r->visible ? "true" : "false",
                    (pl && pl->closed) ? "true" : "false");
            for (size_t k = 0; pl && k < pl->count; k++) {
                if (k) fputc(',', f);
                fputc('[', f);
                write_number(f, pl->xy[2 * k]);
                fputc(',', f);
                write_number(f, pl->xy[2 * k + 1]);
                fputc(']', f);
            }
            fputs("]}", f);
        }
        fputs("]}", f);
    }
    fputs("\n]}\n", f);
}

TALVIDOR_EXPORT void TALVIDOR_CDECL
WorldOperator_Save(void *ptr, const uint16_t *path_utf16, size_t path_length)
{
    World *w = (World *)ptr;
    if (!w || !path_utf16 || path_length == 0) return;
    char *path = utf16_to_utf8(path_utf16, path_length);
    if (!path) {
        fprintf(stderr, "talvidor_core_rs: WorldOperator_Save: invalid path\n");
        return;
    }
    FILE *f = fopen(path, "wb");
    if (!f) {
        fprintf(stderr, "talvidor_core_rs: WorldOperator_Save: cannot open %s for writing\n", path);
        free(path);
        return;
    }
    write_world(f, w);
    if (fclose(f) != 0)
        fprintf(stderr, "talvidor_core_rs: WorldOperator_Save: error writing %s\n", path);
    free(path);
}

/*
 * Stand-in for the vendor's native channel reader and drift/CCS calibrator, which the Talrelor SDK
 * calls through DllImport as "Talrelor.MSDataAccess.HPReader.dll" (DataReader.HPReaderImport,
 * DriftTimeAndCCSHandler.DriftAndCCSCalibratorImport, AccurateMassReader), and for kernel32's
 * LoadLibrary, which DataReader's static constructor calls with a fixed Windows path
 * (Talrelor.dll.config maps kernel32.dll here). Built with gcc into
 * libTalrelor.MSDataAccess.HPReader.so beside the assemblies.
 *
 * The vendor's binary channel format is not available, so this reads a plain format of its own.
 * A channel's section XML names two streams: the header stream (<stream location=...>) and the data
 * stream (the <stream location=...> nested in it).
 *   Header stream, little-endian: int32 scanCount, int32 blockSize (1, or the drift-bin count of
 *   an IMS channel); scanCount x {double rtMinutes, double setMass};
 *   scanCount x blockSize x {int32 pointCount}; int32 settingsLength and that many bytes of ASCII
 *   calibration settings (JSON; 0 when the channel has none).
 *   Data stream: every point in scan-major, bin-minor order as {double mass, double intensity}.
 * CreateUepHPReader opens a channel from the package's offset table (three lines per entry: key,
 * offset, size; keys are full .xml entry names and upper-case 32-hex stream ids): it reads
 * \Data\<SECTIONID>_SectionXml.xml (or _InstanceData.xml), finds the channel by id, and reads its
 * two streams at their offsets in the package file.
 * Calibration settings: {"DriftCalibration":{"a_max":A,"pusherInterval":P,"edc":E,
 * "reducedCollisionCrossSection":[one value per drift bin]}}. Raw drift time = bin x P; aligned
 * drift time = raw time - E*sqrt(m/z)/1000; reduced CCS = the table interpolated at the aligned
 * time's bin; CCS = reduced CCS * z / sqrt(mu), mu = m*28.0134/(m + 28.0134), m = (m/z)*z.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dlfcn.h>
#include <locale.h>
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

enum
{
    ST_OK = 0,
    ST_BAD_ARGUMENT = 1,
    ST_UNSUPPORTED_FORMAT = 2,
    ST_CHANNEL_NOT_FOUND = 10,
    ST_CHANNEL_PARSE_ERROR = 12
};

typedef struct
{
    int status;      /* of the last call */
    int openStatus;  /* a failed open answers every later call with this */
    int scanCount, blockSize;
    double *rts, *setMasses;
    long long *firstPoint; /* per (scan, bin) cell, plus the end */
    double *points;        /* mass, intensity pairs */
    char *settings;
} Reader;

typedef struct
{
    double pusherInterval, edc;
    int ccsCount;
    double *reducedCcs;
    char *settings;
} Calibrator;

static const double N2_MASS = 28.0134;

/* kernel32 */

void *LoadLibrary(const char *name)
{
    const char *base = name + strlen(name);
    Dl_info self;
    void *module = dlopen(name, RTLD_NOW);
    if (module)
        return module;
    while (base > name && base[-1] != '\\' && base[-1] != '/')
        base--;
    /* The Windows path names this library: load this module. */
    if (strcasecmp(base, "Talrelor.MSDataAccess.HPReader.dll") != 0 || !dladdr((void *)LoadLibrary, &self))
        return NULL;
    return dlopen(self.dli_fname, RTLD_NOW);
}

/* Opening a channel */

/* The 32 hex digits of a Guid in any of its text forms, upper-case; 0 when it is not one. */
static int guid_hex(const char *s, size_t n, char out[33])
{
    int k = 0;
    for (size_t i = 0; i < n; i++)
    {
        if (isxdigit((unsigned char)s[i]) && k < 32)
            out[k++] = (char)toupper((unsigned char)s[i]);
        else if (!strchr("{}()-", s[i]))
            return 0;
    }
    out[k] = 0;
    return k == 32;
}

static int find_entry(const char *table, int length, const char *key, long long *offset, long long *size)
{
    const char *p = table, *end = table + length;
    while (p < end)
    {
        const char *line[3];
        size_t len[3];
        int i;
        for (i = 0; i < 3 && p < end; i++)
        {
            const char *nl = memchr(p, '\n', end - p), *e = nl ? nl : end;
            line[i] = p;
            len[i] = e - p;
            if (len[i] > 0 && p[len[i] - 1] == '\r')
                len[i]--;
            p = nl ? nl + 1 : end;
        }
        if (i == 3 && len[0] == strlen(key) && strncasecmp(line[0], key, len[0]) == 0)
        {
            *offset = strtoll(line[1], NULL, 10);
            *size = strtoll(line[2], NULL, 10);
            return 1;
        }
    }
    return 0;
}

static char *read_at(const char *file, long long offset, long long size)
{
    FILE *f = fopen(file, "rb");
    char *data = f && size >= 0 ? malloc(size + 1) : NULL;
    if (data && (fseeko(f, offset, SEEK_SET) != 0 || fread(data, 1, size, f) != (size_t)size))
    {
        free(data);
        data = NULL;
    }
    if (f)
        fclose(f);
    if (data)
        data[size] = 0;
    return data;
}

/* The next start (or, with close, end) tag at or after p whose local name is name. */
static const char *find_tag(const char *p, const char *end, const char *name, int close)
{
    size_t n = strlen(name);
    for (; p < end && (p = memchr(p, '<', end - p)) != NULL; p++)
    {
        const char *q = p + 1, *s;
        int isClose = *q == '/';
        if (isClose != close || *q == '?' || *q == '!')
            continue;
        q += isClose;
        for (s = q; s < end && *s != ':' && *s != '>' && *s != '/' && !isspace((unsigned char)*s); s++)
            ;
        if (s < end && *s == ':')
            q = s + 1;
        if ((size_t)(end - q) > n && strncmp(q, name, n) == 0 && (q[n] == '>' || q[n] == '/' || isspace((unsigned char)q[n])))
            return p;
    }
    return NULL;
}

/* The value of the unprefixed attribute name in the tag at p, as hex digits of a Guid. */
static int guid_attribute(const char *p, const char *end, const char *name, char out[33])
{
    const char *tagEnd = memchr(p, '>', end - p);
    size_t n = strlen(name);
    for (const char *a = p + 1; tagEnd && a < tagEnd; a++)
    {
        const char *v, *close;
        if (!isspace((unsigned char)a[-1]) || strncmp(a, name, n) != 0)
            continue;
        for (v = a + n; isspace((unsigned char)*v); v++)
            ;
        if (*v++ != '=')
            continue;
        while (isspace((unsigned char)*v))
            v++;
        if ((*v != '"' && *v != '\'') || !(close = memchr(v + 1, *v, tagEnd - v - 1)))
            return 0;
        return guid_hex(v + 1, close - v - 1, out);
    }
    return 0;
}

/* The header and data stream ids of the channel with the given id in a section XML. */
static int find_streams(const char *xml, const char *end, const char *channelId, char header[33], char data[33])
{
    char id[33];
    const char *channel = xml, *stream, *channelEnd;
    while ((channel = find_tag(channel, end, "channel", 0)) != NULL)
    {
        if (guid_attribute(channel, end, "id", id) && strcmp(id, channelId) == 0)
            break;
        channel++;
    }
    if (!channel)
        return ST_CHANNEL_NOT_FOUND;
    channelEnd = find_tag(channel, end, "channel", 1);
    if (!channelEnd)
        channelEnd = end;
    stream = find_tag(channel, channelEnd, "stream", 0);
    if (!stream || !guid_attribute(stream, channelEnd, "location", header))
        return ST_CHANNEL_NOT_FOUND;
    while ((stream = find_tag(stream + 1, channelEnd, "stream", 0)) != NULL)
    {
        if (guid_attribute(stream, channelEnd, "location", data) && strcmp(data, header) != 0)
            return ST_OK;
    }
    return ST_CHANNEL_NOT_FOUND;
}

static int parse_header(Reader *r, const char *h, long long size)
{
    int32_t scans, block, settingsLength, count;
    long long cells, need;
    if (size < 8)
        return ST_UNSUPPORTED_FORMAT;
    memcpy(&scans, h, 4);
    memcpy(&block, h + 4, 4);
    if (scans < 0 || block < 1)
        return ST_UNSUPPORTED_FORMAT;
    cells = (long long)scans * block;
    need = 8 + scans * 16LL + cells * 4 + 4;
    if (size < need)
        return ST_UNSUPPORTED_FORMAT;
    memcpy(&settingsLength, h + need - 4, 4);
    if (settingsLength < 0 || size != need + settingsLength)
        return ST_UNSUPPORTED_FORMAT;
    r->scanCount = scans;
    r->blockSize = block;
    r->rts = malloc(scans * sizeof(double) + 1);
    r->setMasses = malloc(scans * sizeof(double) + 1);
    r->firstPoint = malloc((cells + 1) * sizeof(long long));
    for (int i = 0; i < scans; i++)
    {
        memcpy(&r->rts[i], h + 8 + i * 16, 8);
        memcpy(&r->setMasses[i], h + 16 + i * 16, 8);
    }
    r->firstPoint[0] = 0;
    for (long long c = 0; c < cells; c++)
    {
        memcpy(&count, h + 8 + scans * 16LL + c * 4, 4);
        if (count < 0)
            return ST_UNSUPPORTED_FORMAT;
        r->firstPoint[c + 1] = r->firstPoint[c] + count;
    }
    r->settings = settingsLength ? strndup(h + need, settingsLength) : strdup("{}");
    return ST_OK;
}

static int open_channel(Reader *r, const char *file, const char *table, int length, const char *sectionId, const char *channelId)
{
    char section[33], channel[33], header[33], data[33], key[80];
    long long offset, size;
    char *text;
    int status;
    if (!guid_hex(sectionId, strlen(sectionId), section))
        return ST_CHANNEL_PARSE_ERROR;
    if (!guid_hex(channelId, strlen(channelId), channel))
        return ST_CHANNEL_NOT_FOUND;
    snprintf(key, sizeof key, "\\Data\\%s_SectionXml.xml", section);
    if (!find_entry(table, length, key, &offset, &size))
    {
        snprintf(key, sizeof key, "\\Data\\%s_InstanceData.xml", section);
        if (!find_entry(table, length, key, &offset, &size))
            return ST_CHANNEL_PARSE_ERROR;
    }
    if (!(text = read_at(file, offset, size)))
        return ST_CHANNEL_PARSE_ERROR;
    status = find_streams(text, text + size, channel, header, data);
    free(text);
    if (status != ST_OK)
        return status;
    if (!find_entry(table, length, header, &offset, &size) || !(text = read_at(file, offset, size)))
        return ST_CHANNEL_NOT_FOUND;
    status = parse_header(r, text, size);
    free(text);
    if (status != ST_OK)
        return status;
    if (!find_entry(table, length, data, &offset, &size) || !(text = read_at(file, offset, size)))
        return ST_CHANNEL_NOT_FOUND;
    r->points = (double *)text;
    return size == r->firstPoint[(long long)r->scanCount * r->blockSize] * 16 ? ST_OK : ST_UNSUPPORTED_FORMAT;
}

void *CreateUepHPReader(const char *uepFile, const char *fileInfo, int length, const char *sectionId, const char *channelId)
{
    Reader *r = calloc(1, sizeof *r);
    r->status = r->openStatus = open_channel(r, uepFile, fileInfo, length, sectionId, channelId);
    return r;
}

void DeleteHPReader(Reader *r)
{
    if (!r)
        return;
    free(r->rts);
    free(r->setMasses);
    free(r->firstPoint);
    free(r->points);
    free(r->settings);
    free(r);
}

/* Reading */

#define OPENED(r)           \
    if ((r)->openStatus)    \
        return (r)->openStatus

static int done(Reader *r, int status)
{
    return r->status = status;
}

/* The points of bins firstBin to firstBin + bins - 1 of a scan; 0 when out of range. */
static int point_range(Reader *r, int scan, int firstBin, int bins, long long *from, long long *to)
{
    long long cell = (long long)scan * r->blockSize + firstBin;
    if (scan < 0 || scan >= r->scanCount || firstBin < 0 || firstBin + bins > r->blockSize)
        return 0;
    *from = r->firstPoint[cell];
    *to = r->firstPoint[cell + bins];
    return 1;
}

int Status(Reader *r)
{
    return r->status;
}

int GetScanCount(Reader *r)
{
    return r->openStatus ? 0 : r->scanCount;
}

int GetBlockSize(Reader *r, int *size)
{
    OPENED(r);
    *size = r->blockSize;
    return done(r, ST_OK);
}

/* The points are masses, not indices on a raw mass axis, so there is no offset to reset. */
int SetMassIndexOffsetToZero(Reader *r)
{
    OPENED(r);
    return done(r, ST_OK);
}

int GetRTs(Reader *r, double *rts)
{
    OPENED(r);
    memcpy(rts, r->rts, r->scanCount * sizeof(double));
    return done(r, ST_OK);
}

int GetSetMasses(Reader *r, double *masses)
{
    OPENED(r);
    memcpy(masses, r->setMasses, r->scanCount * sizeof(double));
    return done(r, ST_OK);
}

int GetScanSize(Reader *r, int *size, int whichScan, int whichDrift, int zeroPad)
{
    long long from, to;
    OPENED(r);
    if (!point_range(r, whichScan, whichDrift, 1, &from, &to))
        return done(r, ST_BAD_ARGUMENT);
    *size = (int)(to - from);
    return done(r, ST_OK);
}

/* Picks the scan nearest rt, moved by scanOffset, and answers its time and number as well. */
int GetScanSizeAtRt(Reader *r, int *size, double *rt, int scanOffset, int whichDrift, int *actualScan, int zeroPad)
{
    int nearest = 0;
    OPENED(r);
    for (int i = 1; i < r->scanCount; i++)
    {
        if (fabs(r->rts[i] - *rt) < fabs(r->rts[nearest] - *rt))
            nearest = i;
    }
    nearest += scanOffset;
    if (GetScanSize(r, size, nearest, whichDrift, zeroPad) != ST_OK)
        return r->status;
    *rt = r->rts[nearest];
    *actualScan = nearest;
    return ST_OK;
}

/* The largest whole scan (all drift bins), so it holds any one drift bin of any scan as well. */
int GetMaxScanSize(Reader *r, int *size)
{
    long long from, to;
    OPENED(r);
    *size = 0;
    for (int i = 0; i < r->scanCount; i++)
    {
        point_range(r, i, 0, r->blockSize, &from, &to);
        if (to - from > *size)
            *size = (int)(to - from);
    }
    return done(r, ST_OK);
}

/* size: the buffers' capacity in, the points written out. Scan points carry no flags. */
static int copy_points(Reader *r, int scan, int firstBin, int bins, double *masses, double *intensities, unsigned char *flags, int *size)
{
    long long from, to, n;
    OPENED(r);
    if (!point_range(r, scan, firstBin, bins, &from, &to))
        return done(r, ST_BAD_ARGUMENT);
    n = to - from < *size ? to - from : *size;
    for (long long i = 0; i < n; i++)
    {
        masses[i] = r->points[2 * (from + i)];
        intensities[i] = r->points[2 * (from + i) + 1];
        flags[i] = 0;
    }
    *size = (int)n;
    return done(r, ST_OK);
}

int GetScanD(Reader *r, int whichScan, double *masses, double *intensities, unsigned char *flags, int zeroPad, int *size)
{
    return copy_points(r, whichScan, 0, r->blockSize, masses, intensities, flags, size);
}

int GetDriftScanD(Reader *r, int whichScan, int whichDrift, double *masses, double *intensities, unsigned char *flags, int zeroPad, int *size)
{
    return copy_points(r, whichScan, whichDrift, 1, masses, intensities, flags, size);
}

/* Per scan, over all its points: TIC (summed intensity), BPI (base peak intensity), BPM (its mass). */
int GetScanStatsField(Reader *r, const char *fieldName, double *values)
{
    int field = !strcmp(fieldName, "TIC") ? 1 : !strcmp(fieldName, "BPI") ? 2 : !strcmp(fieldName, "BPM") ? 3 : 0;
    long long from, to;
    OPENED(r);
    if (!field)
        return done(r, ST_BAD_ARGUMENT);
    for (int i = 0; i < r->scanCount; i++)
    {
        double tic = 0, bpi = 0, bpm = 0;
        point_range(r, i, 0, r->blockSize, &from, &to);
        for (long long p = from; p < to; p++)
        {
            double intensity = r->points[2 * p + 1];
            tic += intensity;
            if (p == from || intensity > bpi)
            {
                bpi = intensity;
                bpm = r->points[2 * p];
            }
        }
        values[i] = field == 1 ? tic : field == 2 ? bpi : bpm;
    }
    return done(r, ST_OK);
}

/* Calibration */

static double json_number(const char *p)
{
    static locale_t c;
    if (!c)
        c = newlocale(LC_ALL_MASK, "C", (locale_t)0);
    return strtod_l(p, NULL, c);
}

/* The text just after "key": in json at or after from, or NULL. */
static const char *json_value(const char *from, const char *key)
{
    char quoted[64];
    const char *p;
    snprintf(quoted, sizeof quoted, "\"%s\"", key);
    if (!from || !(p = strstr(from, quoted)))
        return NULL;
    for (p += strlen(quoted); isspace((unsigned char)*p); p++)
        ;
    if (*p++ != ':')
        return NULL;
    while (isspace((unsigned char)*p))
        p++;
    return p;
}

static Calibrator *create_calibrator(const char *settings)
{
    Calibrator *c = calloc(1, sizeof *c);
    const char *drift = json_value(settings, "DriftCalibration"), *p;
    c->settings = strdup(settings);
    if ((p = json_value(drift, "pusherInterval")) != NULL)
        c->pusherInterval = json_number(p);
    if ((p = json_value(drift, "edc")) != NULL)
        c->edc = json_number(p);
    if ((p = json_value(drift, "reducedCollisionCrossSection")) != NULL && *p == '[')
    {
        int capacity = 16;
        c->reducedCcs = malloc(capacity * sizeof(double));
        for (p++; *p && *p != ']'; p++)
        {
            if (isspace((unsigned char)*p) || *p == ',')
                continue;
            if (c->ccsCount == capacity)
                c->reducedCcs = realloc(c->reducedCcs, (capacity *= 2) * sizeof(double));
            c->reducedCcs[c->ccsCount++] = json_number(p);
            while (*p && *p != ',' && *p != ']')
                p++;
            if (*p == ']')
                break;
        }
    }
    return c;
}

void *CreateDriftAndCCSCalibratorFromReader(Reader *r)
{
    return create_calibrator(r->settings ? r->settings : "{}");
}

void *CreateDriftAndCCSCalibratorFromSettings(const char *data)
{
    return create_calibrator(data);
}

/* Writes at most bufferSize bytes and returns the size the whole text needs. */
int GetDriftAndCCSCalibrationSettings(Calibrator *c, char *data, int bufferSize)
{
    int length = (int)strlen(c->settings);
    memcpy(data, c->settings, length < bufferSize ? length : bufferSize);
    if (length < bufferSize)
        data[length] = 0;
    return length;
}

void DeleteDriftAndCCSCalibrator(Calibrator *c)
{
    if (!c)
        return;
    free(c->reducedCcs);
    free(c->settings);
    free(c);
}

static double edc_delay(Calibrator *c, double mz)
{
    return c->edc * sqrt(mz) / 1000;
}

void RawDriftBinToRawDriftTime(Calibrator *c, double *rawDriftBin, int size, double *rawDriftTime)
{
    for (int i = 0; i < size; i++)
        rawDriftTime[i] = rawDriftBin[i] * c->pusherInterval;
}

void RawDriftTimeToRawDriftBin(Calibrator *c, double *rawDriftTime, int size, double *rawDriftBin)
{
    for (int i = 0; i < size; i++)
        rawDriftBin[i] = rawDriftTime[i] / c->pusherInterval;
}

void RawDriftTimeAlignedDriftTime(Calibrator *c, double *rawDriftTime, double *mzVals, int size, double *alignedDriftTime)
{
    for (int i = 0; i < size; i++)
        alignedDriftTime[i] = rawDriftTime[i] - edc_delay(c, mzVals[i]);
}

void AlignedDriftTimeToRawDriftTime(Calibrator *c, double *alignedDriftTime, double *mzVals, int size, double *rawDriftTime)
{
    for (int i = 0; i < size; i++)
        rawDriftTime[i] = alignedDriftTime[i] + edc_delay(c, mzVals[i]);
}

void RawDriftBinToAlignedDriftTime(Calibrator *c, double *driftBins, double *mzVals, int size, double *alignedDrift)
{
    RawDriftBinToRawDriftTime(c, driftBins, size, alignedDrift);
    RawDriftTimeAlignedDriftTime(c, alignedDrift, mzVals, size, alignedDrift);
}

void AlignedDriftTimeToRawDriftBin(Calibrator *c, double *alignedDriftTime, double *mzVals, int size, double *rawDriftBin)
{
    AlignedDriftTimeToRawDriftTime(c, alignedDriftTime, mzVals, size, rawDriftBin);
    RawDriftTimeToRawDriftBin(c, rawDriftBin, size, rawDriftBin);
}

/* The table segment used at fractional bin b: the one holding it, or the nearest end one. */
static int segment(Calibrator *c, double b)
{
    int i = (int)floor(b);
    return i < 0 ? 0 : i > c->ccsCount - 2 ? c->ccsCount - 2 : i;
}

void RawDriftBinToReducedCCS(Calibrator *c, double *driftBins, double *mzVals, double *rts, int size, double *reducedCCS)
{
    RawDriftBinToAlignedDriftTime(c, driftBins, mzVals, size, reducedCCS);
    for (int k = 0; k < size; k++)
    {
        double b = reducedCCS[k] / c->pusherInterval;
        int i = segment(c, b);
        double *t = c->reducedCcs;
        reducedCCS[k] = c->ccsCount < 2 ? (c->ccsCount ? t[0] : 0) : t[i] + (b - i) * (t[i + 1] - t[i]);
    }
}

void ReducedCCSToRawDriftBin(Calibrator *c, double *reducedCCS, double *mzVals, double *rts, int size, double *driftBin)
{
    for (int k = 0; k < size; k++)
    {
        double *t = c->reducedCcs, v = reducedCCS[k];
        int i = 0;
        if (c->ccsCount < 2)
        {
            driftBin[k] = 0;
            continue;
        }
        while (i < c->ccsCount - 2 && (v - t[i + 1]) * (t[1] - t[0]) > 0)
            i++;
        driftBin[k] = (i + (v - t[i]) / (t[i + 1] - t[i])) * c->pusherInterval;
    }
    AlignedDriftTimeToRawDriftBin(c, driftBin, mzVals, size, driftBin);
}

static double reduced_mass_root(double mz, int charge)
{
    double m = mz * charge;
    return sqrt(m * N2_MASS / (m + N2_MASS));
}

void CCSToReducedCCS(Calibrator *c, double *ccs, double *mzVals, int *charge, int size, double *reducedCCS)
{
    for (int i = 0; i < size; i++)
        reducedCCS[i] = ccs[i] * reduced_mass_root(mzVals[i], charge[i]) / charge[i];
}

void ReducedCCSToCCS(Calibrator *c, double *reducedCCS, double *mzVals, int *charge, int size, double *ccs)
{
    for (int i = 0; i < size; i++)
        ccs[i] = reducedCCS[i] * charge[i] / reduced_mass_root(mzVals[i], charge[i]);
}

/*
 * Stand-in for the tool vendor's dll/Interface.dll, which can't be had here. It simulates one tool
 * on one serial port, described by the text file that the environment variable DORDERO_TOOL_FILE
 * names (format in README.md). Without that file no tool is found.
 *
 * Build: gcc -shared -fPIC -o dll/Interface.dll stubs/Interface/Interface.c
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { DLL_OK = 0, DLL_ERR_OBJ = -2, DLL_ERR_PARAM = -3 };
enum { APP_TYPE_APP = 1 };

#define MAX_CYCLES 1000
#define RECORD_SIZE 255
#define HEADER_SIZE 28
#define SECTIONS 3

typedef struct {
    uint32_t time;
    uint32_t clearance;
    float desired, max, temperature, voltage;
    uint8_t multiplier[SECTIONS];
    uint16_t denominator[SECTIONS];
    uint8_t count[SECTIONS];
    uint16_t samples[(RECORD_SIZE - HEADER_SIZE - SECTIONS * 4) / 2];
} Cycle;

static struct {
    int loaded, present, connected;
    uint8_t port, variant;
    char serial[64], firmware[64];
    float desired, deviationL, deviationH;
    uint32_t serviceCounter, serviceLimit, operatingTime;
    long clockOffset;
    uint32_t cycleCount;
    Cycle cycles[MAX_CYCLES];
} tool;

/* One cycle line: cycle TIME CLEARANCE DESIRED MAX TEMPERATURE VOLTAGE, then each of the three
 * sections as "/ MULTIPLIER DENOMINATOR SAMPLE...". */
static void parse_cycle(char *rest)
{
    if (tool.cycleCount == MAX_CYCLES) return;
    Cycle *c = &tool.cycles[tool.cycleCount];
    memset(c, 0, sizeof *c);
    char *section = strchr(rest, '/');
    if (section) *section++ = '\0';
    if (sscanf(rest, "%u %u %f %f %f %f", &c->time, &c->clearance, &c->desired, &c->max,
               &c->temperature, &c->voltage) != 6) return;

    size_t used = 0, capacity = sizeof c->samples / sizeof c->samples[0];
    for (int s = 0; s < SECTIONS && section; s++) {
        char *next = strchr(section, '/');
        if (next) *next++ = '\0';
        char *token = strtok(section, " \t\r\n");
        c->multiplier[s] = token ? (uint8_t)atoi(token) : 0;
        token = strtok(NULL, " \t\r\n");
        c->denominator[s] = token ? (uint16_t)atoi(token) : 0;
        while ((token = strtok(NULL, " \t\r\n")) && used < capacity) {
            c->samples[used++] = (uint16_t)atoi(token);
            c->count[s]++;
        }
        section = next;
    }
    tool.cycleCount++;
}

static void load_tool(void)
{
    if (tool.loaded) return;
    tool.loaded = 1;
    const char *path = getenv("DORDERO_TOOL_FILE");
    FILE *file = path ? fopen(path, "r") : NULL;
    if (!file) return;

    char line[2048], key[32];
    int offset;
    while (fgets(line, sizeof line, file)) {
        if (sscanf(line, "%31s %n", key, &offset) != 1 || key[0] == '#') continue;
        char *value = line + offset;
        value[strcspn(value, "\r\n")] = '\0';
        if (!strcmp(key, "port")) tool.port = (uint8_t)atoi(value);
        else if (!strcmp(key, "serial")) snprintf(tool.serial, sizeof tool.serial, "%s", value);
        else if (!strcmp(key, "firmware")) snprintf(tool.firmware, sizeof tool.firmware, "%s", value);
        else if (!strcmp(key, "variant")) tool.variant = (uint8_t)atoi(value);
        else if (!strcmp(key, "desired_pressure")) tool.desired = strtof(value, NULL);
        else if (!strcmp(key, "deviation_low")) tool.deviationL = strtof(value, NULL);
        else if (!strcmp(key, "deviation_high")) tool.deviationH = strtof(value, NULL);
        else if (!strcmp(key, "service_counter")) tool.serviceCounter = (uint32_t)strtoul(value, NULL, 10);
        else if (!strcmp(key, "service_limit")) tool.serviceLimit = (uint32_t)strtoul(value, NULL, 10);
        else if (!strcmp(key, "operating_time")) tool.operatingTime = (uint32_t)strtoul(value, NULL, 10);
        else if (!strcmp(key, "clock_offset")) tool.clockOffset = strtol(value, NULL, 10);
        else if (!strcmp(key, "cycle")) parse_cycle(value);
    }
    fclose(file);
    tool.present = 1;
}

static void put_u32(uint8_t *p, uint32_t v)
{
    p[0] = (uint8_t)v; p[1] = (uint8_t)(v >> 8); p[2] = (uint8_t)(v >> 16); p[3] = (uint8_t)(v >> 24);
}

static void put_float(uint8_t *p, float f)
{
    uint32_t v;
    memcpy(&v, &f, sizeof v);
    put_u32(p, v);
}

static void put_u16_be(uint8_t *p, uint16_t v)
{
    p[0] = (uint8_t)(v >> 8); p[1] = (uint8_t)v;
}

int GetComPort(uint8_t *foundPorts, uint32_t maxPorts, uint8_t *numberOfFoundPorts)
{
    load_tool();
    *numberOfFoundPorts = 0;
    if (tool.present && maxPorts > 0) {
        foundPorts[0] = tool.port;
        *numberOfFoundPorts = 1;
    }
    return DLL_OK;
}

int GetAppType(uint8_t *foundAppTypes, uint32_t maxPorts)
{
    load_tool();
    if (tool.present && maxPorts > 0) foundAppTypes[0] = APP_TYPE_APP;
    return DLL_OK;
}

int ConnectAsUser(uint8_t comPort, const char *user)
{
    (void)user;
    load_tool();
    if (!tool.present || comPort != tool.port) return DLL_ERR_PARAM;
    tool.connected = 1;
    return DLL_OK;
}

int Disconnect(void)
{
    tool.connected = 0;
    return DLL_OK;
}

#define REQUIRE_CONNECTION() do { if (!tool.connected) return DLL_ERR_OBJ; } while (0)

int KeepAlive(void) { REQUIRE_CONNECTION(); return DLL_OK; }
int ResetHistoryTime(void) { REQUIRE_CONNECTION(); return DLL_OK; }
int ResetHistoryIndex(void) { REQUIRE_CONNECTION(); return DLL_OK; }

static int copy_text(char *buffer, uint32_t maxLength, const char *text)
{
    REQUIRE_CONNECTION();
    snprintf(buffer, maxLength, "%s", text);
    return DLL_OK;
}

int GetSerialNumber(char *serialNumber, uint32_t maxLength) { return copy_text(serialNumber, maxLength, tool.serial); }
int GetFwVersion(char *version, uint32_t maxLength) { return copy_text(version, maxLength, tool.firmware); }

int GetDeviceVariant(uint8_t *variant) { REQUIRE_CONNECTION(); *variant = tool.variant; return DLL_OK; }
int GetDesiredPressure(float *value) { REQUIRE_CONNECTION(); *value = tool.desired; return DLL_OK; }
int GetPressureDeviationL(float *value) { REQUIRE_CONNECTION(); *value = tool.deviationL; return DLL_OK; }
int GetPressureDeviationH(float *value) { REQUIRE_CONNECTION(); *value = tool.deviationH; return DLL_OK; }
int GetServiceCounter(uint32_t *value) { REQUIRE_CONNECTION(); *value = tool.serviceCounter; return DLL_OK; }
int GetServiceLimit(uint32_t *value) { REQUIRE_CONNECTION(); *value = tool.serviceLimit; return DLL_OK; }
int GetMaxOperatingTime(uint32_t *value) { REQUIRE_CONNECTION(); *value = tool.operatingTime; return DLL_OK; }
int GetProcessCounter(uint32_t *value) { REQUIRE_CONNECTION(); *value = tool.cycleCount; return DLL_OK; }

int GetDate(uint32_t *unixTimeStamp)
{
    REQUIRE_CONNECTION();
    *unixTimeStamp = (uint32_t)(time(NULL) + tool.clockOffset);
    return DLL_OK;
}

int SetDate(uint32_t unixTimeStamp)
{
    REQUIRE_CONNECTION();
    tool.clockOffset = (long)unixTimeStamp - (long)time(NULL);
    return DLL_OK;
}

/* The recorded cycles are in time order, so the matching ones form one index range. */
int GetHistoryRange(uint32_t timeLow, uint32_t timeHigh, uint32_t *indexLow, uint32_t *indexHigh, uint32_t timeoutMs)
{
    (void)timeoutMs;
    REQUIRE_CONNECTION();
    uint32_t low = 0, high = 0;
    for (uint32_t i = 0; i < tool.cycleCount; i++) {
        if (tool.cycles[i].time < timeLow) low = i + 1;
        if (tool.cycles[i].time < timeHigh) high = i + 1;
    }
    *indexLow = low;
    *indexHigh = high > low ? high : low;
    return DLL_OK;
}

int GetHistoryRecordByCycleIdx(uint32_t cycleIndex, uint8_t *buffer, uint32_t timeoutMs)
{
    (void)timeoutMs;
    REQUIRE_CONNECTION();
    memset(buffer, 0, RECORD_SIZE);
    if (cycleIndex >= tool.cycleCount) {
        put_u32(buffer, cycleIndex + 1);
        return DLL_OK;
    }

    const Cycle *c = &tool.cycles[cycleIndex];
    put_u32(buffer, cycleIndex);
    put_u32(buffer + 4, c->time);
    put_u32(buffer + 8, c->clearance);
    put_float(buffer + 12, c->desired);
    put_float(buffer + 16, c->max);
    put_float(buffer + 20, c->temperature);
    put_float(buffer + 24, c->voltage);

    uint8_t *p = buffer + HEADER_SIZE;
    const uint16_t *sample = c->samples;
    for (int s = 0; s < SECTIONS; s++) {
        *p++ = c->multiplier[s];
        *p++ = c->count[s];
        put_u16_be(p, c->denominator[s]);
        p += 2;
        for (int i = 0; i < c->count[s]; i++, p += 2) put_u16_be(p, *sample++);
    }
    return DLL_OK;
}

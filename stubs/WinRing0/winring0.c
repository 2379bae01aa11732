/*
 * Stand-in for the WinRing0 driver library (a device these machines lack). It simulates one Intel
 * desktop CPU and its board: CPUID, a table of MSRs that reads back what was written, the
 * overclocking mailbox at MSR 0x150, PCI configuration space, physical memory behind MCHBAR, the
 * Super I/O hardware monitor (index/data ports 0x295/0x296) and the board's MCU (ports 0x3A0/0x3A1).
 * Initial values come from the text file named by WINRING0_STATE, else winring0-board.txt beside
 * this library; without a file the driver does not open. WINRING0_MCU_FAIL=1 makes the MCU fail.
 * Build: gcc -shared -fPIC -o libWinRing0x64.so winring0.c
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_ENTRIES 256
typedef struct { uint64_t key; uint64_t value; } entry_t;
typedef struct { entry_t items[MAX_ENTRIES]; int count; } table_t;

static table_t msrs, pci, mem;
static uint8_t hwm[256], hwm_index;
static char vendor[13], brand[49];
static uint32_t signature, base_mhz, max_mhz, bus_mhz;
/* Mailbox state per domain: 0 cores, 1 graphics, 2 ring, 3 system agent, 4 IO. */
static uint32_t vf_ratio[5], vf_target[5], vf_mode[5], oc_max[5];
static int32_t vf_offset[5];
static int oc_locked, iccmax_ratio = 255;
static uint32_t mailbox_eax, mailbox_edx;
/* MCU */
static int mcu_fail, mcu_cmd, mcu_bytes, mcu_fw_blocks;
static uint8_t mcu_status, mcu_data_out[2], mcu_out_pos, mcu_expect[2];
static uint16_t mcu_sum;
static int opened;

static entry_t *find(table_t *t, uint64_t key)
{
    for (int i = 0; i < t->count; i++)
        if (t->items[i].key == key) return &t->items[i];
    return NULL;
}

static void put(table_t *t, uint64_t key, uint64_t value)
{
    entry_t *e = find(t, key);
    if (!e && t->count < MAX_ENTRIES) e = &t->items[t->count++];
    if (e) { e->key = key; e->value = value; }
}

static int load_state(void)
{
    const char *path = getenv("WINRING0_STATE");
    char buf[1024];
    if (!path) {
        Dl_info info;
        if (!dladdr((void *)load_state, &info)) return 0;
        snprintf(buf, sizeof buf, "%s", info.dli_fname);
        char *slash = strrchr(buf, '/');
        snprintf(slash ? slash + 1 : buf, sizeof buf - (slash ? (size_t)(slash + 1 - buf) : 0), "winring0-board.txt");
        path = buf;
    }
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    memset(&msrs, 0, sizeof msrs); memset(&pci, 0, sizeof pci); memset(&mem, 0, sizeof mem);
    memset(hwm, 0, sizeof hwm);
    char line[256], word[32];
    while (fgets(line, sizeof line, f)) {
        unsigned long long a, b, c, d, e;
        long long o;
        if (sscanf(line, "%31s", word) != 1 || word[0] == '#') continue;
        if (!strcmp(word, "vendor")) sscanf(line, "%*s %12s", vendor);
        else if (!strcmp(word, "brand")) { char *p = line + 6; p[strcspn(p, "\r\n")] = 0; snprintf(brand, sizeof brand, "%s", p); }
        else if (!strcmp(word, "signature") && sscanf(line, "%*s %lli", &a) == 1) signature = (uint32_t)a;
        else if (!strcmp(word, "frequency") && sscanf(line, "%*s %lli %lli %lli", &a, &b, &c) == 3) { base_mhz = a; max_mhz = b; bus_mhz = c; }
        else if (!strcmp(word, "msr") && sscanf(line, "%*s %lli %lli", &a, &b) == 2) put(&msrs, a, b);
        else if (!strcmp(word, "pci") && sscanf(line, "%*s %lli %lli %lli %lli %lli", &a, &b, &c, &d, &e) == 5)
            put(&pci, (a << 8 | (b & 0x1F) << 3 | (c & 7)) << 16 | d, e);
        else if (!strcmp(word, "mem") && sscanf(line, "%*s %lli %lli", &a, &b) == 2) put(&mem, a, b);
        else if (!strcmp(word, "hwm") && sscanf(line, "%*s %lli %lli", &a, &b) == 2) hwm[a & 0xFF] = (uint8_t)b;
        else if (!strcmp(word, "domain") && sscanf(line, "%*s %lli %lli %lli %lli %lli %lli", &a, &b, &c, &d, &o, &e) == 6 && a < 5) {
            vf_ratio[a] = b; vf_target[a] = c; vf_mode[a] = d; vf_offset[a] = (int32_t)o; oc_max[a] = e;
        }
        else if (!strcmp(word, "oc_locked") && sscanf(line, "%*s %lli", &a) == 1) oc_locked = (int)a;
        else if (!strcmp(word, "iccmax_ratio") && sscanf(line, "%*s %lli", &a) == 1) iccmax_ratio = (int)a;
        else if (!strcmp(word, "mcu_fail") && sscanf(line, "%*s %lli", &a) == 1) mcu_fail = (int)a;
    }
    fclose(f);
    const char *fail = getenv("WINRING0_MCU_FAIL");
    if (fail) mcu_fail = atoi(fail);
    return 1;
}

int InitializeOls(void) { opened = load_state(); return opened; }
void DeinitializeOls(void) { opened = 0; }
uint32_t GetDllStatus(void) { return opened ? 0 : 1; }

int Cpuid(uint32_t index, uint32_t *eax, uint32_t *ebx, uint32_t *ecx, uint32_t *edx)
{
    uint32_t r[4] = {0, 0, 0, 0};
    if (index == 0) { r[0] = 0x16; memcpy(&r[1], vendor, 4); memcpy(&r[3], vendor + 4, 4); memcpy(&r[2], vendor + 8, 4); }
    else if (index == 1) r[0] = signature;
    else if (index == 0x16) { r[0] = base_mhz; r[1] = max_mhz; r[2] = bus_mhz; }
    else if (index == 0x80000000) r[0] = 0x80000004;
    else if (index >= 0x80000002 && index <= 0x80000004) memcpy(r, brand + (index - 0x80000002) * 16, 16);
    *eax = r[0]; *ebx = r[1]; *ecx = r[2]; *edx = r[3];
    return 1;
}

static uint64_t msr(uint32_t index) { entry_t *e = find(&msrs, index); return e ? e->value : 0; }

static int highest_turbo_ratio(void)
{
    uint64_t v = msr(0x1AD);
    int max = 0;
    for (int i = 0; i < 8; i++) if ((int)((v >> (i * 8)) & 0xFF) > max) max = (v >> (i * 8)) & 0xFF;
    return max;
}

/* Runs one mailbox request: command in EDX[7:0], domain in EDX[15:8], run bit EDX[31]. */
static void mailbox(uint32_t eax, uint32_t edx)
{
    uint32_t cmd = edx & 0xFF, domain = (edx >> 8) & 0xFF, code = 0, data = 0;
    if (domain > 4) code = 0x2;
    else if (cmd == 0x01) data = oc_max[domain] | 1u << 8 | 1u << 9 | 1u << 10;
    else if (cmd == 0x10)
        data = vf_ratio[domain] | vf_target[domain] << 8 | vf_mode[domain] << 20 | ((uint32_t)vf_offset[domain] & 0x7FF) << 21;
    else if (cmd == 0x11) {
        uint32_t ratio = eax & 0xFF, target = (eax >> 8) & 0xFFF, mode = (eax >> 20) & 1;
        int32_t offset = (int32_t)(eax >> 21);
        if (offset & 0x400) offset -= 0x800;
        if (oc_locked) code = 0x1;
        else if (ratio > oc_max[domain]) code = 0x3;
        else if (target > 1556 || offset > 512 || offset < -512) code = 0x4;
        else { vf_ratio[domain] = ratio; vf_target[domain] = target; vf_mode[domain] = mode; vf_offset[domain] = offset; }
    }
    else code = 0x2;
    mailbox_eax = code ? 0 : data;
    mailbox_edx = code;
}

int Rdmsr(uint32_t index, uint32_t *eax, uint32_t *edx)
{
    uint64_t v;
    if (index == 0x150) { *eax = mailbox_eax; *edx = mailbox_edx; return 1; }
    if (index == 0x198) {
        uint64_t ratio = highest_turbo_ratio();
        int64_t volt = vf_mode[0] && vf_target[0] ? vf_target[0]
            : 1126 + (ratio > 37 ? (int64_t)(ratio - 37) * 26 : 0) + vf_offset[0];
        v = ratio << 8 | (uint64_t)(volt * 8) << 32;
    }
    else if (index == 0x19C) v = 1ull << 31 | (uint64_t)(((msr(0x1A2) >> 16) & 0xFF) - hwm[0x28]) << 16;
    else if (index == 0x621) v = msr(0x620) & 0x7F;
    else if (index == 0x64F) v = msr(0x64F) | (highest_turbo_ratio() > iccmax_ratio ? 0x100 | 0x1000000 : 0);
    else if (find(&msrs, index)) v = msr(index);
    else return 0;
    *eax = (uint32_t)v; *edx = (uint32_t)(v >> 32);
    return 1;
}

int Wrmsr(uint32_t index, uint32_t eax, uint32_t edx)
{
    uint64_t v = (uint64_t)edx << 32 | eax;
    if (index == 0x150) { if (edx & 0x80000000u) mailbox(eax, edx); return 1; }
    if (index == 0x35 || index == 0xCE || index == 0x198 || index == 0x19C || index == 0x621 || !find(&msrs, index)) return 0;
    if (index == 0x64F) v = msr(0x64F) & v & 0xFFFF0000u;
    put(&msrs, index, v);
    return 1;
}

/* MCU: 0x01 identify, 0x10 begin, 0x11 one 32-byte block, 0x12 verify (two checksum bytes), 0x13 end. */
static void mcu_command(uint8_t cmd)
{
    mcu_cmd = cmd; mcu_bytes = 0; mcu_status = 0;
    if (cmd == 0x01) { mcu_data_out[0] = 0x90; mcu_data_out[1] = 0x01; mcu_out_pos = 0; }
    else if (cmd == 0x10) { mcu_sum = 0; mcu_fw_blocks = 0; }
    else if (cmd == 0x11 || cmd == 0x12) mcu_status = 0x01;
    else if (cmd != 0x13) mcu_status = 0xE0;
}

static void mcu_data(uint8_t value)
{
    if (mcu_cmd == 0x11 && mcu_bytes < 32) {
        mcu_sum += value;
        if (++mcu_bytes == 32) { mcu_fw_blocks++; mcu_status = 0; }
    } else if (mcu_cmd == 0x12 && mcu_bytes < 2) {
        mcu_expect[mcu_bytes++] = value;
        if (mcu_bytes == 2) {
            uint16_t sum = mcu_fail ? (uint16_t)(mcu_sum + 1) : mcu_sum;
            mcu_status = (mcu_expect[0] | mcu_expect[1] << 8) == sum ? 0 : 0xE1;
        }
    } else mcu_status = 0xE0;
}

uint8_t ReadIoPortByte(uint16_t port)
{
    /* The board's voltage regulators (registers 0x40 DRAM, 0x41 PCH; 10 mV steps over 1.000 V and
     * 0.900 V, 0 for auto) drive the matching readings. */
    if (port == 0x296 && hwm_index == 0x24 && hwm[0x40]) return (uint8_t)((1000 + hwm[0x40] * 10) / 8);
    if (port == 0x296 && hwm_index == 0x25 && hwm[0x41]) return (uint8_t)((900 + hwm[0x41] * 10) / 8);
    if (port == 0x296) return hwm[hwm_index];
    if (port == 0x3A0) return mcu_status;
    if (port == 0x3A1) return mcu_out_pos < 2 ? mcu_data_out[mcu_out_pos++] : 0xFF;
    return 0xFF;
}

void WriteIoPortByte(uint16_t port, uint8_t value)
{
    if (port == 0x295) hwm_index = value;
    else if (port == 0x296) hwm[hwm_index] = value;
    else if (port == 0x3A0) mcu_command(value);
    else if (port == 0x3A1) mcu_data(value);
}

int ReadPciConfigDwordEx(uint32_t address, uint32_t reg, uint32_t *value)
{
    entry_t *e = find(&pci, (uint64_t)address << 16 | reg);
    *value = e ? (uint32_t)e->value : 0xFFFFFFFFu;
    return 1;
}

int WritePciConfigDwordEx(uint32_t address, uint32_t reg, uint32_t value)
{
    put(&pci, (uint64_t)address << 16 | reg, value);
    return 1;
}

uint32_t ReadPhysicalMemory(uintptr_t address, uint8_t *buffer, uint32_t count, uint32_t unitSize)
{
    for (uint32_t i = 0; i < count * unitSize; i++) {
        uint64_t a = address + i;
        entry_t *e = find(&mem, a & ~3ull);
        buffer[i] = e ? (uint8_t)(e->value >> ((a & 3) * 8)) : 0;
    }
    return count * unitSize;
}

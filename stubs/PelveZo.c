/*
 * Stand-in for PelveZo.dll, the USB driver library of the Model 3500 and 3600 amplifiers, and for
 * the amplifiers themselves, which cannot be had here. It keeps the instruments in memory and
 * answers the program's calls (src/PelveZo.cs) the way the callers in src/P5.cs and
 * src/P7Instrument.cs read them. Mono loads it for [DllImport("PelveZo.dll")] as libPelveZo.so.
 *
 *   gcc -shared -fPIC -o libPelveZo.so PelveZo.c
 *
 * PELVEZO_DEVICES replaces the instruments: "protocol,serial,name" for each, separated by ';'.
 * A Model 3500 (protocol 5 or 6) reports a custom hardware configuration block, a Model 3600
 * (protocol 7) the standard flag.
 * PELVEZO_EVENTS names a file of things that happen at the instruments, one a line:
 * "SERIAL panel" (the front panel takes control), "SERIAL ttl on", "SERIAL ttl off",
 * "SERIAL unplug", "SERIAL plug". At each call the file, if it exists, is read and deleted.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_DEVICES 8
#define NAME_LEN 18
#define CONFIG_LEN (51 + 16 * 59)
#define STATUS_NO_DEVICE 2
#define STATUS_BAD_REQUEST 3
#define STATUS_INVALID_PROTOCOL 224

typedef struct {
	uint8_t protocol;
	char serial[16];
	char name[NAME_LEN + 1];
	int plugged, remote, ttl;
	uint8_t programs[6][36]; /* 0: running program, 1-5: saved programs */
	char names[6][NAME_LEN + 1];
} device;

static device devices[MAX_DEVICES];
static int device_count = -1;

/* The standard settings (InstrumentConfig, Model3500/3600InstrumentConfig) as mantissa, exponent. */
static const int8_t high_pass[8][2] = {{3, -1}, {1, 0}, {3, 0}, {1, 1}, {3, 1}, {1, 2}, {3, 2}, {5, 2}};
static const int8_t low_pass[8][2] = {{1, 2}, {3, 2}, {5, 2}, {1, 3}, {3, 3}, {5, 3}, {1, 4}, {2, 4}};
static const int8_t gains_3500[13][2] = {{2, 0}, {4, 0}, {1, 1}, {2, 1}, {5, 1}, {1, 2}, {2, 2},
	{5, 2}, {1, 3}, {2, 3}, {5, 3}, {1, 4}, {2, 4}};

static int data_length(const device *d)
{
	return d->protocol == 7 ? 36 : 35;
}

static void copy_name(char *to, const char *from)
{
	strncpy(to, from, NAME_LEN);
	to[NAME_LEN] = 0;
}

static void add_device(int protocol, const char *serial, const char *name)
{
	device *d = &devices[device_count++];
	memset(d, 0, sizeof *d);
	d->protocol = (uint8_t)protocol;
	strncpy(d->serial, serial, sizeof d->serial - 1);
	copy_name(d->name, name);
	d->plugged = 1;
	for (int slot = 0; slot < 6; slot++) {
		uint8_t *p = d->programs[slot];
		for (int ch = 0; ch < 16; ch++) {
			p[2 * ch] = (1 << 4) | (4 << 1);          /* high pass 1 Hz, low pass 3 kHz */
			p[2 * ch + 1] = (1 << 5) | ((slot + 2) << 1); /* record, gain by slot */
		}
		p[33] = 1; /* monitor B on channel 2 */
		if (d->protocol == 7)
			p[35] = 16; /* (-) input bus on REF */
		if (slot > 0)
			snprintf(d->names[slot], NAME_LEN + 1, "Setup %d", slot);
	}
}

static void load_devices(void)
{
	const char *list = getenv("PELVEZO_DEVICES");
	device_count = 0;
	if (list == NULL) {
		add_device(5, "35A0417", "Rig A");
		add_device(7, "36B0932", "Rig B");
		return;
	}
	char buf[512];
	strncpy(buf, list, sizeof buf - 1);
	buf[sizeof buf - 1] = 0;
	char *save = NULL;
	for (char *entry = strtok_r(buf, ";", &save); entry && device_count < MAX_DEVICES;
	     entry = strtok_r(NULL, ";", &save)) {
		char serial[16] = "", name[NAME_LEN + 1] = "";
		int protocol;
		if (sscanf(entry, " %d , %15[^,] , %18[^\n]", &protocol, serial, name) >= 2)
			add_device(protocol, serial, name);
	}
}

static void process_events(void)
{
	const char *path = getenv("PELVEZO_EVENTS");
	FILE *f = path ? fopen(path, "r") : NULL;
	if (f == NULL)
		return;
	char line[128], serial[64], what[64], arg[64];
	while (fgets(line, sizeof line, f)) {
		arg[0] = 0;
		if (sscanf(line, "%63s %63s %63s", serial, what, arg) < 2)
			continue;
		for (int i = 0; i < device_count; i++) {
			device *d = &devices[i];
			if (strcmp(d->serial, serial) != 0)
				continue;
			if (strcmp(what, "panel") == 0)
				d->remote = 0;
			else if (strcmp(what, "ttl") == 0)
				d->ttl = strcmp(arg, "on") == 0;
			else if (strcmp(what, "unplug") == 0)
				d->plugged = d->remote = 0;
			else if (strcmp(what, "plug") == 0)
				d->plugged = 1;
		}
	}
	fclose(f);
	remove(path);
}

/* Every call starts here: it brings the instruments up to date with what happened at them. */
static void update(void)
{
	if (device_count < 0)
		load_devices();
	process_events();
}

static device *lookup(uint32_t handle)
{
	update();
	if (handle < 1 || handle > (uint32_t)device_count || !devices[handle - 1].plugged)
		return NULL;
	return &devices[handle - 1];
}

static void put_setting(uint8_t *out, const int8_t value[2])
{
	out[0] = (uint8_t)value[0];
	out[1] = value[1] < 0 ? (uint8_t)(0x40 | -value[1]) : (uint8_t)value[1];
}

static void write_config(const device *d, uint8_t *out)
{
	out[1] = 1; /* layout revision */
	if (d->protocol == 7)
		return; /* byte 2 = 0: the standard configuration */
	out[2] = 1;
	for (int ch = 0; ch < 16; ch++) {
		uint8_t *c = out + 51 + 59 * ch;
		c[0] = (uint8_t)ch;
		for (int i = 0; i < 8; i++) {
			put_setting(c + 1 + 2 * i, high_pass[i]);
			put_setting(c + 17 + 2 * i, low_pass[i]);
		}
		for (int i = 0; i < 13; i++)
			put_setting(c + 33 + 2 * i, gains_3500[i]);
	}
}

static int response_length(const device *d, uint8_t verb, uint32_t *length)
{
	switch (verb) {
	case 166: *length = 1 + NAME_LEN; break;
	case 170: *length = CONFIG_LEN; break;
	case 176: case 177: case 178: *length = 2 + (uint32_t)data_length(d); break;
	case 179: case 180: case 182: *length = 1; break;
	case 183:
		*length = 1;
		for (int slot = 1; slot <= 5; slot++)
			*length += (uint32_t)strlen(d->names[slot]) + 1;
		break;
	case 185: *length = 2; break;
	case 186: *length = 3; break;
	default: return 0;
	}
	return 1;
}

uint32_t DRADEREX_Configure(uint32_t timeoutMilliseconds)
{
	(void)timeoutMilliseconds;
	update();
	return 0;
}

uint32_t DRADEREX_GetDeviceCount(uint32_t *count)
{
	update();
	*count = 0;
	for (int i = 0; i < device_count; i++)
		*count += (uint32_t)devices[i].plugged;
	return 0;
}

uint32_t DRADEREX_GetDeviceDescriptions2(uint32_t maxDevices, uint32_t *count, uint32_t *handles,
                                         uint8_t *protocols, uint8_t *buf)
{
	update();
	*count = 0;
	for (int i = 0; i < device_count && *count < maxDevices; i++) {
		device *d = &devices[i];
		if (!d->plugged)
			continue;
		uint8_t *block = buf + 64 * *count;
		memset(block, 0, 64);
		strncpy((char *)block, d->serial, 16);
		snprintf((char *)block + 16, 48, "Model %s", d->protocol == 7 ? "3600" : "3500");
		handles[*count] = (uint32_t)i + 1;
		protocols[*count] = d->protocol;
		(*count)++;
	}
	return 0;
}

uint32_t DRADEREX_GetResponseLength2(uint32_t handle, uint8_t verb, uint32_t *length)
{
	device *d = lookup(handle);
	if (d == NULL)
		return STATUS_NO_DEVICE;
	return response_length(d, verb, length) ? 0 : STATUS_INVALID_PROTOCOL;
}

uint32_t DRADEREX_SendMessage(uint32_t handle, uint8_t verb, uint8_t *in, uint8_t *out)
{
	device *d = lookup(handle);
	uint32_t length;
	if (d == NULL)
		return STATUS_NO_DEVICE;
	if (!response_length(d, verb, &length))
		return STATUS_INVALID_PROTOCOL;
	int n = data_length(d);
	int slot = in ? in[0] : 0;
	if ((verb == 177 || verb == 178 || verb == 179 || verb == 180) && (slot < 1 || slot > 5))
		return STATUS_BAD_REQUEST;
	if ((verb == 179 || verb == 180 || verb == 182) && in == NULL)
		return STATUS_BAD_REQUEST;
	memset(out, 0, length);
	out[0] = verb;
	switch (verb) {
	case 166:
		memcpy(out + 1, d->name, strlen(d->name));
		break;
	case 170:
		write_config(d, out);
		break;
	case 178:
		memcpy(d->programs[0], d->programs[slot], (size_t)n);
		/* fall through - the reply carries the program */
	case 176: case 177:
		out[1] = (uint8_t)slot;
		memcpy(out + 2, d->programs[slot], (size_t)n);
		break;
	case 179:
		memcpy(d->programs[slot], d->programs[0], (size_t)n);
		copy_name(d->names[slot], (const char *)in + 1);
		break;
	case 180:
		memcpy(d->programs[slot], in + 1, (size_t)n);
		copy_name(d->names[slot], (const char *)in + 1 + n);
		break;
	case 182:
		memcpy(d->programs[0], in, (size_t)n);
		break;
	case 183: {
		char *p = (char *)out + 1;
		for (int i = 1; i <= 5; i++) {
			strcpy(p, d->names[i]);
			p += strlen(d->names[i]) + 1;
		}
		break;
	}
	case 185:
		out[0] = 201;
		out[1] = (uint8_t)d->ttl;
		d->remote = 1;
		break;
	case 186:
		out[1] = (uint8_t)d->remote;
		out[2] = (uint8_t)d->ttl;
		break;
	}
	return 0;
}

uint32_t DRADEREX_ClearBuffers(uint32_t handle)
{
	return lookup(handle) ? 0 : STATUS_NO_DEVICE;
}

uint32_t DRADEREX_Shutdown(void)
{
	return 0;
}

/* Stand-in for CameraDll.dll, the native library through which the spectrometer calibration GUI talks to the
 * Dalsa line-scan camera and the Atmel control board over serial ports. No serial port is opened: the camera is
 * simulated in memory. It keeps its settings and answers Dalsa-style text commands:
 *   gcp          -> the camera parameters        ssf <Hz>  -> set the line rate
 *   set <us>     -> set the exposure time        sem <n>   -> set the exposure mode
 *   rc           -> reset to the defaults
 * Every call returns 0 on success and -1 when the device is not open, the port is invalid, a buffer is too small
 * or the command is unknown. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static int dalsa_port = -1, atmel_port = -1;
static int line_rate, exposure_us, exposure_mode;

static void reset_camera(void) { line_rate = 20000; exposure_us = 45; exposure_mode = 2; }

int initDalsa(int port)
{
    if (port < 1 || dalsa_port >= 0) return -1;
    dalsa_port = port;
    reset_camera();
    return 0;
}

static int reply(char *buffer, int buf_size, const char *text)
{
    if (buffer == NULL || buf_size <= (int)strlen(text)) return -1;
    strcpy(buffer, text);
    return 0;
}

int getStatusDalsa(char *buffer, int buf_size)
{
    char text[160];
    if (dalsa_port < 0) return -1;
    snprintf(text, sizeof text, "COM%d Line Rate: %d Hz Exposure Time: %d us Exposure Mode: %d OK>",
             dalsa_port, line_rate, exposure_us, exposure_mode);
    return reply(buffer, buf_size, text);
}

int sendCommandDalsa(char *buffer, int buf_size, char *command, int command_size)
{
    char cmd[64];
    int value;
    if (dalsa_port < 0 || command == NULL || command_size <= 0) return -1;
    snprintf(cmd, sizeof cmd, "%.*s", command_size, command);
    if (strcmp(cmd, "gcp") == 0) return getStatusDalsa(buffer, buf_size);
    if (strcmp(cmd, "rc") == 0) { reset_camera(); return reply(buffer, buf_size, "OK>"); }
    if (sscanf(cmd, "ssf %d", &value) == 1 && value > 0) { line_rate = value; return reply(buffer, buf_size, "OK>"); }
    if (sscanf(cmd, "set %d", &value) == 1 && value > 0) { exposure_us = value; return reply(buffer, buf_size, "OK>"); }
    if (sscanf(cmd, "sem %d", &value) == 1 && value >= 1 && value <= 8) { exposure_mode = value; return reply(buffer, buf_size, "OK>"); }
    reply(buffer, buf_size, "Error: unknown command or value");
    return -1;
}

int closeDalsa(void)
{
    if (dalsa_port < 0) return -1;
    dalsa_port = -1;
    return 0;
}

int initAtmel(int port)
{
    if (port < 1 || atmel_port >= 0) return -1;
    atmel_port = port;
    return 0;
}

int closeAtmel(void)
{
    if (atmel_port < 0) return -1;
    atmel_port = -1;
    return 0;
}

/*
 * Stand-in for Sony's felica.dll, the PaSoRi RC-S330 reader and one KT295F card (not the
 * real library): a shared library named felica.dll that exports the functions DrameTor's
 * felica_dll_wrapper_basic / felica_dll_wrapper_mobile2 import, and serves one card from a file.
 *
 * The card file: the path in FELICA_CARD, else felica.card in the working directory;
 * IDm 8 bytes, PMm 8 bytes, then 16-byte blocks of service 0x0009.  No file: no card in the field;
 * a file shorter than 16 bytes: polling fails with a read error.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef int BOOL;

typedef struct
{
    unsigned char *system_code;
    unsigned char time_slot;
} POLLING;

typedef struct
{
    unsigned char *idm;
    unsigned char *pmm;
} CARD_INFORMATION;

/* EnumrationRwErrorType / EnumrationFeliCaErrorType */
enum
{
    FELICA_ERROR_NOT_OCCURRED = 0,
    RW_ERROR_NOT_OCCURRED = 100,
    RW_ILLEGAL_ARGUMENT = 102,
    RW_LIBRARY_NOT_INITIALIZED = 105,
    RW_LIBRARY_ALREADY_INITIALIZED = 106,
    RW_COMMUNICATIONS_PORT_NOT_OPENED = 120,
    RW_COMMUNICATIONS_PORT_ALREADY_OPENED = 121,
    RW_DATA_RECEIVING_TIME_OUT = 156,
};

#define BLOCK_BYTES 16
#define HEADER_BYTES 16
#define SERVICE_CODE 0x0009

static int initialized;
static int opened;
static unsigned int last_error = RW_ERROR_NOT_OCCURRED;

static BOOL fail(unsigned int error)
{
    last_error = error;
    return 0;
}

static BOOL done(void)
{
    last_error = RW_ERROR_NOT_OCCURRED;
    return 1;
}

static const char *card_path(void)
{
    const char *path = getenv("FELICA_CARD");
    return path ? path : "felica.card";
}

/* Reads the whole card file; NULL when there is no card. */
static unsigned char *load_card(long *size)
{
    FILE *f = fopen(card_path(), "rb");
    unsigned char *data;

    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    *size = ftell(f);
    fseek(f, 0, SEEK_SET);
    data = malloc(*size > 0 ? *size : 1);
    if (*size < HEADER_BYTES || fread(data, 1, *size, f) != (size_t)*size)
    {
        free(data);
        data = NULL;
    }
    fclose(f);
    return data;
}

BOOL initialize_library(void)
{
    if (initialized)
        return fail(RW_LIBRARY_ALREADY_INITIALIZED);
    initialized = 1;
    return done();
}

BOOL open_reader_writer_auto(void)
{
    if (!initialized)
        return fail(RW_LIBRARY_NOT_INITIALIZED);
    if (opened)
        return fail(RW_COMMUNICATIONS_PORT_ALREADY_OPENED);
    opened = 1;
    return done();
}

BOOL reader_writer_is_alive(BOOL *alive)
{
    if (!initialized)
        return fail(RW_LIBRARY_NOT_INITIALIZED);
    *alive = 1;
    return done();
}

BOOL reader_writer_is_open(BOOL *open)
{
    if (!initialized)
        return fail(RW_LIBRARY_NOT_INITIALIZED);
    *open = opened;
    return done();
}

BOOL close_reader_writer(void)
{
    if (!opened)
        return fail(RW_COMMUNICATIONS_PORT_NOT_OPENED);
    opened = 0;
    return done();
}

BOOL dispose_library(void)
{
    if (!initialized)
        return fail(RW_LIBRARY_NOT_INITIALIZED);
    initialized = 0;
    opened = 0;
    return done();
}

BOOL get_last_error_types(unsigned int *felica_error, unsigned int *rw_error)
{
    *felica_error = FELICA_ERROR_NOT_OCCURRED;
    *rw_error = last_error;
    return 1;
}

BOOL polling_and_get_card_information(POLLING *polling, unsigned char *number_of_cards, CARD_INFORMATION *card)
{
    unsigned char *data;
    unsigned int code;
    long size;

    if (!opened)
        return fail(RW_COMMUNICATIONS_PORT_NOT_OPENED);
    *number_of_cards = 0;
    code = (polling->system_code[0] << 8) | polling->system_code[1];
    if (code != 0xFEE1 && code != 0xFFFF)
        return done();
    data = load_card(&size);
    if (!data)    /* a card file too short to read: a read error, as when the card leaves mid-read */
        return access(card_path(), F_OK) == 0 ? fail(RW_DATA_RECEIVING_TIME_OUT) : done();
    memcpy(card->idm, data, 8);
    memcpy(card->pmm, data + 8, 8);
    *number_of_cards = 1;
    free(data);
    return done();
}

/* Read (0x06) and write (0x08) without encryption, answered as 0x07 / 0x09. */
BOOL rw_communicate_thru(short timeout, short retry, unsigned char *command, unsigned char command_length,
                         unsigned char *response, unsigned char *response_length)
{
    int length = command_length - 1;    /* the length passed is one more than the packet's bytes */
    int blocks[16];
    int count, services, i, n;
    int status = 0x0000;
    unsigned char *data;
    long size;
    FILE *f;

    (void)timeout;
    (void)retry;
    if (!opened)
        return fail(RW_COMMUNICATIONS_PORT_NOT_OPENED);
    if (length < 11 || (command[0] != 0x06 && command[0] != 0x08))
        return fail(RW_ILLEGAL_ARGUMENT);
    data = load_card(&size);
    if (!data || memcmp(data, command + 1, 8) != 0)
    {
        free(data);
        return fail(RW_DATA_RECEIVING_TIME_OUT);
    }

    i = 9;
    services = command[i++];
    for (n = 0; n < services && i + 1 < length; n++, i += 2)
    {
        if ((command[i] | (command[i + 1] << 8)) != SERVICE_CODE)
            status = 0xFFA6;
    }
    count = i < length ? command[i++] : 0;
    if (count < 1 || count > 15)
        status = 0xFFA2;
    for (n = 0; n < count && n < 15 && i < length; n++)
    {
        if (command[i] & 0x80)
        {
            blocks[n] = command[i + 1];
            i += 2;
        }
        else
        {
            blocks[n] = command[i + 1] | (command[i + 2] << 8);    /* three-byte element: low byte first */
            i += 3;
        }
        if (HEADER_BYTES + (long)(blocks[n] + 1) * BLOCK_BYTES > size)
            status = 0xFFA8;
    }
    if (n < count)
        status = 0xFFA2;
    if (command[0] == 0x08 && status == 0 && i + count * BLOCK_BYTES > length)
        status = 0xFFA2;

    response[0] = command[0] + 1;
    memcpy(response + 1, data, 8);
    response[9] = status >> 8;
    response[10] = status & 0xFF;
    n = 11;
    if (status == 0 && command[0] == 0x06)
    {
        response[n++] = count;
        for (i = 0; i < count; i++, n += BLOCK_BYTES)
            memcpy(response + n, data + HEADER_BYTES + blocks[i] * BLOCK_BYTES, BLOCK_BYTES);
    }
    else if (status == 0 && (f = fopen(card_path(), "r+b")) != NULL)
    {
        for (n = 0; n < count; n++, i += BLOCK_BYTES)
        {
            fseek(f, HEADER_BYTES + blocks[n] * BLOCK_BYTES, SEEK_SET);
            fwrite(command + i, 1, BLOCK_BYTES, f);
        }
        fclose(f);
        n = 11;
    }
    free(data);
    *response_length = n + 1;    /* one more than the answer's bytes, as RCS330 counts it */
    return done();
}

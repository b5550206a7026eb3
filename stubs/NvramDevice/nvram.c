/* Stand-in for libNVRamManagerInterface.so, the NVRAM driver of the control processor: a device of
 * DEVICE_SIZE bytes split into numbered blocks, kept in the file run/nvram.bin of the checkout (beside
 * bin/; the environment variable SPLUS_NVRAM_FILE names another). The file holds the size of each
 * block, then the blocks' bytes one after another in block order. Every call but Clear returns
 * nonzero on success; Clear returns 0. A handle is bound to the block its AllocateBlock allocated,
 * and Read and Write use that block. Each change goes to the file at once (flush is always done). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <fcntl.h>
#include <libgen.h>
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <unistd.h>

#define DEVICE_SIZE (512 * 1024)
#define MAX_BLOCKS 64
#define MAX_HANDLES 16

static struct
{
    uint32_t size[MAX_BLOCKS];
    uint8_t data[DEVICE_SIZE];
} dev;

static int bound[MAX_HANDLES]; /* per handle - 1: 0 free, -1 open, else its block + 1 */
static pthread_mutex_t mutex = PTHREAD_MUTEX_INITIALIZER;

static const char *device_path(void)
{
    static char path[PATH_MAX];
    char dir[PATH_MAX];
    Dl_info info;
    const char *env = getenv("SPLUS_NVRAM_FILE");

    if (env != NULL && env[0] != '\0')
        return env;
    if (path[0] == '\0' && dladdr((void *)device_path, &info) && info.dli_fname != NULL)
    {
        snprintf(dir, sizeof dir, "%s", info.dli_fname);
        snprintf(path, sizeof path - 12, "%s/../run", dirname(dir));
        mkdir(path, 0755);
        strcat(path, "/nvram.bin");
    }
    return path;
}

/* Takes the mutex and the file lock and reads the device; returns the file, or -1. */
static int load(void)
{
    int fd;

    pthread_mutex_lock(&mutex);
    fd = open(device_path(), O_RDWR | O_CREAT, 0644);
    if (fd < 0)
    {
        pthread_mutex_unlock(&mutex);
        return -1;
    }
    flock(fd, LOCK_EX);
    memset(&dev, 0, sizeof dev);
    if (pread(fd, &dev, sizeof dev, 0) < 0)
        memset(&dev, 0, sizeof dev);
    return fd;
}

/* Writes the device back when asked to, and releases both locks; returns ok when all went well. */
static int done(int fd, int ok, int write)
{
    if (ok && write)
        ok = pwrite(fd, &dev, sizeof dev, 0) == (ssize_t)sizeof dev && fsync(fd) == 0;
    close(fd);
    pthread_mutex_unlock(&mutex);
    return ok;
}

static uint32_t offset_of(uint32_t block)
{
    uint32_t offset = 0, i;

    for (i = 0; i < block; i++)
        offset += dev.size[i];
    return offset;
}

/* Gives a block a new size (0 frees it), keeping its first bytes and the other blocks' bytes. */
static int resize(uint32_t block, uint32_t size)
{
    uint32_t at = offset_of(block), old = dev.size[block], used = offset_of(MAX_BLOCKS);

    if (used - old + size > DEVICE_SIZE)
        return 0;
    memmove(dev.data + at + size, dev.data + at + old, used - at - old);
    if (size > old)
        memset(dev.data + at + old, 0, size - old);
    else
        memset(dev.data + used - old + size, 0, old - size);
    dev.size[block] = size;
    return 1;
}

/* The block a handle is bound to, or -1. */
static int block_of(int handle)
{
    return handle >= 1 && handle <= MAX_HANDLES && bound[handle - 1] > 0 ? bound[handle - 1] - 1 : -1;
}

int NVRamManagerInterfaceOpen(int *handle)
{
    int fd = load(), i;

    *handle = -1;
    for (i = 0; fd >= 0 && i < MAX_HANDLES && *handle == -1; i++)
    {
        if (bound[i] == 0)
        {
            bound[i] = -1;
            *handle = i + 1;
        }
    }
    return fd >= 0 && done(fd, *handle != -1, 0);
}

void NVRamManagerInterfaceClose(int handle)
{
    pthread_mutex_lock(&mutex);
    if (handle >= 1 && handle <= MAX_HANDLES)
        bound[handle - 1] = 0;
    pthread_mutex_unlock(&mutex);
}

int NVRamManagerInterfaceAllocateBlock(int handle, uint32_t block, uint32_t size)
{
    int fd = load(), ok, changed;

    if (fd < 0)
        return 0;
    ok = handle >= 1 && handle <= MAX_HANDLES && bound[handle - 1] != 0 && block < MAX_BLOCKS && size > 0;
    changed = ok && dev.size[block] != size;
    if (changed)
        ok = resize(block, size);
    if (ok)
        bound[handle - 1] = block + 1;
    return done(fd, ok, changed);
}

int NVRamManagerInterfaceGetTotalUnused(uint32_t *totalFreeMemory)
{
    int fd = load();

    if (fd < 0)
        return 0;
    *totalFreeMemory = DEVICE_SIZE - offset_of(MAX_BLOCKS);
    return done(fd, 1, 0);
}

int NVRamManagerInterfaceGetBlocksize(uint32_t block, uint32_t *blockSize)
{
    int fd = load();

    if (fd < 0)
        return 0;
    *blockSize = block < MAX_BLOCKS ? dev.size[block] : 0;
    return done(fd, block < MAX_BLOCKS, 0);
}

int NVRamManagerInterfaceClear(uint32_t beginBlock, uint32_t numBlocks, uint32_t freeMemory, uint32_t flush)
{
    int fd = load(), ok = beginBlock + numBlocks <= MAX_BLOCKS;
    uint32_t b;

    if (fd < 0)
        return -1;
    for (b = beginBlock; ok && b < beginBlock + numBlocks; b++)
    {
        if (freeMemory)
            resize(b, 0);
        else
            memset(dev.data + offset_of(b), 0, dev.size[b]);
    }
    return done(fd, ok, 1) ? 0 : -1;
}

int NVRamManagerInterfaceRead(int handle, uint8_t *data, uint32_t size, uint32_t *bytesRead)
{
    int fd = load(), block = block_of(handle);

    *bytesRead = 0;
    if (fd < 0)
        return 0;
    if (block >= 0)
    {
        *bytesRead = size < dev.size[block] ? size : dev.size[block];
        memcpy(data, dev.data + offset_of(block), *bytesRead);
    }
    return done(fd, block >= 0, 0);
}

int NVRamManagerInterfaceWrite(int handle, const uint8_t *data, uint32_t size, uint32_t *bytesWritten)
{
    int fd = load(), block = block_of(handle);

    *bytesWritten = 0;
    if (fd < 0)
        return 0;
    if (block >= 0)
    {
        *bytesWritten = size < dev.size[block] ? size : dev.size[block];
        memcpy(dev.data + offset_of(block), data, *bytesWritten);
    }
    return done(fd, block >= 0, block >= 0);
}

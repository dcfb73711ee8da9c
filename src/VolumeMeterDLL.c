#include <pthread.h>
#include <stdio.h>
#include <string.h>
#include <pulse/error.h>
#include <pulse/simple.h>

#define SMALL_SAMPLE_SIZE 32
#define READ_SIZE 1024

// Big-endian puts each sample's high byte first, the byte that the meter reads.
static const pa_sample_spec sampleSpec = { PA_SAMPLE_S16BE, 44100, 2 };

static pthread_mutex_t smallSampleLock = PTHREAD_MUTEX_INITIALIZER;
static unsigned char smallSample[SMALL_SAMPLE_SIZE];

void KickStartListening(void)
{
    // With the default fragment size the server hands data over in lumps seconds apart, and the
    // bars would lag.
    pa_buffer_attr bufferAttr = { (uint32_t)-1, (uint32_t)-1, (uint32_t)-1, (uint32_t)-1, READ_SIZE };
    unsigned char buffer[READ_SIZE];
    int error = 0;

    pa_simple *stream = pa_simple_new(NULL, "VolumeMeterConsole", PA_STREAM_RECORD, NULL, "Volume meter",
                                      &sampleSpec, NULL, &bufferAttr, &error);
    if (stream == NULL)
    {
        fprintf(stderr, "VolumeMeterDLL: %s\n", pa_strerror(error));
        return;
    }

    while (pa_simple_read(stream, buffer, READ_SIZE, &error) == 0)
    {
        pthread_mutex_lock(&smallSampleLock);
        memcpy(smallSample, buffer + READ_SIZE - SMALL_SAMPLE_SIZE, SMALL_SAMPLE_SIZE);
        pthread_mutex_unlock(&smallSampleLock);
    }

    fprintf(stderr, "VolumeMeterDLL: %s\n", pa_strerror(error));
    pa_simple_free(stream);
}

void GetSmallSample(int *dvBitDepth, int *dvChannels, unsigned char *dvCapturedData)
{
    *dvBitDepth = (int)pa_sample_size(&sampleSpec) * 8;
    *dvChannels = sampleSpec.channels;

    pthread_mutex_lock(&smallSampleLock);
    memcpy(dvCapturedData, smallSample, SMALL_SAMPLE_SIZE);
    pthread_mutex_unlock(&smallSampleLock);
}

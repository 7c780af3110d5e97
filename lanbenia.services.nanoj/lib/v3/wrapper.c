/* Start code of a NanoJ program: sets up its RAM (initialised data copied from ROM, the rest
   cleared) and then runs user() cycle after cycle. */
#include "wrapper.h"

extern U32 __data_load__, __data_start__, __data_end__, __bss_start__, __bss_end__;

void __attribute__((section(".text.start"), used, noreturn)) start(void)
{
    U32 *source = &__data_load__;
    U32 *target;

    for (target = &__data_start__; target < &__data_end__; )
    {
        *target++ = *source++;
    }
    for (target = &__bss_start__; target < &__bss_end__; )
    {
        *target++ = 0;
    }
    for (;;)
    {
        user();
    }
}

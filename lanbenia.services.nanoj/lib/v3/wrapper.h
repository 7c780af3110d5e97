/* Shared by the start code (wrapper.c) and the user program: the mapped process data and user(). */
#ifndef WRAPPER_H_
#define WRAPPER_H_

#include "types.h"
#include "mapping.h"

#ifdef __cplusplus
extern "C" {
#endif

/* One cycle of the program, written in the main file. */
void user(void);

#ifdef __cplusplus
}
#endif

#endif

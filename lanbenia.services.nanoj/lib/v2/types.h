/* Data types of NanoJ programs: the types a mapping line names (U64 ... S08) and PACKED, which the
   generated mapping.h wraps around its process data structs. */
#ifndef TYPES_H_
#define TYPES_H_

typedef unsigned long long U64;
typedef signed long long S64;
typedef unsigned int U32;
typedef signed int S32;
typedef unsigned short U16;
typedef signed short S16;
typedef unsigned char U08;
typedef signed char S08;

#define PACKED(declaration) declaration __attribute__((packed))

#endif

// NanoJ program: user() runs once per cycle.
//
// Object dictionary entries come into the program with mapping lines, one per entry:
//   map U32 Position as input 0x6064:00
//   map S32 Target as output 0x607A:00
// and are then read and written as In.Position and Out.Target (InOut.<name> for "inout").

#include "wrapper.h"

void user()
{
}

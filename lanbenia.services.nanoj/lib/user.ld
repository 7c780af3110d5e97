/* Linker script of a NanoJ program. NanoJBuilder rewrites ORIGIN and LENGTH of every memory
   region from the device's LinkerInformation, so the lines of the MEMORY block keep their form. */
ENTRY(start)

MEMORY
{
  rom (rx)  : ORIGIN = 0x08008200, LENGTH = 15872
  input(rwx)  : ORIGIN = 0x20000E00, LENGTH = 64
  output (rwx)  : ORIGIN = 0x20000E40, LENGTH = 64
  inoutput(rwx)  : ORIGIN = 0x20000E80, LENGTH = 64
  ram (rwx)  : ORIGIN = 0x20000000, LENGTH = 3584
}

SECTIONS
{
  .text :
  {
    KEEP(*(.text.start))
    *(.text*)
    *(.rodata*)
    . = ALIGN(4);
    __data_load__ = .;
  } > rom

  /* The mapped process data: the builder strips these sections from the bin file. */
  .inputs (NOLOAD) : { KEEP(*(.inputs)) } > input
  .outputs (NOLOAD) : { KEEP(*(.outputs)) } > output
  .inoutputs (NOLOAD) : { KEEP(*(.inoutputs)) } > inoutput

  .data : AT (__data_load__)
  {
    __data_start__ = .;
    *(.data*)
    . = ALIGN(4);
    __data_end__ = .;
  } > ram

  .bss (NOLOAD) :
  {
    __bss_start__ = .;
    *(.bss*)
    *(COMMON)
    . = ALIGN(4);
    __bss_end__ = .;
  } > ram
}

/* Stand-in for Epson's InterfaceEpsonNF library (see printer.h): the entry points the receipt calls;
   each returns 1, the library's success code. */
#include "printer.h"
#define LOG(...) printer_log("InterfaceEpsonNF", __VA_ARGS__)

int ConfiguraTaxaSerial(int taxa) { LOG("[ConfiguraTaxaSerial %d]\n", taxa); return 1; }
int IniciaPorta(const char *porta) { LOG("[IniciaPorta %s]\n", S(porta)); return 1; }
int ImprimeTextoTag(const char *texto) { LOG("%s", S(texto)); return 1; }
int AcionaGuilhotina(int modo) { LOG("[AcionaGuilhotina %d]\n", modo); return 1; }
int ImprimeBmpEspecial(const char *arquivo, int x, int y, int angulo) { LOG("[ImprimeBmpEspecial %s %d %d %d]\n", S(arquivo), x, y, angulo); return 1; }
int FechaPorta(void) { LOG("[FechaPorta]\n"); return 1; }

/* Stand-in for Bematech's MP2032 (32-bit) and MP2064 (64-bit) libraries (see printer.h), built from
   this file as both with LIB set to the library's name: the entry points the receipt calls; each
   returns 1, Bematech's success code. */
#include "printer.h"
#define LOG(...) printer_log(LIB, __VA_ARGS__)

int ConfiguraModeloImpressora(int modelo) { LOG("[ConfiguraModeloImpressora %d]\n", modelo); return 1; }
int IniciaPorta(const char *porta) { LOG("[IniciaPorta %s]\n", S(porta)); return 1; }
int FormataTX(const char *texto, int letra, int italico, int sublinhado, int expandido, int enfatizado) { LOG("%s", S(texto)); return 1; }
int ConfiguraCodigoBarras(int altura, int largura, int hri, int fonte, int margem) { LOG("[ConfiguraCodigoBarras %d %d %d %d %d]\n", altura, largura, hri, fonte, margem); return 1; }
int ImprimeCodigoQRCODE(int restauracao, int modulo, int tipo, int versao, int modo, const char *codigo) { LOG("[QRCODE %s]\n", S(codigo)); return 1; }
int AcionaGuilhotina(int modo) { LOG("[AcionaGuilhotina %d]\n", modo); return 1; }
int ImprimeBmpEspecial(const char *arquivo, int x, int y, int angulo) { LOG("[ImprimeBmpEspecial %s %d %d %d]\n", S(arquivo), x, y, angulo); return 1; }
int CarregaBmpMemoria(const char *arquivo) { LOG("[CarregaBmpMemoria %s]\n", S(arquivo)); return 1; }
int ImprimeBmpMemoria(int posicao, const char *alinhamento) { LOG("[ImprimeBmpMemoria %d %s]\n", posicao, S(alinhamento)); return 1; }
int FechaPorta(void) { LOG("[FechaPorta]\n"); return 1; }

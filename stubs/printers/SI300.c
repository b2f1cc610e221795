/* Stand-in for Sweda's SI300 library (see printer.h): the entry points the receipt calls; each
   returns 0, which PrinterBridge.AnalisaRetorno reads as "Sem erro". */
#include "printer.h"
#define LOG(...) printer_log("SI300", __VA_ARGS__)

int SI300_eBuscarPortaVelocidade(void) { LOG("[SI300_eBuscarPortaVelocidade]\n"); return 0; }
int SI300_iImprimirImagem(const char *arquivo) { LOG("[SI300_iImprimirImagem %s]\n", S(arquivo)); return 0; }
int SI300_fecharPorta(void) { LOG("[SI300_fecharPorta]\n"); return 0; }

/* tamanho 0 prints the whole text, otherwise its first tamanho bytes. */
int SI300_iImprimirTexto(const char *texto, int tamanho)
{
    if (tamanho > 0) LOG("%.*s", tamanho, S(texto)); else LOG("%s", S(texto));
    return 0;
}

/* Stand-in for Daruma's DarumaFrameWork library (see printer.h): the entry points the receipt calls;
   each returns 1, Daruma's success code. */
#include "printer.h"
#define LOG(...) printer_log("DarumaFrameWork", __VA_ARGS__)

int eBuscarPortaVelocidade_DUAL_DarumaFramework(void) { LOG("[eBuscarPortaVelocidade]\n"); return 1; }
int iConfigurarGuilhotina_DUAL_DarumaFramework(const char *habilitar, const char *linhas) { LOG("[iConfigurarGuilhotina %s %s]\n", S(habilitar), S(linhas)); return 1; }
int regModoGaveta_DUAL_DarumaFramework(const char *modo) { LOG("[regModoGaveta %s]\n", S(modo)); return 1; }
int regLinhasGuilhotina_DUAL_DarumaFramework(const char *linhas) { LOG("[regLinhasGuilhotina %s]\n", S(linhas)); return 1; }
int iEnviarBMP_DUAL_DarumaFramework(const char *arquivo) { LOG("[iEnviarBMP %s]\n", S(arquivo)); return 1; }

/* iTam 0 prints the whole text, otherwise its first iTam bytes. */
int iImprimirTexto_DUAL_DarumaFramework(const char *texto, int iTam)
{
    if (iTam > 0) LOG("%.*s", iTam, S(texto)); else LOG("%s", S(texto));
    return 1;
}

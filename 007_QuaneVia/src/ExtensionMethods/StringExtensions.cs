/*
 * Thin string and date helpers: the checks map straight onto framework calls, and conversion and
 * validation go directly to Conversao and Validacao.
 */
using System;

namespace QuaneVia
{
    /// <summary>
    /// Extensões de string usadas por Conversao, Geral e Validacao.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// True for null, empty and whitespace-only text, so "  " gives true here but false from
        /// IsEmpty and isNullOuVazio.
        /// </summary>
        public static bool IsNull(this string valor)
        {
            return string.IsNullOrWhiteSpace(valor);
        }

        public static bool IsEmpty(this string valor)
        {
            return string.IsNullOrEmpty(valor);
        }

        public static bool isNullOuVazio(this string valor)
        {
            return string.IsNullOrEmpty(valor);
        }

        public static string getDscErro(this string valor, bool obrigatorio)
        {
            return Validacao.isTextBox(valor, obrigatorio);
        }

        public static DateTime toData(this string valor)
        {
            return Conversao.StringToDateTime(valor);
        }

        /// <summary>
        /// Drops seconds and anything smaller, so 10:15:42.500 becomes 10:15:00.000, and the result
        /// always has Kind Unspecified whatever the input had.
        /// </summary>
        public static DateTime dataTotalMinuto(this DateTime data)
        {
            return new DateTime(data.Year, data.Month, data.Day, data.Hour, data.Minute, 0);
        }
    }
}

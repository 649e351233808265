/*
 * Holds a routine name and its parameters.
 */
using System.Collections.Generic;

namespace IXTEREN.Acesso.DML
{
   public class ParametrosRotinaRequest
    {
        public string NomeRotina { get; set; }
        /// <summary>
        /// Stays null until assigned.
        /// </summary>
        public List<Parametro> Parametros { get; set; }
    }
}

using System;
using System.Collections.Generic;

namespace IXTEREN.Acesso.DML
{
    /// <summary>
    /// An approval level of the workflow: the value (or percentage) it may approve and its phases.
    /// </summary>
    public class AlcadaEsteira
    {
        public int CodigoAlcada { get; set; }
        public int Sequencial { get; set; }
        public string NomeAlcada { get; set; }
        public TiposAcesso.TipoCalculoAlcada TipoDeCalculo { get; set; }
        public double ValorAlcada { get; set; }
        public string[] Fases { get; set; }
        public TiposAcesso.TipoAcessoUsuario TipoAcessoAlcada { get; set; }
        public DateTime DataDeCadastro { get; set; }
        public int CodigoUsuarioInclusao { get; set; }
    }

    public class AlcadasEsteira : List<AlcadaEsteira>
    {
    }
}

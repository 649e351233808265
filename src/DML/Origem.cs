using System.Collections.Generic;
using IXTEREN.Acesso.DML.Interfaces;

namespace IXTEREN.Acesso.DML
{
    /// <summary>
    /// An origin (head office, promoter or store) that a user belongs to.
    /// </summary>
    public class Origem : IOrigem
    {
        public Origem() { }

        public Origem(string pCodigo, string pDescricao, TiposAcesso.TipoOrigem pTipo)
        {
            Codigo = pCodigo;
            Descricao = pDescricao;
            Tipo = pTipo;
        }

        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public string DescricaoResumida { get; set; }
        public string CodigoEDescricao => Codigo + " - " + Descricao;
        public TiposAcesso.TipoOrigem Tipo { get; set; }
    }

    /// <summary>
    /// The origins of one user.
    /// </summary>
    public class OrigemUsuario
    {
        public int CodigoUsuario { get; set; }
        public string LoginUsuario { get; set; }
        public List<Origem> Origens { get; set; } = new List<Origem>();
    }
}

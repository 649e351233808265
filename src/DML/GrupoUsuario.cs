using System.Collections.Generic;

namespace IXTEREN.Acesso.DML
{
    /// <summary>
    /// A user group, with the routines it grants (DireitosRotina) and the highest user type it may
    /// manage (NivelAcessoUsuario).
    /// </summary>
    public class GrupoUsuario
    {
        public int CodigoGrupo { get; set; }
        public string NomeGrupo { get; set; }
        public TiposAcesso.TipoAcessoUsuario TipoAcesso { get; set; }
        public bool Auditoria { get; set; }
        public TiposAcesso.TipoUsuario NivelAcessoUsuario { get; set; }
        public TiposAcesso.TipoSituacao Status { get; set; }
        public string HoraInicio { get; set; }
        public string HoraFim { get; set; }
        public int CodMatriz { get; set; }
        public Rotinas DireitosRotina { get; set; } = new Rotinas();
    }

    public class GruposUsuario : List<GrupoUsuario>
    {
    }

    /// <summary>
    /// A routine (screen or function) of a system.
    /// </summary>
    public class Rotina : IXTEREN.Padrao.DML.Rotina
    {
    }

    public class Rotinas : List<Rotina>
    {
        public Rotinas() { }

        public Rotinas(IEnumerable<Rotina> rotinas) : base(rotinas) { }
    }
}

using System;
using System.Collections.Generic;
using static IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.Modelos
{
    public class ApiAcessoAlterarSenhaRequest
    {
        public string Usuario { get; set; }
        public string Senha { get; set; }
        public string IPUsuario { get; set; }
    }

    /// <summary>
    /// A login's user in each product database.
    /// </summary>
    public class ConsultaUsuariosResponse
    {
        public UsuarioResponse UsuarioConsig { get; set; }
        public UsuarioResponse UsuarioCartao { get; set; }
    }

    /// <summary>
    /// The public view of a user, mapped from DML.Usuario by AutoMapper (same member names).
    /// </summary>
    public class UsuarioResponse
    {
        public int CodigoUsuario { get; set; }
        public string Login { get; set; }
        public string NomeUsuario { get; set; }
        public string CPF { get; set; }
        public DateTime DataNascimento { get; set; }
        public string Email { get; set; }
        public TipoUsuario TipoUsuario { get; set; }
        public TipoSituacao Status { get; set; }
        public bool Ativo { get; set; }
        public bool AutenticaMFA { get; set; }
    }

    /// <summary>
    /// Which modules the menu shows, from the products the client holds.
    /// </summary>
    public class MenuModel
    {
        public bool ShowDivFrontConsig { get; set; }
        public bool ShowDivBackOfficeConsig { get; set; }
        public bool ShowDivFrontCartao { get; set; }
        public bool ShowDivBackOfficeCartao { get; set; }
        public bool ShowDivFrontFGTS { get; set; }
        public bool ShowDivBackOfficeFGTS { get; set; }
        public bool ShowDivComissoesConsig { get; set; }
        public bool ShowDivComissoesCartao { get; set; }
        public bool ShowDivContabil { get; set; }
        public bool ShowDivAcessoConsig { get; set; }
        public bool ShowDivAcessoCartao { get; set; }
    }

    /// <summary>
    /// An origin as a request carries it; Tipo is the TipoOrigem code.
    /// </summary>
    public class OrigemDTO
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public string DescricaoResumida { get; set; }
        public string Tipo { get; set; }
    }

    public class OrigemUsuarioDTO
    {
        public int CodigoUsuario { get; set; }
        public string LoginUsuario { get; set; }
        public List<OrigemDTO> Origens { get; set; }
    }

    /// <summary>
    /// A group as a request carries it; TipoAcesso is the TipoAcessoUsuario code.
    /// </summary>
    public class GrupoUsuarioDTO
    {
        public int CodigoGrupo { get; set; }
        public string NomeGrupo { get; set; }
        public bool Auditoria { get; set; }
        public string TipoAcesso { get; set; }
        public DML.Rotinas DireitosRotina { get; set; }
    }

    public class GruposUsuarioDTO : List<GrupoUsuarioDTO>
    {
    }
}

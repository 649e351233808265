/*
 * Describes a user of the central access management. Produtos holds one
 * UsuarioProdutoAcessoCentral per product, with that product's type, profile, limits, groups,
 * origins and status. The password is carried as encrypted text in a plain string, with no helper
 * object to decrypt it as Usuario has.
 */
using System;
using System.Collections.Generic;

namespace IXTEREN.Acesso.DML
{
    /// <summary>
    /// Usuário da gestão central de acessos, com as configurações de cada produto.
    /// </summary>
    public class UsuarioAcessoCentral
    {
        public int CodigoUsuario { get; set; }
        public string Login { get; set; }
        public string SenhaCriptografada { get; set; }
        public string NomeUsuario { get; set; }
        public string CPF { get; set; }
        public DateTime DataNascimento { get; set; }
        public string Email { get; set; }
        public bool Ativo { get; set; }
        public string MFASecretKey { get; set; }
        public bool AutenticaMFA { get; set; }
        /// <summary>
        /// Starts empty, so a user with no products has an empty list rather than null.
        /// </summary>
        public List<UsuarioProdutoAcessoCentral> Produtos { get; set; } = new List<UsuarioProdutoAcessoCentral>();
    }

    public class UsuariosAcessoCentral : List<UsuarioAcessoCentral>
    {
    }

    /// <summary>
    /// Configuração do usuário em um produto. Principal indica o produto cujas configurações são
    /// gravadas junto com o usuário.
    /// </summary>
    public class UsuarioProdutoAcessoCentral
    {
        public int CodigoUsuario { get; set; }
        public TiposAcesso.TipoProduto TipoProduto { get; set; }
        public TiposAcesso.TipoUsuario TipoUsuario { get; set; }
        public TiposAcesso.PerfilUsuario PerfilUsuario { get; set; }
        public TiposAcesso.TipoAcessoUsuario TipoAcessoUsuario { get; set; }
        public int CodigoAlcada { get; set; }
        public bool ConsultaNaoPerturbeManual { get; set; }
        public bool ConsultaNaoPerturbeBase { get; set; }
        public bool VisualizacaoPropria { get; set; }
        public bool BloqueiaIPAcesso { get; set; }
        public bool AcionaApi { get; set; }
        public TiposAcesso.TipoSituacao Status { get; set; }
        public bool Principal { get; set; }
        public int CodigoUsuarioLegado { get; set; }
        /// <summary>
        /// Groups are kept here as bare int codes, whereas Usuario holds a GruposUsuario object;
        /// both lists below start empty.
        /// </summary>
        public List<int> CodigosGrupos { get; set; } = new List<int>();
        public List<Origem> Origens { get; set; } = new List<Origem>();
    }
}

/*
 * Holds one user row of a product, with its password and its registration data kept in helper
 * objects created on first use. Senha is read-only and returns the decrypted value held by
 * UsuSenha, so a password is set through UsuSenha itself. Usuarios is an empty list type for
 * collections of users, and UsuarioObservacao holds a note recorded on one.
 */
using System;
using System.Collections.Generic;
using IXTEREN.Acesso.Interfaces;
using IXTEREN.Util;

namespace IXTEREN.Acesso.DML
{
    /// <summary>
    /// A user of one product's database; the password is kept encrypted in UsuSenha and read back
    /// through Senha.
    /// </summary>
    public class Usuario : IUsuario
    {
        private UsuSenhaBase _usuSenha;
        private BaseCadastro _dadosCadastro;

        public UsuSenhaBase UsuSenha
        {
            get
            {
                // Created on first read with the "3DES" cryptography from FactoryUtil; assigning
                // null through the setter makes the next read create a new one.
                if (_usuSenha == null) _usuSenha = new UsuSenhaBase(FactoryUtil.CreateCriptografia("3DES"));
                return _usuSenha;
            }
            set { _usuSenha = value; }
        }

        public BaseCadastro DadosCadastro
        {
            get
            {
                // Same lazy rule: reading never gives null, so callers can set registration fields
                // without creating a BaseCadastro first.
                if (_dadosCadastro == null)
                    _dadosCadastro = new BaseCadastro();
                return _dadosCadastro;
            }
            set { _dadosCadastro = value; }
        }

        public int CodigoUsuario { get; set; }
        public string Login { get; set; }

        public string Senha
        {
            // Each read goes through the UsuSenha getter, so it creates the holder if none was set
            // and decrypts again every time.
            get { return UsuSenha.Senha(); }
        }

        public string NomeUsuario { get; set; }

        public string CodigoEDescricao
        {
            // The code is left-padded with zeros to four characters and joined to the name: code
            // 12 with the name Exemplo gives "0012 - Exemplo". Codes of five or more digits are
            // kept whole.
            get { return Convert.ToString(this.CodigoUsuario).PadLeft(4, '0') + " - " + this.NomeUsuario; }
        }

        public string CPF { get; set; }
        public DateTime DataNascimento { get; set; }
        public string Email { get; set; }
        public TiposAcesso.TipoUsuario TipoUsuario { get; set; }
        public TiposAcesso.PerfilUsuario PerfilUsuario { get; set; }
        public TiposAcesso.TipoAcessoUsuario TipoAcessoUsuario { get; set; }
        public TiposAcesso.TipoProduto TipoProduto { get; set; }
        public TiposAcesso.TipoSituacao Status { get; set; }
        public bool Ativo { get; set; }
        public bool Auditoria { get; set; }
        public int CodigoOrigem { get; set; }
        public string DescrOrigem { get; set; }
        /// <summary>
        /// Both collections start empty, so a new user has an empty origin list and an empty group
        /// list rather than null.
        /// </summary>
        public List<Origem> Origens { get; set; } = new List<Origem>();
        public GruposUsuario GruposUsuario { get; set; } = new GruposUsuario();
        public int CodigoAlcada { get; set; }
        /// <summary>
        /// Unlike the collections above, this starts as null until a caller sets it; CodigoAlcada
        /// holds the code on its own.
        /// </summary>
        public AlcadaEsteira AlcadaUsuario { get; set; }
        public DateTime DataTermoResponsabilidade { get; set; }
        public bool ConsultaNaoPerturbeManual { get; set; }
        public bool ConsultaNaoPerturbeBase { get; set; }
        public bool VisualizacaoPropria { get; set; }
        public bool BloqueiaIPAcesso { get; set; }
        public string CodigoExterno { get; set; }
        public DateTime UltimoAcesso { get; set; }
        /// <summary>
        /// Nullable, so a user with no recorded password change stays null; UltimoAcesso is not
        /// nullable and starts at DateTime.MinValue.
        /// </summary>
        public DateTime? UltimaAlteracaoSenha { get; set; }
        public bool AutenticaMFA { get; set; }
        public string MFASecretKey { get; set; }
        public bool AcionaApi { get; set; }
        public string TokenUsuario { get; set; }
    }

    public class Usuarios : List<Usuario>
    {
    }

    /// <summary>
    /// A note recorded on a user, numbered by NumeroSequencial within the user.
    /// </summary>
    public class UsuarioObservacao
    {
        public int CodigoUsuario { get; set; }
        public int NumeroSequencial { get; set; }
        public string Observacao { get; set; }
        public TiposAcesso.TipoSituacao SituacaoUsuario { get; set; }
        public string UsuarioCadastroObservacao { get; set; }
        public DateTime DataCadastroObservacao { get; set; }
    }
}

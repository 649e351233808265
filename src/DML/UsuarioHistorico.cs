/*
 * Holds a user's data for login validation, mostly as plain get and set properties. The password
 * is not stored here: Senha reads it from a UsuSenhaBase object that is created on first use.
 * DadosCadastro is also created on demand, so reading either of these never returns null.
 * CodigoEDescricao is derived from the code and name each time it is read.
 */
using System;
using IXTEREN.Util;

namespace IXTEREN.Acesso.DML
{
    /// <summary>
    /// Representa os dados relativos ao usuario para requisições de validação de Login.
    /// </summary>
    public class UsuarioHistorico
    {
        private UsuSenhaBase _usuSenha;
        public UsuSenhaBase UsuSenha
        {
            get
            {
                // Created on first read with the cryptography object the factory returns for
                // "3DES". Setting it to null makes the next read build a fresh one.
                if (_usuSenha == null) _usuSenha = new UsuSenhaBase(FactoryUtil.CreateCriptografia("3DES"));
                return _usuSenha;
            }
            set { _usuSenha = value; }
        }

        #region Atributos

        private int _codUsuario;
        private string _Login;
        private string _nomeUsuario;
        private string _CPF;
        private DateTime _dataNascimento;
        private string _Email;
        private TiposAcesso.TipoUsuario _tipoUsuario;
        private string _DescrOrigem;
        private bool _ativo;
        private DateTime _dataTermoResponsabilidade;
        private BaseCadastro _dadosCadastro;

        #endregion

        #region Propriedades

        public int CodigoUsuario
        {
            get { return _codUsuario; }
            set { _codUsuario = value; }
        }

        public string Login
        {
            get { return _Login; }
            set { _Login = value; }
        }

        /// <summary>
        /// Read-only here and recomputed through UsuSenha on every access; there is no field
        /// holding it.
        /// </summary>
        public string Senha
        {
            get { return UsuSenha.Senha(); }
        }
        public DateTime DataRegistro { get; set; }

        public string NomeUsuario
        {
            get { return _nomeUsuario; }
            set { _nomeUsuario = value; }
        }

        public string CodigoEDescricao
        {
            get
            {
                // The code is padded with zeros to four digits, so code 7 with name "Loja Centro"
                // gives "0007 - Loja Centro"; PadLeft never truncates, so 12345 stays "12345". A
                // null name leaves just "0007 - ".
                return Convert.ToString(this.CodigoUsuario).PadLeft(4, '0') + " - " + this.NomeUsuario;
            }
        }

        public string CPF
        {
            get { return _CPF; }
            set { _CPF = value; }
        }

        public DateTime DataNascimento
        {
            get { return _dataNascimento; }
            set { _dataNascimento = value; }
        }

        public string Email
        {
            get { return _Email; }
            set { _Email = value; }
        }

        public TiposAcesso.TipoAcessoUsuario TipoAcessoUsuario { get; set; }

        public TiposAcesso.TipoUsuario TipoUsuario
        {
            get { return _tipoUsuario; }
            set { _tipoUsuario = value; }
        }

        public string DescrOrigem
        {
            get { return _DescrOrigem; }
            set { _DescrOrigem = value; }
        }

        public bool Ativo
        {
            get { return _ativo; }
            set { _ativo = value; }
        }

        public DateTime DataTermoResponsabilidade
        {
            get { return _dataTermoResponsabilidade; }
            set { _dataTermoResponsabilidade = value; }
        }

        public BaseCadastro DadosCadastro
        {
            get
            {
                // Created empty on first read, so callers can set its members without a null
                // check.
                if (_dadosCadastro == null)
                    _dadosCadastro = new BaseCadastro();
                return _dadosCadastro;
            }
            set { _dadosCadastro = value; }
        }
        public TiposAcesso.PerfilUsuario PerfilUsuario { get; set; }
        public int CodigoAlcada { get; set; }
        public bool ConsultaNaoPerturbeManual { get; set; }
        public bool ConsultaNaoPerturbeBase { get; set; }
        public bool VisualizacaoPropria { get; set; }
        public bool Auditoria { get; set; }
        public TiposAcesso.TipoSituacao Status { get; set; }
        public bool BloqueiaIPAcesso { get; set; }
        public bool AcionaApi { get; set; }
        public string TokenUsuario { get; set; }
        public DateTime UltimoAcesso { get; set; }


        #endregion
    }
}

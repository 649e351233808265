/*
 * Declares a contract made only of properties, which implementing classes must expose, some typed
 * with members of the DML namespace and its TiposAcesso. Most are read-write; CodigoEDescricao and
 * Senha are read-only.
 */
using IXTEREN.Acesso.DML;
using static IXTEREN.Acesso.DML.TiposAcesso;
using IXTEREN.Util;
using System;

namespace IXTEREN.Acesso.Interfaces
{
    public interface IUsuario
    {
        bool Ativo { get; set; }
        bool Auditoria { get; set; }
        bool BloqueiaIPAcesso { get; set; }
        int CodigoAlcada { get; set; }
        /// <summary>
        /// This has only a getter here, so code holding an IUsuario can read it but cannot assign
        /// it; the value is produced by the implementation.
        /// </summary>
        string CodigoEDescricao { get; }
        string CodigoExterno { get; set; }
        int CodigoOrigem { get; set; }
        int CodigoUsuario { get; set; }
        bool ConsultaNaoPerturbeBase { get; set; }
        bool ConsultaNaoPerturbeManual { get; set; }
        string CPF { get; set; }
        BaseCadastro DadosCadastro { get; set; }
        DateTime DataNascimento { get; set; }
        DateTime DataTermoResponsabilidade { get; set; }
        string DescrOrigem { get; set; }
        string Email { get; set; }
        GruposUsuario GruposUsuario { get; set; }
        string Login { get; set; }
        string MFASecretKey { get; set; }
        string NomeUsuario { get; set; }
        PerfilUsuario PerfilUsuario { get; set; }
        /// <summary>
        /// Also get-only, for the same reason as CodigoEDescricao.
        /// </summary>
        string Senha { get; }
        TipoSituacao Status { get; set; }
        TipoAcessoUsuario TipoAcessoUsuario { get; set; }
        TipoProduto TipoProduto { get; set; }
        TipoUsuario TipoUsuario { get; set; }
        /// <summary>
        /// This is the only nullable DateTime in the contract, so an implementation can report that
        /// no value exists.
        /// </summary>
        DateTime? UltimaAlteracaoSenha { get; set; }
        DateTime UltimoAcesso { get; set; }
        UsuSenhaBase UsuSenha { get; set; }
        bool VisualizacaoPropria { get; set; }
    }
}

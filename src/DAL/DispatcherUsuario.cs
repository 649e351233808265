/*
 * Reads and writes user records through stored procedures. Each public method packs its arguments
 * into a positional object array and hands it, with a procedure name, to AcessoTabelasJD. It then
 * either maps the returned DataSet rows into Usuario objects or reads an output value back from
 * the array's last slot. Row mapping lives mostly in PreencherDataSetUsuario, which also loads the
 * user's linked groups and origins through other dispatchers built with the same product type.
 * Writes encode booleans as "S"/"N", and most updates are stamped with the server's local
 * DateTime.Now and the caller's IP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTEREN.Acesso.DML;
using static IXTEREN.Acesso.DML.TiposAcesso;
using System.Data;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Acesso.BLL;
using IXTEREN.Util.DAL;
using IXTEREN.Util;

namespace IXTEREN.Acesso.DAL
{
    /// <summary>
    /// Implements IExtrairDadosCSV through GetDataSetToCSV. The _tipoProdutoAcesso field read below
    /// through this is inherited from DispatcherBaseJD, because no field is declared here.
    /// </summary>
    internal class DispatcherUsuario : DispatcherBaseJD, IExtrairDadosCSV
    {
        #region Atributos

        /// <summary>
        /// Each procedure name is paired with a method below. The parameter arrays are positional,
        /// so the element order in each method must match what its procedure expects.
        /// </summary>
        private const string PROC_USUARIO_CONSULTA_CODIGO = "IXTEREN_SP_BPOACE_USUARIOCONSULTA_CODIGO_V8";
        private const string PROC_USUARIO_CONSULTA_CODEXT = "IXTEREN_SP_BPOACE_USUARIOCONSULTA_CODEXT_V4";
        private const string PROC_USUARIO_CONSULTA_LOGIN = "IXTEREN_SP_BPOACE_USUARIOCONSULTA_LOGIN_V12";
        private const string PROC_USUARIO_CONSULTA_CPF = "IXTEREN_SP_BPOACE_USUARIOCONSULTA_CPF_V6";
        private const string PROC_USUARIO_CONSULTA_EMAIL = "IXTEREN_SP_BPOACE_USUARIOCONSULTA_EMAIL";

        private const string PROC_USUARIO_INCLUIR = "IXTEREN_SP_BPOACE_USUARIOINCLUIR_V10";
        private const string PROC_USUARIO_ALTERAR = "IXTEREN_SP_BPOACE_USUARIOALTERAR_V13";
        private const string PROC_USUARIO_ALTERARSENHA = "IXTEREN_SP_BPOACE_USUARIO_ALTERARSENHA_V8";
        private const string PROC_USUARIO_ALTERARSTATUS = "IXTEREN_SP_BPOACE_USUARIO_ALTERARSTATUS_V6";
        private const string PROC_USUARIO_ATUALIZAR_CODEXT = "IXTEREN_SP_BPOACE_USUARIO_ATUALIZAR_CODEXT_V4";
        private const string PROC_USUARIO_ATUALIZAR_ACIONAAPI = "IXTEREN_SP_BPOACE_USUARIO_ATUALIZAR_ACIONAAPI_V1";
        private const string PROC_USUARIO_ATUALIZAR_TOKENUSUARIO = "IXTEREN_SP_BPOACE_USUARIO_ATUALIZAR_TOKENUSUARIO_V1";
        private const string PROC_USUARIO_LISTA_LOGIN = "IXTEREN_SP_BPOACE_LISTAUSUARIOS_LOGIN_V6";

        private const string PROC_USUARIO_VALIDARORIGEMATIVA = "IXTEREN_SP_BPOACE_USUARIO_VALIDARORIGEMATIVA";

        /// <summary>
        /// This single procedure serves both the paged list and its total count. A flag slot in the
        /// parameter array chooses which one it produces.
        /// </summary>
        private const string PROC_USUARIO_CONSULTA_PAGINADA_USUARIO = "IXTEREN_SP_BPOACE_USUARIOCONSULTA_PAG_USUARIO_V12";

        private const string PROC_USUARIO_ACEITE_TERMO = "IXTEREN_SP_BPOACE_USUARIO_ACEITE_TERMO";

        private const string PROC_USUARIO_ATUALIZAR_ULT_ACESSO = "IXTEREN_SP_BPOACE_USUARIO_ATUALIZA_ULT_ACE_V1";

        private const string PROC_USUARIO_DATASET_CSV = "IXTEREN_SP_BPOACE_USUARIO_DATASET_CSV_V6";

        private const string PROC_USUARIO_CONSULTA_USUARIO_IDENTITY = "IXTEREN_SP_BPOACE_USUARIOCONSULTA_ASPNETUSERS";

        private const string PROC_USUARIO_AUTHMFA = "IXTEREN_SP_BPOACE_USUARIO_AUTHMFA_V1";

        private const string PROC_USUARIO_GRUPOS_VINCULADOS_INCLUIR = "IXTEREN_SP_BPOACE_USUGRPVINCULADOS_INCLUIR_V1";
        private const string PROC_USUARIO_GRUPOS_VINCULADOS_EXCLUIR = "IXTEREN_SP_BPOACE_USUGRPVINCULADOS_EXCLUIR_V2";
        private const string PROC_USUARIO_GRUPOS_VINCULADOS_CONSULTAR = "IXTEREN_SP_BPOACE_USUGRPVINCULADOS_CONSULTAR_V2";

        private const string PROC_USUARIO_HISTORICO_CONSULTAR = "IXTEREN_SP_BPOACE_USUARIO_HISTORICO_CONSULTAR_V1";

        private const string PROC_USUARIO_GRAVAR_2FA = "IXTEREN_SP_BPOACE_USUARIO_2FA_V2";

        private const string PROC_USUARIO_OBSERVACAO_INCLUIR = "IXTEREN_SP_BPOACE_USUOBSERVACAO_INCLUIR_V1";

        private const string PROC_USUARIO_OBSERVACAO_CONSULTAR = "IXTEREN_SP_BPOACE_USUOBSERVACAO_CONSULTAR_V1";

        private const string PROC_USUARIO_OBSERVACAO_ALTERAR = "IXTEREN_SP_BPOACE_USUOBSERVACAO_ALTERAR_V1";

        private const string PROC_USUARIO_OBSERVACAO_EXCLUIR = "IXTEREN_SP_BPOACE_USUOBSERVACAO_EXCLUIR_V1";

        #endregion

        /// <summary>
        /// The product type goes to the base class. It is reused as _tipoProdutoAcesso when this
        /// class builds group and origin dispatchers, so nested lookups run against the same
        /// product.
        /// </summary>
        public DispatcherUsuario(IXTEREN.Acesso.DML.TiposAcesso.TipoProduto pTipoAcessoProduto) : base(pTipoAcessoProduto) { }

        /// <summary>
        /// Returns null when the procedure yields no rows. Otherwise only the first row is mapped,
        /// and any further rows are ignored.
        /// </summary>
        public Usuario ConsultarUsuario_Codigo(Int32 pCodigoUsuario)
        {
            object[] objParam = new object[] { pCodigoUsuario };

            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_USUARIO_CONSULTA_CODIGO, ref objParam);

            if (!ds.TemRegistros()) return null;

            return PreencherDataSetUsuario(ds.Tables[0].Rows[0]);
        }

        /// <summary>
        /// Same shape as the lookup by code: null on no rows, otherwise the first row only.
        /// </summary>
        public Usuario ConsultarUsuario_CodExt(String pCodigoExterno)
        {
            object[] objParam = new object[] { pCodigoExterno };

            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_USUARIO_CONSULTA_CODEXT, ref objParam);

            if (!ds.TemRegistros()) return null;

            return PreencherDataSetUsuario(ds.Tables[0].Rows[0]);
        }

        public Usuario ConsultarUsuario_Login(String pLogin)
        {
            // A null, empty or blank login returns null without querying. Otherwise surrounding
            // spaces are trimmed, so " abc " and "abc" look up the same row.
            if (String.IsNullOrWhiteSpace(pLogin)) return null;

            object[] objParam = new object[] { pLogin.Trim() };

            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_USUARIO_CONSULTA_LOGIN, ref objParam);
            if (!ds.TemRegistros())
                return null;

            return PreencherDataSetUsuario(ds.Tables[0].Rows[0]);

        }

        /// <summary>
        /// No rows gives an empty Usuarios rather than null. ConsultarListaUsuarios,
        /// ConsultarUsuariosEmail and the paged list return null in that case, so callers must
        /// handle each differently.
        /// </summary>
        public Usuarios ConsultarUsuario_CPF(String pCPF)
        {
            Usuarios usuarios = new Usuarios();

            object[] objParam = new object[] { pCPF };

            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_USUARIO_CONSULTA_CPF, ref objParam);

            if (!ds.TemRegistros()) return usuarios;

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                usuarios.Add(PreencherDataSetUsuario(dr));
            }

            return usuarios;
        }

        /// <summary>
        /// Returns null, not an empty list, when nothing matches. Each row goes through the full
        /// mapper, including its extra group and origin queries.
        /// </summary>
        public Usuarios ConsultarListaUsuarios(string pLoginUsuario)
        {
            Usuarios pLstUsuarios = null;
            object[] objParam = new object[] { pLoginUsuario };

            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_USUARIO_LISTA_LOGIN, ref objParam);

            if (!ds.TemRegistros()) return null;

            pLstUsuarios = new Usuarios();
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                pLstUsuarios.Add(PreencherDataSetUsuario(dr));
            }

            return pLstUsuarios;
        }

        /// <summary>
        /// Returns null when nothing matches. Rows are mapped inline rather than through
        /// PreencherDataSetUsuario, so no group or origin queries are issued per row.
        /// </summary>
        public Usuarios ConsultarUsuariosEmail(string pEmail)
        {
            object[] objParam = new object[] { pEmail };

            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_USUARIO_CONSULTA_EMAIL, ref objParam);

            if (!ds.TemRegistros()) return null;

            Usuarios usuarios = new Usuarios();

            foreach (DataRow dr in ds.Tables[0].Rows)
            {

                // Only the fields assigned below are filled; the rest keep whatever the Usuario
                // constructor gives them. That means no profile, password hash, alçada, flags,
                // groups, origins or audit data. OUCODORG is read here and never by the shared
                // mapper.
                Usuario usu = new Usuario();
                usu.CodigoUsuario = Convert.ToInt32(dr["USCODUSU"]);
                usu.UsuSenha.aUsuario = Convert.ToString(dr["USLOGIN"]);
                usu.Login = Convert.ToString(dr["USLOGIN"]);
                usu.NomeUsuario = Convert.ToString(dr["USNOMEUSU"]);
                usu.CPF = Convert.ToString(dr["USCPF"]);
                usu.DataNascimento = Convert.ToDateTime(dr["USDTNASC"]);
                usu.Email = Convert.ToString(dr["USEMAIL"]);
                // Enum.Parse is case-sensitive in this overload. It throws when USTIPOUSU holds
                // text that is neither a TipoUsuario name nor a number.
                usu.TipoUsuario = (TipoUsuario)Enum.Parse(typeof(TipoUsuario), Convert.ToString(dr["USTIPOUSU"]));
                usu.CodigoOrigem = Convert.ToInt32(dr["OUCODORG"]);
                usu.TipoAcessoUsuario = TiposAcesso.ConverterTipoAcessoUsuario(Convert.ToString(dr["USTPACESSO"]));
                // Ativo and Status both come from USATIVO. Ativo is true only when the value
                // equals Constantes.CondicaoSim, while Status keeps the full converted situation.
                usu.Ativo = Convert.ToString(dr["USATIVO"]) == Constantes.CondicaoSim;
                usu.Status = TiposAcesso.ConverterTipoSituacao(Convert.ToString(dr["USATIVO"]));
                usu.CodigoExterno = Convert.ToString(dr["USCODEXT"]);
                usuarios.Add(usu);
            }

            return usuarios;
        }

        /// <summary>
        /// Returns the code the insert procedure reports for the new user. MFA is stored afterwards
        /// by a separate call.
        /// </summary>
        public int IncluirUsuario(Usuario pUsu)
        {
            Int32 ret = 0;

            // The final ret element (0) is an output placeholder. The code relies on
            // ExecutarRequisicao writing the new user code back into that slot of the ref array. A
            // null TokenUsuario is sent as DBNull.
            object[] objParam = new object[] { pUsu.Login,
                                               pUsu.UsuSenha.SenhaCripyt,
                                               pUsu.NomeUsuario,
                                               pUsu.CPF,
                                               pUsu.DataNascimento,
                                               TiposAcesso.ConverterTipoUsuario(pUsu.TipoUsuario),
                                               TiposAcesso.ConverterPerfilUsuario(pUsu.PerfilUsuario),
                                               TiposAcesso.ConverterTipoAcessoUsuario(pUsu.TipoAcessoUsuario),
                                               pUsu.Email,
                                               pUsu.CodigoAlcada,
                                               pUsu.ConsultaNaoPerturbeManual ? "S" : "N",
                                               pUsu.ConsultaNaoPerturbeBase ? "S" : "N",
                                               pUsu.CodigoExterno,
                                               pUsu.VisualizacaoPropria ? "S" : "N",
                                               pUsu.DadosCadastro.UsuarioInclusao,
                                               pUsu.BloqueiaIPAcesso ? "S" : "N",
                                               DateTime.Now,
                                               pUsu.AcionaApi ? "S" : "N",
                                               pUsu.TokenUsuario ?? (object)DBNull.Value,
                                               ret};

            AcessoTabelasJD.ExecutarRequisicao(PROC_USUARIO_INCLUIR, ref objParam);
            // Reads the generated code from the last slot. If the procedure leaves it at 0, the
            // method returns 0 and the MFA step below is skipped.
            ret = Convert.ToInt32(objParam[objParam.Length - 1]);

            // MFA is written only for a created user (ret > 0) whose AutenticaMFA is true. The IP
            // goes as an empty string because this method receives none. A new user with MFA off
            // gets no MFA call at all.
            if (ret > 0 && pUsu.AutenticaMFA)
                AlterarAutenticaMFA(ret, pUsu.AutenticaMFA, pUsu.DadosCadastro.UsuarioInclusao, string.Empty);

            return ret;
        }

        /// <summary>
        /// Updates every editable field, then rewrites the MFA flag.
        /// </summary>
        public void AlterarUsuario(Usuario pUsu, string pIPusuario)
        {
            // Unlike the insert, this array has no CPF and no output slot, and it carries
            // pIPusuario after the timestamp. Even shared fields therefore sit at different
            // positions than in IncluirUsuario.
            object[] objParam = new object[] { pUsu.Login,
                                               pUsu.UsuSenha.SenhaCripyt,
                                               pUsu.NomeUsuario,
                                               pUsu.DataNascimento,
                                               TiposAcesso.ConverterTipoUsuario(pUsu.TipoUsuario),
                                               TiposAcesso.ConverterPerfilUsuario(pUsu.PerfilUsuario),
                                               TiposAcesso.ConverterTipoAcessoUsuario(pUsu.TipoAcessoUsuario),
                                               pUsu.Email,
                                               pUsu.CodigoAlcada,
                                               pUsu.ConsultaNaoPerturbeManual ? "S" : "N",
                                               pUsu.ConsultaNaoPerturbeBase ? "S" : "N",
                                               pUsu.CodigoExterno,
                                               pUsu.VisualizacaoPropria ? "S" : "N",
                                               pUsu.DadosCadastro.UsuarioAlteracao,
                                               pUsu.BloqueiaIPAcesso ? "S" : "N",
                                               DateTime.Now,
                                               pIPusuario,
                                               pUsu.AcionaApi ? "S" : "N",
                                               pUsu.TokenUsuario ?? (object)DBNull.Value};
            AcessoTabelasJD.ExecutarRequisicao(PROC_USUARIO_ALTERAR, ref objParam);

            // MFA is written on every update, on or off, so switching it off reaches the database
            // too. It uses pUsu.CodigoUsuario, which the array above never sends, so that property
            // must already be set on pUsu.
            this.AlterarAutenticaMFA(pUsu.CodigoUsuario, pUsu.AutenticaMFA, pUsu.DadosCadastro.UsuarioAlteracao, pIPusuario);
        }

        /// <summary>
        /// Sends the flag as "S"/"N" with the acting login, local time and IP. The insert path in
        /// this class calls it with an empty IP.
        /// </summary>
        public void AlterarAutenticaMFA(int pCodigoUsuario, bool pAutenticaMFA, string pLoginAlteracao, string pIPusuario)
        {
            object[] objParam = new object[] { pCodigoUsuario,
                                               pAutenticaMFA ? "S" : "N",
                                               pLoginAlteracao,
                                               DateTime.Now,
                                               pIPusuario};

            AcessoTabelasJD.ExecutarRequisicao(PROC_USUARIO_AUTHMFA, ref objParam);
        }

        /// <summary>
        /// Unlike the other updates here, the timestamp is supplied by the caller rather than taken
        /// from DateTime.Now.
        /// </summary>
        public void AtualizarUltimoAcesso(string pLogin, DateTime pUltimoAcesso)
        {
            object[] objParam = new object[] { pLogin,
                                               pUltimoAcesso };

            AcessoTabelasJD.ExecutarRequisicao(PROC_USUARIO_ATUALIZAR_ULT_ACESSO, ref objParam);
        }

        /// <summary>
        /// The change date comes from pUsu.UltimaAlteracaoSenha, so the caller must set it together
        /// with the new encrypted password. Nothing here stamps the current time.
        /// </summary>
        public void AlterarSenha(Usuario pUsu, String pIPlogado)
        {
            object[] objParam = new object[] { pUsu.Login,
                                               pUsu.UsuSenha.SenhaCripyt,
                                               pUsu.UltimaAlteracaoSenha,
                                               pIPlogado };

            AcessoTabelasJD.ExecutarRequisicao(PROC_USUARIO_ALTERARSENHA, ref objParam);
        }

        /// <summary>
        /// ConverterTipoSituacao turns the enum into its stored code. The mappers use the same
        /// converter to read USATIVO back into Status.
        /// </summary>
        public void AlterarStatus(String pLogin, TipoSituacao pStatus, String pIPlogado)
        {
            object[] objParam = new object[] { pLogin,
                                               TiposAcesso.ConverterTipoSituacao(pStatus),
                                               DateTime.Now,
                                               pIPlogado };

            AcessoTabelasJD.ExecutarRequisicao(PROC_USUARIO_ALTERARSTATUS, ref objParam);
        }

        /// <summary>
        /// Follows the single-field update shape: login, new value, local time, IP.
        /// </summary>
        public void AlterarUsuarioCodExt(String pLogin, String pCodigoExterno, String pIPlogado)
        {
            object[] objParam = new object[] { pLogin,
                                               pCodigoExterno,
                                               DateTime.Now,
                                               pIPlogado };

            AcessoTabelasJD.ExecutarRequisicao(PROC_USUARIO_ATUALIZAR_CODEXT, ref objParam);
        }

        /// <summary>
        /// The flag is sent as "S"/"N" in the same login/value/time/IP shape.
        /// </summary>
        public void AlterarAcionaApi(string pLogin, bool pAcionaApi, string pIPlogado)
        {
            object[] objParam = new object[] { pLogin,
                                               pAcionaApi ? "S" : "N",
                                               DateTime.Now,
                                               pIPlogado };

            AcessoTabelasJD.ExecutarRequisicao(PROC_USUARIO_ATUALIZAR_ACIONAAPI, ref objParam);
        }

        /// <summary>
        /// A null token is sent as an empty string here, while IncluirUsuario and AlterarUsuario
        /// send DBNull. The stored value for "no token" therefore depends on which method wrote it.
        /// </summary>
        public void AlterarTokenUsuario(String pLogin, String pTokenUsuario, String pIPlogado)
        {
            object[] objParam = new object[] { pLogin,
                                               pTokenUsuario ?? String.Empty,
                                               DateTime.Now,
                                               pIPlogado };

            AcessoTabelasJD.ExecutarRequisicao(PROC_USUARIO_ATUALIZAR_TOKENUSUARIO, ref objParam);
        }

        /// <summary>
        /// Sends only the login and IP; this method passes no timestamp.
        /// </summary>
        public void AceiteTermoResponsabilidade(string pLogin, string pIP)
        {
            object[] objParam = new object[] { pLogin, pIP };
            AcessoTabelasJD.ExecutarRequisicao(PROC_USUARIO_ACEITE_TERMO, ref objParam);
        }

        /// <summary>
        /// The result comes directly from VerificarExistenciaDeRegistro run on this procedure for
        /// the given login.
        /// </summary>
        public bool ValidarOrigemAtiva(string pLoginUsuario)
        {
            object[] objParam = new object[] { pLoginUsuario };

            return AcessoTabelasJD.VerificarExistenciaDeRegistro(PROC_USUARIO_VALIDARORIGEMATIVA, ref objParam);
        }

        /// <summary>
        /// The "N" in the tenth slot asks the shared procedure for rows, and pStartRow and pMaxRows
        /// select the page. The trailing 0 is the output slot that the count method reads; it is
        /// not read here. Returns null when the page has no rows.
        /// </summary>
        public Usuarios ConsultarUsuario_ListaPaginada(String pLoginUsuario, String pCodigoExterno, Int32 pCodigoUsuario, String pLogin, String pNome, String pCPF, TipoUsuario pTipoUsuario, Int32 pCodigoOrigem, String pStatus, Int32 pStartRow, Int32 pMaxRows)
        {
            object[] objParam = new object[] { pLoginUsuario, 
                                               pCodigoExterno, 
                                               pCodigoUsuario, 
                                               pLogin, 
                                               pNome, 
                                               pCPF, 
                                               TiposAcesso.ConverterTipoUsuario(pTipoUsuario), 
                                               pCodigoOrigem, 
                                               pStatus, 
                                               "N",
                                               pStartRow, 
                                               pMaxRows, 
                                               0 };

            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_USUARIO_CONSULTA_PAGINADA_USUARIO, ref objParam);

            if (!ds.TemRegistros()) return null;

            Usuarios usus = new Usuarios();

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                usus.Add(PreencherDataSetUsuario(dr));
            }

            return usus;
        }

        /// <summary>
        /// Sends the same filters in the same order with "S" in the flag slot and both paging
        /// values zeroed. The two methods must keep identical filter order, or the count will not
        /// match the list.
        /// </summary>
        public int ConsultarUsuario_QtdListaPaginada(String pLoginUsuario, String pCodigoExterno, Int32 pCodigoUsuario, String pLogin, String pNome, String pCPF, TipoUsuario pTipoUsuario, Int32 pCodigoOrigem, String pStatus)
        {
            object[] objParam = new object[] { pLoginUsuario,
                                               pCodigoExterno,
                                               pCodigoUsuario,
                                               pLogin,
                                               pNome,
                                               pCPF,
                                               TiposAcesso.ConverterTipoUsuario(pTipoUsuario),
                                               pCodigoOrigem,
                                               pStatus,
                                               "S",
                                               0,
                                               0,
                                               0 };

            // Runs ExecutarRequisicao rather than ObterRegistros because only the output value is
            // needed; the total is read from the last slot.
            AcessoTabelasJD.ExecutarRequisicao(PROC_USUARIO_CONSULTA_PAGINADA_USUARIO, ref objParam);

            return Convert.ToInt32(objParam[objParam.Length - 1]);
        }

        /// <summary>
        /// Columns read without ExisteCampo are required, and a missing one makes the DataRow
        /// indexer throw. A DBNull in the int or date columns (codes, profile, alçada, birth, term,
        /// creation and change dates) makes Convert throw. String columns yield "" for DBNull.
        /// </summary>
        private Usuario PreencherDataSetUsuario(DataRow dr)
        {
            Usuario usu = new Usuario();

            usu.CodigoUsuario = Convert.ToInt32(dr["USCODUSU"]);
            usu.UsuSenha.aUsuario = Convert.ToString(dr["USLOGIN"]);
            // The stored encrypted password and the login are copied into UsuSenha, so a mapped
            // user can be passed back to the write methods as is.
            usu.UsuSenha.SenhaCripyt = Convert.ToString(dr["USSENHA"]);
            usu.Login = Convert.ToString(dr["USLOGIN"]);
            usu.NomeUsuario = Convert.ToString(dr["USNOMEUSU"]);
            usu.CPF = Convert.ToString(dr["USCPF"]);
            usu.DataNascimento = Convert.ToDateTime(dr["USDTNASC"]);
            usu.Email = Convert.ToString(dr["USEMAIL"]);
            usu.TipoUsuario = (TipoUsuario)Enum.Parse(typeof(TipoUsuario), Convert.ToString(dr["USTIPOUSU"]));
            usu.PerfilUsuario = TiposAcesso.ConverterPerfilUsuario(Convert.ToInt32(dr["USPERFIL"]));
            usu.TipoAcessoUsuario = TiposAcesso.ConverterTipoAcessoUsuario(Convert.ToString(dr["USTPACESSO"]));
            // A freshly read user always starts with Auditoria off.
            usu.Auditoria = false;
            usu.Ativo = Convert.ToString(dr["USATIVO"]) == Constantes.CondicaoSim;
            usu.Status = TiposAcesso.ConverterTipoSituacao(Convert.ToString(dr["USATIVO"]));
            usu.DataTermoResponsabilidade = Convert.ToDateTime(dr["USDTTERMO"]);
            usu.CodigoAlcada = Convert.ToInt32(dr["USCODALC"]);
            // Only an exact uppercase "S" counts as true for these four flags; "s" or any other
            // value is false.
            usu.ConsultaNaoPerturbeManual = Convert.ToString(dr["USCONSNPM"]) == "S" ? true : false;
            usu.ConsultaNaoPerturbeBase = Convert.ToString(dr["USCONSNPB"]) == "S" ? true : false;
            usu.VisualizacaoPropria = Convert.ToString(dr["USVISUPROP"]) == "S" ? true : false;
            usu.BloqueiaIPAcesso = Convert.ToString(dr["USBLOQUEIAIP"]) == "S" ? true : false;
            usu.CodigoExterno = Convert.ToString(dr["USCODEXT"]);
            usu.DadosCadastro.DataDeCadastro = Convert.ToDateTime(dr["USDTCAD"]);
            usu.DadosCadastro.UsuarioInclusao = Convert.ToString(dr["USUSUCAD"]);
            usu.DadosCadastro.DataDeAlteracao = Convert.ToDateTime(dr["USDTALT"]);
            usu.DadosCadastro.UsuarioAlteracao = Convert.ToString(dr["USUSUALT"]);

            // The optional columns below let procedures that return fewer columns still map
            // without error.
            if (dr.ExisteCampo("DESCORG"))
                usu.DescrOrigem = Convert.ToString(dr["DESCORG"]);

            // Both the column's presence and a non-null value are checked, so a null date leaves
            // UltimoAcesso at its default.
            if (dr.ExisteCampo("USDTULTACE") && dr["USDTULTACE"] != DBNull.Value)
                usu.UltimoAcesso = Convert.ToDateTime(dr["USDTULTACE"]);

            if (dr.ExisteCampo("USDTULTALTSENHA") && dr["USDTULTALTSENHA"] != DBNull.Value)
                usu.UltimaAlteracaoSenha = Convert.ToDateTime(dr["USDTULTALTSENHA"]);

            // Mapping a row issues more queries: one for the user's groups plus one per linked
            // group, and one for origins. A list of 50 users with 3 groups each costs
            // at least 250 extra calls.
            usu.GruposUsuario = ConsultarGruposVinculadosAoUsuario(usu.CodigoUsuario);

            // The MFA secret is copied only when the procedure returns that column.
            if (dr.ExisteCampo("USAUTHSECRET"))
                usu.MFASecretKey = Convert.ToString(dr["USAUTHSECRET"]);

            // Accepts "S", "1" or "Y" in any case, so "y" or "s" also turn MFA on. Anything else,
            // including "" from a null column, leaves it off. AcionaApi below is stricter and
            // accepts only "S" or "s".
            if (dr.ExisteCampo("USAUTHMFA"))
            {
                var valorMFA = Convert.ToString(dr["USAUTHMFA"]);
                usu.AutenticaMFA = string.Equals(valorMFA, "S", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(valorMFA, "1", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(valorMFA, "Y", StringComparison.OrdinalIgnoreCase);
            }

            if (dr.ExisteCampo("USACIONAAPI"))
            {
                var valorAcionaApi = Convert.ToString(dr["USACIONAAPI"]);
                usu.AcionaApi = string.Equals(valorAcionaApi, "S", StringComparison.OrdinalIgnoreCase);
            }

            // The token is copied as text when present, so a DBNull value becomes an empty string.
            if (dr.ExisteCampo("USTOKENUSUARIO"))
                usu.TokenUsuario = Convert.ToString(dr["USTOKENUSUARIO"]);

            // A new origin dispatcher is built for each row. A null result becomes an empty list,
            // so Origens is never null after mapping.
            OrigemUsuario origens = new DispatcherOrigemUsuario(this._tipoProdutoAcesso).ConsultarOrigens_Usuario(usu.Login);
            usu.Origens = origens?.Origens ?? new List<Origem>();

            return usu;
        }

        /// <summary>
        /// Builds history entries from table 0 without a row check, so an empty table yields an
        /// empty list. It reads UH-prefixed columns, loads no groups or origins, and treats more
        /// columns as optional than the user mapper does. Alteration data is never filled.
        /// </summary>
        private List<UsuarioHistorico> PreencherHistoricoUsuario(DataSet ds)
        {
            List<UsuarioHistorico> pLstUsuario = new List<UsuarioHistorico>();

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                UsuarioHistorico usu = new UsuarioHistorico();

                usu.CodigoUsuario = Convert.ToInt32(dr["UHCODUSU"]);
                usu.UsuSenha.aUsuario = Convert.ToString(dr["UHLOGIN"]);
                usu.UsuSenha.SenhaCripyt = Convert.ToString(dr["UHSENHA"]);
                usu.Login = Convert.ToString(dr["UHLOGIN"]);
                usu.NomeUsuario = Convert.ToString(dr["UHNOMEUSU"]);
                usu.CPF = Convert.ToString(dr["UHCPF"]);
                usu.DataNascimento = Convert.ToDateTime(dr["UHDTNASC"]);
                usu.Email = Convert.ToString(dr["UHEMAIL"]);
                usu.TipoUsuario = (TipoUsuario)Enum.Parse(typeof(TipoUsuario), Convert.ToString(dr["UHTIPOUSU"]));
                usu.PerfilUsuario = TiposAcesso.ConverterPerfilUsuario(Convert.ToInt32(dr["UHPERFIL"]));
                usu.TipoAcessoUsuario = TiposAcesso.ConverterTipoAcessoUsuario(Convert.ToString(dr["UHTPACESSO"]));
                usu.Auditoria = false;
                usu.Ativo = Convert.ToString(dr["UHATIVO"]) == Constantes.CondicaoSim;
                usu.Status = TiposAcesso.ConverterTipoSituacao(Convert.ToString(dr["UHATIVO"]));

                // These columns are read unguarded, so a missing or null term date, alçada or
                // consent flag column throws as in the user mapper.
                usu.DataTermoResponsabilidade = Convert.ToDateTime(dr["UHDTTERMO"]);
                usu.CodigoAlcada = Convert.ToInt32(dr["UHCODALC"]);
                usu.ConsultaNaoPerturbeManual = Convert.ToString(dr["UHCONSNPM"]) == "S" ? true : false;
                usu.ConsultaNaoPerturbeBase = Convert.ToString(dr["UHCONSNPB"]) == "S" ? true : false;
                usu.VisualizacaoPropria = Convert.ToString(dr["UHVISUPROP"]) == "S" ? true : false;

                if (dr.ExisteCampo("UHBLOQUEIAIP"))
                    usu.BloqueiaIPAcesso = Convert.ToString(dr["UHBLOQUEIAIP"]) == "S" ? true : false;

                if (dr.ExisteCampo("UHACIONAAPI"))
                    usu.AcionaApi = String.Equals(Convert.ToString(dr["UHACIONAAPI"]), "S", StringComparison.OrdinalIgnoreCase);

                if (dr.ExisteCampo("UHTOKENUSUARIO"))
                    usu.TokenUsuario = Convert.ToString(dr["UHTOKENUSUARIO"]);

                if (dr.ExisteCampo("UHDTCAD"))
                    usu.DadosCadastro.DataDeCadastro = Convert.ToDateTime(dr["UHDTCAD"]);

                if (dr.ExisteCampo("UHUSUCAD"))
                    usu.DadosCadastro.UsuarioInclusao = Convert.ToString(dr["UHUSUCAD"]);

                if (dr.ExisteCampo("DESCORG"))
                    usu.DescrOrigem = Convert.ToString(dr["DESCORG"]);

                // UltimoAcesso and DataRegistro go through FieldToDateTime rather than
                // Convert.ToDateTime. UHDATAREGISTRO is checked only for presence, not for null.
                if (dr.ExisteCampo("UHDTULTACE") && dr["UHDTULTACE"] != DBNull.Value)
                    usu.UltimoAcesso = dr.FieldToDateTime("UHDTULTACE");

                if (dr.ExisteCampo("UHDATAREGISTRO"))
                    usu.DataRegistro = dr.FieldToDateTime("UHDATAREGISTRO");

                pLstUsuario.Add(usu);
            }

            return pLstUsuario;
        }

        /// <summary>
        /// Returns the procedure's raw DataSet without mapping. As the IExtrairDadosCSV member, it
        /// leaves column shaping to the procedure and the caller.
        /// </summary>
        public DataSet GetDataSetToCSV(string pLoginUsuario)
        {
            object[] objParam = new object[] { pLoginUsuario };

            return AcessoTabelasJD.ObterRegistros(PROC_USUARIO_DATASET_CSV, ref objParam);
        }

        /// <summary>
        /// True when the lookup returns any row. The rows themselves are discarded.
        /// </summary>
        public bool ConsultarUsuarioIdentity(String pLoginUsuario)
        {
            object[] objParam = new object[] { pLoginUsuario };

            return AcessoTabelasJD.ObterRegistros(PROC_USUARIO_CONSULTA_USUARIO_IDENTITY, ref objParam).TemRegistros();
        }

        #region Grupo Usuário

        /// <summary>
        /// Always returns a collection, empty when no group is linked. Each row's GUCODGRP goes
        /// through ToString and then Convert.ToInt32, so an empty or non-numeric value throws
        /// FormatException.
        /// </summary>
        public GruposUsuario ConsultarGruposVinculadosAoUsuario(Int32 pUsuario)
        {
            object[] objParam = new object[] { pUsuario };

            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_USUARIO_GRUPOS_VINCULADOS_CONSULTAR, ref objParam);
            GruposUsuario grupos = new GruposUsuario();

            if (!ds.TemRegistros()) return grupos;

            // Each code is loaded by a new DispatcherGrupoUsuario, and codes whose lookup returns
            // null are dropped. Three linked rows can therefore yield fewer than three groups.
            grupos.AddRange(ds.Tables[0].Rows.Cast<DataRow>()
                .Select(dr => new
                {
                    dr = dr,
                    grupo = new DispatcherGrupoUsuario(_tipoProdutoAcesso).ConsultarGrupoUsuario(System.Convert.ToInt32(dr["GUCODGRP"].ToString()))
                })
                .Where(a => a.grupo != null)
                .Select(a => a.grupo));

            return grupos;
        }

        /// <summary>
        /// Only groups with CodigoGrupo above 0 are sent, one procedure call each, so a group code
        /// of 0 is skipped. This method only adds links; removing them is the separate
        /// ExcluirGruposVinculadosAoUsuario call.
        /// </summary>
        public void IncluirGruposVinculadosAoUsuario(int pUsuario, GruposUsuario pGruposVinculados)
        {
            IEnumerable<GrupoUsuario> gruposValidos = pGruposVinculados.Where(g => g.CodigoGrupo > 0);

            foreach (GrupoUsuario gu in gruposValidos)
            {
                object[] objParam = new object[] { pUsuario, gu.CodigoGrupo };

                AcessoTabelasJD.ExecutarRequisicao(PROC_USUARIO_GRUPOS_VINCULADOS_INCLUIR, ref objParam);
            }
        }

        /// <summary>
        /// Takes no group code, so the call applies to the user's links as a whole. It records the
        /// acting login, local time and IP.
        /// </summary>
        public void ExcluirGruposVinculadosAoUsuario(int pUsuario, String pUsuCad, String pIPlogado)
        {
            object[] objParam = new object[] { pUsuario, pUsuCad, DateTime.Now, pIPlogado };

            AcessoTabelasJD.ExecutarRequisicao(PROC_USUARIO_GRUPOS_VINCULADOS_EXCLUIR, ref objParam);
        }
        #endregion

        /// <summary>
        /// Passes the value exactly as given, with no timestamp or IP.
        /// </summary>
        public void Gravar2FAUsuario(int pUsuario, string p2fa)
        {
            object[] objParam = new object[] { pUsuario, p2fa };
            AcessoTabelasJD.ExecutarRequisicao(PROC_USUARIO_GRAVAR_2FA, ref objParam);
        }

        /// <summary>
        /// No row check is made here; PreencherHistoricoUsuario returns an empty list for an empty
        /// first table.
        /// </summary>
        public List<UsuarioHistorico> ConsultarUsuarioHistorico(string pLoginUsuario)
        {

            object[] objParam = new object[] { pLoginUsuario };

            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_USUARIO_HISTORICO_CONSULTAR, ref objParam);

            return PreencherHistoricoUsuario(ds);
        }

        #region Observação do Usuario

        /// <summary>
        /// The situation enum is converted to its stored code first. The array is then replaced by
        /// what TratarValoresNulos returns, so the procedure receives that result rather than the
        /// raw arguments.
        /// </summary>
        public void IncluirUsuarioObservacao(Int32 pCodUsuario, string pObservacao, TipoSituacao pSituacao, string pUsuarioCadastroObs)
        {
            object[] objParam = new object[] { pCodUsuario,
                                               pObservacao,
                                               TiposAcesso.ConverterTipoSituacao(pSituacao),
                                               pUsuarioCadastroObs };

            objParam = TratarValoresNulos(objParam);
            AcessoTabelasJD.ExecutarRequisicao(PROC_USUARIO_OBSERVACAO_INCLUIR, ref objParam);
        }

        /// <summary>
        /// pNrSeq defaults to 0 and is sent unchanged. The result is always a list, empty when no
        /// rows come back, even if a single observation is asked for.
        /// </summary>
        public List<UsuarioObservacao> ConsultarUsuarioObservacoes(int pCodUsuario, int pNrSeq = 0)
        {
            object[] objParam = new object[] { pCodUsuario, pNrSeq };

            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_USUARIO_OBSERVACAO_CONSULTAR, ref objParam);
            List<UsuarioObservacao> lista = new List<UsuarioObservacao>();

            if (!ds.TemRegistros()) return lista;

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // Every column is optional. A missing column yields 0, "", TipoSituacao.Todas or
                // DateTime.MinValue, so a row without UBDTCAD shows MinValue instead of throwing.
                var usuarioObs = new UsuarioObservacao
                {
                    CodigoUsuario = dr.ExisteCampo("UBCODUSU") ? dr.FieldToInt("UBCODUSU") : 0,
                    NumeroSequencial = dr.ExisteCampo("UBNRSEQ") ? dr.FieldToInt("UBNRSEQ") : 0,
                    Observacao = dr.ExisteCampo("UBOBS") ? dr.FieldToString("UBOBS") : string.Empty,
                    SituacaoUsuario = dr.ExisteCampo("UBSITUSU") ? TiposAcesso.ConverterTipoSituacao(dr.FieldToString("UBSITUSU")) : TipoSituacao.Todas,
                    UsuarioCadastroObservacao = dr.ExisteCampo("UBUSUCAD") ? dr.FieldToString("UBUSUCAD") : string.Empty,
                    DataCadastroObservacao = dr.ExisteCampo("UBDTCAD") ? dr.FieldToDateTime("UBDTCAD") : DateTime.MinValue 
                };
                lista.Add(usuarioObs);
            }

            return lista;
        }

        /// <summary>
        /// The observation is addressed by user code and then sequence number, in that order. The
        /// array goes through the same TratarValoresNulos step as the insert.
        /// </summary>
        public void AlterarUsuarioObservacao(Int32 pCodUsuario, int pNrSeq, String pObservacao, TipoSituacao pSituacao, string pUsuarioAlteracaoObs)
        {
            object[] objParam = new object[] { pCodUsuario,
                                               pNrSeq,
                                               pObservacao,
                                               TiposAcesso.ConverterTipoSituacao(pSituacao),
                                               pUsuarioAlteracaoObs };
            objParam = TratarValoresNulos(objParam);
            AcessoTabelasJD.ExecutarRequisicao(PROC_USUARIO_OBSERVACAO_ALTERAR, ref objParam);
        }

        /// <summary>
        /// Addresses the observation by user code and sequence number only; no acting login, time
        /// or IP is sent.
        /// </summary>
        public void ExcluirUsuarioObservacao(Int32 pCodUsuario, int pNrSeq)
        {
            object[] objParam = new object[] { pCodUsuario,
                                               pNrSeq };
            objParam = TratarValoresNulos(objParam);

            AcessoTabelasJD.ExecutarRequisicao(PROC_USUARIO_OBSERVACAO_EXCLUIR, ref objParam);
        }


        #endregion
    }
}

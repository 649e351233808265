/*
 * Manages user accounts for one product by creating a fresh DispatcherUsuario, or a related
 * dispatcher, for each call and adding validation, normalization and follow-up steps around it.
 * Create and update validate the input, save the user, then replace its group links and origins.
 * Password and status changes also end open sessions through the shared BoSessaoAcesso. For
 * password definition, GerarTokenEsqueciMinhaSenha signs the login, birth date, CPF, e-mail and
 * issue time into a token, and a reset-password link carries it. EnviarEmailSenha fills an HTML
 * template and sends it over SMTP with MailKit, and ValidarToken later checks each token field
 * against the stored user and enforces a two-hour age.
 */
using IXTEREN.Acesso.Modelos;
using IXTEREN.Acesso.Services;
using IXTEREN.Clientes;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Util.Helpers;
using IXTEREN.Util.Tipos;
using HtmlAgilityPack;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Authentication;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using IXTEREN.Acesso.DAL;
using IXTEREN.Acesso.DML;
using IXTEREN.Token;
using static IXTEREN.Acesso.DML.TiposAcesso;
using IXTEREN.Token.Infraestrutura;

namespace IXTEREN.Acesso.BLL
{
    /// <summary>
    /// Fulfils IExtrairDadosCSV through GetDataSetToCSV. Instances keep only the readonly fields
    /// set in the constructor, so no call depends on an earlier one.
    /// </summary>
    public class BoUsuario : IExtrairDadosCSV
    {
        /// <summary>
        /// Passed to every dispatcher and service built in this class (DispatcherUsuario,
        /// BoSessaoAcesso, BoParametrosEmail, PasswordService), so all of them work for the same
        /// product.
        /// </summary>
        private readonly TipoProduto _tipoAcessoProduto;
        private readonly Logger _logger;
        /// <summary>
        /// Built once in the constructor and used after a password change or deactivation to revoke
        /// every session of the affected login.
        /// </summary>
        private readonly BoSessaoAcesso _sessaoAcessoService;
        public BoUsuario(TipoProduto pTipoAcessoProduto)
        {
            _tipoAcessoProduto = pTipoAcessoProduto;
            _logger = LogManager.GetCurrentClassLogger();
            _sessaoAcessoService = new BoSessaoAcesso(_tipoAcessoProduto);
        }

        #region Consultas/Alterações login

        /// <summary>
        /// Returns null when the dispatcher finds nothing. The null-conditional checks then skip
        /// both enrichment steps. A found user gets Auditoria derived from its groups and
        /// AlcadaUsuario loaded when CodigoAlcada is positive.
        /// </summary>
        public Usuario ConsultarUsuario_Codigo(int pCodigoUsuario)
        {
            var dispatcher = new DispatcherUsuario(_tipoAcessoProduto);
            Usuario usuario = dispatcher.ConsultarUsuario_Codigo(pCodigoUsuario);

            // A null list makes the lifted comparison false, so Auditoria keeps whatever the
            // dispatcher set. Example: groups with Auditoria false and true give true.
            if (usuario?.GruposUsuario?.Count > 0)
            {
                usuario.Auditoria = usuario.GruposUsuario.Exists(x => x.Auditoria);
            }

            if (usuario?.CodigoAlcada > 0)
            {
                DispatcherAlcadaEsteira dispatcherAlcada = new DispatcherAlcadaEsteira(_tipoAcessoProduto);
                usuario.AlcadaUsuario = dispatcherAlcada.ConsultarAlcada(usuario.CodigoAlcada);
            }
            return usuario;
        }

        public Usuario ConsultarUsuario_CodExt(string pCodigoExterno)
        {
            DispatcherUsuario dispatcher = new DispatcherUsuario(_tipoAcessoProduto);
            return dispatcher.ConsultarUsuario_CodExt(pCodigoExterno);
        }

        /// <summary>
        /// A blank login returns null without querying. Unlike ConsultarUsuario_Codigo, an empty
        /// but non-null group list still sets Auditoria, to false, because Exists on an empty list
        /// is false.
        /// </summary>
        public Usuario ConsultarUsuario_Login(string pLogin)
        {
            if (string.IsNullOrWhiteSpace(pLogin))
                return null;

            var dispatcher = new DispatcherUsuario(_tipoAcessoProduto);
            var usuario = dispatcher.ConsultarUsuario_Login(pLogin);
            if (usuario?.GruposUsuario != null)
            {
                usuario.Auditoria = usuario.GruposUsuario.Exists(x => x.Auditoria);
            }
            if (usuario != null && usuario.CodigoAlcada > 0)
            {
                DispatcherAlcadaEsteira dispatcherAlcada = new DispatcherAlcadaEsteira(_tipoAcessoProduto);
                usuario.AlcadaUsuario = dispatcherAlcada.ConsultarAlcada(usuario.CodigoAlcada);
            }
            return usuario;
        }

        public Usuarios ConsultarUsuario_CPF(string pCPF)
        {
            DispatcherUsuario dispatcher = new DispatcherUsuario(_tipoAcessoProduto);
            return dispatcher.ConsultarUsuario_CPF(pCPF);
        }

        public Usuarios ConsultarListaUsuarios(string pLoginUsuario)
        {
            DispatcherUsuario dispatcher = new DispatcherUsuario(_tipoAcessoProduto);
            return dispatcher.ConsultarListaUsuarios(pLoginUsuario);
        }

        public Usuarios ConsultarUsuariosEmail(string pEmail)
        {
            DispatcherUsuario dispatcher = new DispatcherUsuario(_tipoAcessoProduto);
            return dispatcher.ConsultarUsuariosEmail(pEmail);
        }

        /// <summary>
        /// Returns the code the dispatcher assigns to the new user. Login and name must be
        /// non-blank and are stored upper-cased. Groups are linked only when that code is positive,
        /// and origins with a blank Codigo are skipped.
        /// </summary>
        public int IncluirUsuario(
            string pLogin,
            SecureString pSenha,
            string pNomeUsu,
            string pCPF,
            DateTime pDataNascimento,
            TipoUsuario pTipoUsu,
            PerfilUsuario pPerfilUsuario,
            GruposUsuario pGrupoUsuario,
            TipoAcessoUsuario pTipoAcessoUsuario,
            string pEmail,
            int pCodigoAlcada,
            bool pConsultaNaoPerturbeManual,
            bool pConsultaNaoPerturbeBase,
            string pCodigoExterno,
            bool pVisualizacaoPropria,
            string pLoginCadastro,
            OrigemUsuario pOrigens,
            bool pBloqueiaIP,
            bool pAutenticaMFA = false,
            bool pAcionaApi = false,
            string pTokenUsuario = null)
        {
            if (string.IsNullOrWhiteSpace(pLogin))
            {
                throw new MsgWarningException("O login não pode ser vazio");
            }

            if (string.IsNullOrWhiteSpace(pNomeUsu))
            {
                throw new MsgWarningException("O nome do usuário não pode ser vazio");
            }

            var dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            var dispatcherOrigemUsuario = new DispatcherOrigemUsuario(_tipoAcessoProduto);

            var usuario = new Usuario
            {
                Login = pLogin.ToUpper(),
                NomeUsuario = pNomeUsu.ToUpper(),
                CPF = pCPF,
                DataNascimento = pDataNascimento,
                TipoUsuario = pTipoUsu,
                PerfilUsuario = pPerfilUsuario,
                TipoAcessoUsuario = pTipoAcessoUsuario,
                Email = pEmail,
                CodigoAlcada = pCodigoAlcada,
                ConsultaNaoPerturbeManual = pConsultaNaoPerturbeManual,
                ConsultaNaoPerturbeBase = pConsultaNaoPerturbeBase,
                CodigoExterno = pCodigoExterno,
                VisualizacaoPropria = pVisualizacaoPropria,
                BloqueiaIPAcesso = pBloqueiaIP,
                AutenticaMFA = pAutenticaMFA,
                AcionaApi = pAcionaApi,
                TokenUsuario = pTokenUsuario
            };
            usuario.DadosCadastro.UsuarioInclusao = pLoginCadastro;
            // The plain text is handed to UsuSenha.aSenha. How it is persisted is up to that type
            // and the dispatcher.
            usuario.UsuSenha.aSenha = pSenha.ToPlainString();

            int retorno = 0;

            // When the e-mail-on-creation feature is on, the password is not checked here.
            // EnviarEmailInclusaoUsuario can then send the link for defining it.
            if (!Funcionalidades.PossuiEnvioEmailCriacaoUsuario())
            {
                EnsureSenhaValida(pSenha, usuario);
            }

            // Any dispatcher failure becomes a MsgErroException that keeps the original message
            // and inner exception.
            try
            {
                retorno = dispatcherUsuario.IncluirUsuario(usuario);
            }
            catch (Exception ex)
            {

                throw new MsgErroException("Erro na inclusão do usuário. " + ex.Message, ex);
            }

            if (retorno > 0)
            {
                dispatcherUsuario.IncluirGruposVinculadosAoUsuario(retorno, pGrupoUsuario);
            }

            // Only origins with a filled-in Codigo are stored, each linked to the code returned
            // above.
            foreach (Origem origem in pOrigens.Origens)
            {
                if (string.IsNullOrWhiteSpace(origem.Codigo))
                    continue;

                dispatcherOrigemUsuario.IncluirOrigemUsuario(retorno, origem.Tipo, origem.Codigo);
            }
            return retorno;
        }

        /// <summary>
        /// Builds a password-definition link from the user's identity data and e-mails it. Enviado
        /// is true exactly when EnviarEmailSenha returned an empty message. Esqueceu is false, so
        /// CriarMensagemEmail picks the subject "Definição de senha".
        /// </summary>
        public async Task<(bool Enviado, string Mensagem)> EnviarEmailInclusaoUsuario(string nomeUsuario, DateTime dataNascimento, string login, string cpf, string email, string pBaseUrl, string pCallbackUrl, string pTemplatePath, string pImageUrl)
        {
            string token = GerarTokenEsqueciMinhaSenha(dataNascimento, login, cpf, email);
            // A base ending in '/' is trimmed so the path joins with a single slash.
            var baseUrl = pBaseUrl.TrimEnd('/');
            // Both query values are escaped with Uri.EscapeDataString, and a null callback becomes
            // an empty callbackUrl parameter.
            var url = $"{baseUrl}/Account/reset-password?token={Uri.EscapeDataString(token)}&callbackUrl={Uri.EscapeDataString(pCallbackUrl ?? string.Empty)}";
            DefineSenhaModel model = new DefineSenhaModel()
            {
                Cpf = cpf,
                DataNascimento = dataNascimento,
                Email = email,
                Usuario = login,
                Nome = nomeUsuario,
                Esqueceu = false
            };
            // The whole URL is HTML-encoded because ReplaceVariables inserts values into the
            // template verbatim; for example '&' between the parameters becomes '&amp;'.
            var msg = await EnviarEmailSenha(model, HtmlEncoder.Default.Encode(url), pTemplatePath, pImageUrl);
            return (string.IsNullOrEmpty(msg), msg);
        }

        /// <summary>
        /// Rebuilds the user entirely from the parameters rather than merging with stored values;
        /// CPF is not set on this object. It then updates the user, replaces its group links and
        /// replaces its origins, in that order.
        /// </summary>
        public void AlterarUsuario(
            int pCodigoUsuario,
            string pLogin,
            SecureString pSenha,
            string pNomeUsu,
            DateTime pDataNascimento,
            TipoUsuario pTipoUsu,
            PerfilUsuario pPerfilUsuario,
            GruposUsuario pGrupoUsuario,
            TipoAcessoUsuario pTipoAcessoUsuario,
            string pEmail,
            int pCodigoAlcada,
            bool pConsultaNaoPerturbeManual,
            bool pConsultaNaoPerturbeBase,
            string pCodigoExterno,
            bool pVisualizacaoPropria,
            string pLoginAlteracao,
            OrigemUsuario pOrigens,
            bool pBloqueiaIP,
            string pIPlogado,
            bool pAutenticaMFA = false,
            bool pAcionaApi = false,
            string pTokenUsuario = null)
        {
            var dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            var dispatcherOrigemUsuario = new DispatcherOrigemUsuario(_tipoAcessoProduto);

            var usuario = new Usuario
            {
                CodigoUsuario = pCodigoUsuario,
                Login = pLogin.ToUpper()
            };
            // A null SecureString is treated like a blank password.
            var senha = pSenha?.ToPlainString() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(senha))
            {
                // With no new password, aSenha stays unset and SenhaCripyt is cleared. The
                // dispatcher receives no replacement password.
                usuario.UsuSenha.SenhaCripyt = string.Empty;
            }
            else
            {
                usuario.UsuSenha.aSenha = senha;
            }
            usuario.NomeUsuario = pNomeUsu.ToUpper();
            usuario.DataNascimento = pDataNascimento;
            usuario.TipoUsuario = pTipoUsu;
            usuario.PerfilUsuario = pPerfilUsuario;
            usuario.TipoAcessoUsuario = pTipoAcessoUsuario;
            usuario.Email = pEmail;
            usuario.CodigoAlcada = pCodigoAlcada;
            usuario.ConsultaNaoPerturbeManual = pConsultaNaoPerturbeManual;
            usuario.ConsultaNaoPerturbeBase = pConsultaNaoPerturbeBase;
            usuario.CodigoExterno = pCodigoExterno;
            usuario.VisualizacaoPropria = pVisualizacaoPropria;
            usuario.DadosCadastro.UsuarioAlteracao = pLoginAlteracao;
            usuario.BloqueiaIPAcesso = pBloqueiaIP;
            usuario.AutenticaMFA = pAutenticaMFA;
            usuario.AcionaApi = pAcionaApi;
            usuario.TokenUsuario = pTokenUsuario;

            if (!string.IsNullOrWhiteSpace(senha))
            {
                // The check runs against the stored user loaded by code, so PasswordService sees
                // the current stored Senha and login, not the object being built.
                EnsureSenhaValida(pSenha, ConsultarUsuario_Codigo(pCodigoUsuario));
            }

            try
            {
                // The three steps run in sequence: update, remove all group links, then insert the
                // given groups. A failure in any of them is wrapped in MsgErroException.
                dispatcherUsuario.AlterarUsuario(usuario, pIPlogado);
                dispatcherUsuario.ExcluirGruposVinculadosAoUsuario(pCodigoUsuario, pLoginAlteracao, pIPlogado);
                dispatcherUsuario.IncluirGruposVinculadosAoUsuario(pCodigoUsuario, pGrupoUsuario);
            }
            catch (Exception ex)
            {
                throw new MsgErroException("Erro na alteração do usuário. " + ex.Message, ex);
            }

            // Origins are replaced outside the try block, so their errors propagate unwrapped.
            // Entries with a blank Codigo are skipped, as in IncluirUsuario.
            dispatcherOrigemUsuario.ExcluirOrigemUsuario(pCodigoUsuario);

            foreach (Origem origem in pOrigens.Origens)
            {
                if (string.IsNullOrWhiteSpace(origem.Codigo))
                    continue;

                dispatcherOrigemUsuario.IncluirOrigemUsuario(pCodigoUsuario, origem.Tipo, origem.Codigo);
            }
        }

        /// <summary>
        /// ValidaNovaSenha runs first and throws when the password repeats the current one or fails
        /// the policy. The write also sets Status to Ativo and stamps UltimaAlteracaoSenha.
        /// Sessions are revoked only after the write succeeds.
        /// </summary>
        public void AlterarSenha(string pLoginUsuario, SecureString pSenha, string pIPlogado)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            var usuario = new Usuario();
            ValidaNovaSenha(pLoginUsuario, pSenha);

            usuario.Login = pLoginUsuario;
            usuario.UsuSenha.aSenha = pSenha.ToPlainString();
            usuario.Status = TipoSituacao.Ativo;
            usuario.UltimaAlteracaoSenha = DateTime.Now;
            dispatcherUsuario.AlterarSenha(usuario, pIPlogado);
            _sessaoAcessoService.RevogarSessoesDoLogin(pLoginUsuario, "Senha alterada");
        }

        /// <summary>
        /// Any status other than Ativo revokes the login's sessions. Reactivation leaves sessions
        /// untouched.
        /// </summary>
        public void AlterarStatus(string pLogin, TipoSituacao pStatus, string pIPlogado)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            dispatcherUsuario.AlterarStatus(pLogin, pStatus, pIPlogado);

            if (pStatus != TipoSituacao.Ativo)
            {
                _sessaoAcessoService.RevogarSessoesDoLogin(pLogin, $"Status alterado para {pStatus}");
            }
        }

        /// <summary>
        /// Rejects zero or negative codes before reaching the dispatcher.
        /// </summary>
        public void AlterarAutenticaMFA(int pCodigoUsuario, bool pAutenticaMFA, string pLoginAlteracao, string pIPlogado)
        {
            if (pCodigoUsuario <= 0)
            {
                throw new MsgWarningException("Código do usuário inválido para alteração de MFA.");
            }

            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            dispatcherUsuario.AlterarAutenticaMFA(pCodigoUsuario, pAutenticaMFA, pLoginAlteracao, pIPlogado);
        }

        public void AlterarUsuarioCodExt(string pLogin, string pCodigoExterno, string pIPlogado)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            dispatcherUsuario.AlterarUsuarioCodExt(pLogin, pCodigoExterno, pIPlogado);
        }

        public void AlterarAcionaApi(string pLogin, bool pAcionaApi, string pIPlogado)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            dispatcherUsuario.AlterarAcionaApi(pLogin, pAcionaApi, pIPlogado);
        }

        public void AlterarTokenUsuario(string pLogin, string pTokenUsuario, string pIPlogado)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            dispatcherUsuario.AlterarTokenUsuario(pLogin, pTokenUsuario, pIPlogado);
        }

        /// <summary>
        /// Builds a JWT valid for ten years carrying the creation time in round-trip ("O") format,
        /// the machine name, the login and a fixed application name. It does not store the token;
        /// GerarTokenUsuario does.
        /// </summary>
        public string CriarValorTokenUsuario(string pLogin)
        {
            if (string.IsNullOrWhiteSpace(pLogin))
            {
                throw new MsgWarningException("O login não pode ser vazio");
            }

            var expiration = DateTime.Now.AddYears(10);
            var appName = "Usuario.TokenApi";

            var claims = new[]
            {
                new Claim("CreatedAt", DateTime.Now.ToString("O")),
                new Claim("CreatedOnMachine", Environment.MachineName),
                new Claim("CreatedBy", pLogin),
                new Claim("Application", appName)
            };
            return TokenService.GenerateJwtToken(appName, expiration, pLogin, claims);
        }

        /// <summary>
        /// Creates the token, writes it through AlterarTokenUsuario, and returns the same value to
        /// the caller.
        /// </summary>
        public string GerarTokenUsuario(string pLogin, string pIPlogado)
        {
            string token = CriarValorTokenUsuario(pLogin);
            AlterarTokenUsuario(pLogin, token, pIPlogado);
            return token;
        }

        public void AceiteTermoResponsabilidade(string pLogin, string pIP)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            dispatcherUsuario.AceiteTermoResponsabilidade(pLogin, pIP);
        }

        public bool ValidarOrigemAtiva(string pLoginUsuario)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            return dispatcherUsuario.ValidarOrigemAtiva(pLoginUsuario);
        }

        /// <summary>
        /// Shares its dispatcher call with the Cartao variant, but fixes the external-code filter
        /// to an empty string and the user-code filter to 0.
        /// </summary>
        public Usuarios ConsultarUsuario_ListaPaginada(string pLoginUsuario, string pLogin, string pNome, string pCPF, TipoUsuario pTipoUsuario, int pCodigoOrigem, string pStatus, int pStartRow, int pMaxRows)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            return dispatcherUsuario.ConsultarUsuario_ListaPaginada(pLoginUsuario, string.Empty, 0, pLogin, pNome, pCPF, pTipoUsuario, pCodigoOrigem, pStatus, pStartRow, pMaxRows);
        }

        /// <summary>
        /// Counts with the same filters as ConsultarUsuario_ListaPaginada, without the row window,
        /// so pagers get the total.
        /// </summary>
        public int ConsultarUsuario_QtdListaPaginada(string pLoginUsuario, string pLogin, string pNome, string pCPF, TipoUsuario pTipoUsuario, int pCodigoOrigem, string pStatus)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            return dispatcherUsuario.ConsultarUsuario_QtdListaPaginada(pLoginUsuario, string.Empty, 0, pLogin, pNome, pCPF, pTipoUsuario, pCodigoOrigem, pStatus);
        }

        /// <summary>
        /// Same query as ConsultarUsuario_ListaPaginada, but the caller supplies the external code
        /// and user code filters.
        /// </summary>
        public Usuarios ConsultarUsuario_ListaPaginadaCartao(string pCodigoExterno, int pCodigoUsuario, string pLoginUsuario, string pLogin, string pNome, string pCPF, TipoUsuario pTipoUsuario, int pCodigoOrigem, string pStatus, int pStartRow, int pMaxRows)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            return dispatcherUsuario.ConsultarUsuario_ListaPaginada(pLoginUsuario, pCodigoExterno, pCodigoUsuario, pLogin, pNome, pCPF, pTipoUsuario, pCodigoOrigem, pStatus, pStartRow, pMaxRows);
        }

        public int ConsultarUsuario_QtdListaPaginadaCartao(string pCodigoExterno, int pCodigoUsuario, string pLoginUsuario, string pLogin, string pNome, string pCPF, TipoUsuario pTipoUsuario, int pCodigoOrigem, string pStatus)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            return dispatcherUsuario.ConsultarUsuario_QtdListaPaginada(pLoginUsuario, pCodigoExterno, pCodigoUsuario, pLogin, pNome, pCPF, pTipoUsuario, pCodigoOrigem, pStatus);
        }

        public void AtualizarUltimoAcesso(string pLogin, DateTime pUltimoAcesso)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            dispatcherUsuario.AtualizarUltimoAcesso(pLogin, pUltimoAcesso);
        }

        public DataSet GetDataSetToCSV(string pLoginUsuario)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            return dispatcherUsuario.GetDataSetToCSV(pLoginUsuario);
        }

        /// <summary>
        /// Loads the user by login and rejects a new password equal to the current Senha before
        /// applying the full policy in EnsureSenhaValida.
        /// </summary>
        private void ValidaNovaSenha(string pLoginUsuario, SecureString pSenha)
        {
            Usuario usuario = ConsultarUsuario_Login(pLoginUsuario);

            if (usuario.Senha.Equals(pSenha.ToPlainString()))
            {
                throw new MsgWarningException("A nova senha não pode ser igual a senha anterior.");
            }

            EnsureSenhaValida(pSenha, usuario);
        }

        #endregion Consultas/Alterações login

        #region Esqueci minha senha
        /// <summary>
        /// Collects every mismatch, one line each, instead of stopping at the first. CPF is
        /// compared by digits only, e-mail trimmed and case-insensitively, and birth date by date
        /// part. Example: "123.456.789-09" matches "12345678909".
        /// </summary>
        public bool ValidarUsuarioEsqueciSenha(DefineSenhaModel esqueciMinhaSenha, Usuario usuario, out string msgErro)
        {
            msgErro = string.Empty;

            if (usuario == null || usuario.CodigoUsuario <= 0)
            {
                msgErro = "Usuário não encontrado";
                return false;
            }

            StringBuilder sbCriticas = new StringBuilder();
            if (!esqueciMinhaSenha.Cpf.Trim().OnlyNumber().Equals(usuario.CPF.Trim().OnlyNumber()))
            {
                sbCriticas.AppendLine("O cpf digitado é diferente do cadastrado para o usuário");
            }
            if (esqueciMinhaSenha.Email.Trim().ToLower() != usuario.Email.Trim().ToLower())
            {
                sbCriticas.AppendLine("O e-mail informado é diferente do cadastrado");
            }
            if (esqueciMinhaSenha.DataNascimento.Date != usuario.DataNascimento.Date)
            {
                sbCriticas.AppendLine("A data de nascimento informada é diferente da cadastrada");
            }

            if (sbCriticas.Length > 0)
            {
                msgErro = sbCriticas.ToString();
            }

            return string.IsNullOrEmpty(msgErro);
        }

        /// <summary>
        /// Signs "login|birthTicks|cpfDigits|email|nowTicks" with Token. Returns null when signing
        /// fails. ValidarToken reads these five fields back by position, so their order must stay
        /// the same in both methods.
        /// </summary>
        public string GerarTokenEsqueciMinhaSenha(DateTime dataNascimento, string login, string cpf, string email)
        {

            // Both values are UTC ticks. ValidarToken rebuilds a DateTime from the first and
            // compares only its date, and measures the token's age from the second.
            long ticks = new DateTimeOffset(dataNascimento.Date.ToUniversalTime()).UtcTicks;
            long now = new DateTimeOffset(DateTime.Now.ToUniversalTime()).UtcTicks; ;
            string content = $"{login}|{ticks}|{cpf.Trim().OnlyNumber()}|{email}|{now}";
            // O conteúdo vai assinado pelo token IXTEREN, que ValidarToken confere antes de lê-lo.
            var token = new Token.Token(login, content, string.Empty);
            return token.GerarToken() ? token.TokenBase64 : null;

        }

        /// <summary>
        /// Returns an empty string on success and a readable message otherwise. Send failures are
        /// logged and turned into messages instead of thrown. Template loading runs outside the try
        /// block, so a missing template file propagates as an exception.
        /// </summary>
        public async Task<string> EnviarEmailSenha(DefineSenhaModel model, string linkEmail, string templatePath, string imageContent = "")
        {
            if (!ValidarEntrada(linkEmail, templatePath, out var mensagemErro))
            {
                _logger.Error("Dados inválidos para envio de e-mail: {MensagemErro}", mensagemErro);
                return mensagemErro;
            }

            var boParametrosEmail = new BoParametrosEmail(_tipoAcessoProduto);
            // The SMTP password is requested decrypted because MailKit needs the plain value for
            // AuthenticateAsync.
            var settings = boParametrosEmail.Consultar(pDescriptografarSenha: true);

            if (!ValidarParametros(settings, out mensagemErro))
            {
                _logger.Warn("Configurações de e-mail inválidas: {MensagemErro}", mensagemErro);
                return mensagemErro;
            }

            var mailSettings = MapearParametros(settings);
            var mensagem = CriarMensagemEmail(model, linkEmail, templatePath, imageContent, mailSettings);

            try
            {
                await EnviarEmailAsync(mensagem, mailSettings, settings.TipoSeguranca);
                return string.Empty;
            }
            catch (TimeoutException ex)
            {
                _logger.Error(ex, "Envio de e-mail excedeu o tempo limite de conexão com o servidor.");
                return "O envio do e-mail excedeu o tempo limite de conexão com o servidor.";
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Erro inesperado ao enviar e-mail");
                return "Erro ao enviar e-mail: " + ex.Message;
            }
        }

        /// <summary>
        /// Returns an empty message and the user when every check passes. Before the login is
        /// found, the user returned is null; after that, field failures return the user with the
        /// message. Any exception, such as a missing field or non-numeric ticks, yields "Token
        /// inválido".
        /// </summary>
        public (string, Usuario) ValidarToken(string token)
        {
            try
            {
                token = WebUtility.UrlDecode(token);
                var layoutToken = new LayoutToken();
                // The signature is checked before the message is split, so fields are read only
                // from content this Token scheme produced.
                if (!Token.Token.ValidarToken(token, ref layoutToken, false))
                    return ("Token inválido", null);
                var tokenValues = layoutToken.Mensagem.Split('|');

                var login = tokenValues[0];
                if (string.IsNullOrEmpty(login))
                    return ("Login inválido", null);

                var user = ConsultarUsuario_Login(login);
                if (user == null)
                    return ("Login não encontrado", null); ;

                // Field 1 holds ticks; only the date part is compared with the stored birth date.
                var dataNascimento = new DateTime(Convert.ToInt64(tokenValues[1]));

                if (dataNascimento.Date.CompareTo(user.DataNascimento.Date) != 0)
                    return ("Data de nascimento inválida", user);

                var cpf = tokenValues[2];
                // The CPF must have at least 11 digits and match the stored CPF digit for digit.
                if (string.IsNullOrEmpty(cpf) ||
                    cpf.Trim().OnlyNumber().Length < 11 ||
                    !user.CPF.Trim().OnlyNumber().Equals(cpf.Trim().OnlyNumber()))
                    return ("Cpf inválido", user);

                var email = tokenValues[3];
                // The e-mail must equal the stored one exactly, including case.
                if (string.IsNullOrEmpty(email) || user.Email != email)
                    return ("E-mail inválido", user);

                if (!email.Trim().Equals(user.Email.Trim()))
                    return ("O e-mail informado é diferento do cadastrado", user);

                var dateToken = new DateTime(Convert.ToInt64(tokenValues[4]));

                // Example: a token issued at 10:00 UTC and checked at 12:30 UTC is 2.5 hours old,
                // which exceeds 2, so "Token expirado".
                var interval = DateTime.Now.ToUniversalTime() - dateToken;

                if (interval.TotalHours > 2)
                    return ("Token expirado", user);

                return (string.Empty, user);
            }
            catch (Exception)
            {
                return ("Token inválido", null);
            }
        }

        public bool ConsultarUsuarioIdentity(string usuario)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            return dispatcherUsuario.ConsultarUsuarioIdentity(usuario);
        }

        public void Gravar2FAUsuario(int pUsuario, string p2fa)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            dispatcherUsuario.Gravar2FAUsuario(pUsuario, p2fa);
        }

        /// <summary>
        /// Looks up the user by the submitted login and checks the submitted CPF, e-mail and birth
        /// date. It then builds the link from the stored values and sends the e-mail using the
        /// submitted model. On success it returns the callback redirect built by
        /// MontarResultadoSucesso.
        /// </summary>
        public async Task<ForgotPasswordResult> EnviarEmailRedefinicaoSenha(DefineSenhaModel dados, string baseUrlAcesso, string callbackUrl, string templatePath, string imageContent)
        {
            var usuario = ConsultarUsuario_Login(dados.Usuario);

            if (usuario == null)
            {
                _logger.Warn("Usuário não localizado: " + dados.Usuario);
                return ForgotPasswordResult.ResultError("Usuário não localizado");
            }

            if (!ValidarUsuarioEsqueciSenha(dados, usuario, out var erro))
            {
                _logger.Warn($"Dados inválidos para redefinição de senha: {erro} - Usuário: {dados.Usuario}");
                return ForgotPasswordResult.ResultError(erro);
            }

            // This link carries only the token; the callback URL goes into the success result
            // instead.
            var url = GerarUrlRecuperacao(usuario, baseUrlAcesso);
            // The subject depends on the caller's Esqueceu value; CriarModel leaves it at its
            // default.
            var envioErro = await EnviarEmailSenha(dados, HtmlEncoder.Default.Encode(url), templatePath, imageContent ?? string.Empty);

            if (!string.IsNullOrEmpty(envioErro))
            {
                return ForgotPasswordResult.ResultError(envioErro);
            }

            return MontarResultadoSucesso(usuario.Email, callbackUrl);
        }

        public DefineSenhaModel CriarModel(string login, string cpf, DateTime nascimento, string email, string nome)
        {
            return new DefineSenhaModel
            {
                Usuario = login,
                Cpf = cpf,
                DataNascimento = nascimento,
                Email = email,
                Nome = nome
            };
        }
        #endregion Esqueci minha senha

        #region UsuarioHistorico

        public List<UsuarioHistorico> ConsultarUsuarioHistorico(string pLoginUsuario)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            return dispatcherUsuario.ConsultarUsuarioHistorico(pLoginUsuario);
        }
        /// <summary>
        /// Finds users sharing the CPF with the same TipoUsuario that are active or in Reativar
        /// status. Only Loja users may have several such matches; any other type with more than one
        /// throws. No CPF match returns an empty list.
        /// </summary>
        public List<Usuario> ConsultarUsuariosAtivosDaMesmaPessoa(Usuario usuario)
        {
            Usuarios usuariosCPF = this.ConsultarUsuario_CPF(usuario.CPF);
            if (usuariosCPF != null && usuariosCPF.Count > 0)
            {
                var usuariosRelacionados = usuariosCPF.Where(u => u.TipoUsuario == usuario.TipoUsuario && (u.Ativo || u.Status == TipoSituacao.Reativar)).ToList();

                if (usuario.TipoUsuario != TipoUsuario.Loja && usuariosRelacionados.Count > 1)
                {
                    throw new MsgErroException("Foram encontrados múltiplos usuários relacionados para este perfil. Contate o suporte.");
                }

                return usuariosRelacionados;
            }

            return new List<Usuario>();
        }

        #endregion UsuarioHistorico

        #region UsuarioObservacao

        /// <summary>
        /// Unpacks the object and delegates to the field-based overload.
        /// </summary>
        public void InserirUsuarioObservacao(UsuarioObservacao pObservacao)
        {
            this.InserirUsuarioObservacao(pObservacao.CodigoUsuario, pObservacao.Observacao, pObservacao.SituacaoUsuario, pObservacao.UsuarioCadastroObservacao);
        }

        public void InserirUsuarioObservacao(int pCodigoUsuario, string pObservacao, TipoSituacao pSituacaoUsuario, string pUsuarioCadastro)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            dispatcherUsuario.IncluirUsuarioObservacao(pCodigoUsuario, pObservacao, pSituacaoUsuario, pUsuarioCadastro);
        }

        /// <summary>
        /// pNrSeq defaults to 0 and is passed through unchanged; the dispatcher decides how it
        /// filters.
        /// </summary>
        public List<UsuarioObservacao> ConsultarUsuarioObservacao(int pCodigoUsuario, int pNrSeq = 0)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            return dispatcherUsuario.ConsultarUsuarioObservacoes(pCodigoUsuario, pNrSeq);
        }

        public void AlterarUsuarioObservacao(int pCodigoUsuario, int pNrSeq, string pObservacao, TipoSituacao pSituacaoUsuario, string pUsuarioAlteracao)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            dispatcherUsuario.AlterarUsuarioObservacao(pCodigoUsuario, pNrSeq, pObservacao, pSituacaoUsuario, pUsuarioAlteracao);
        }

        public void ExcluirUsuarioObservacao(int pCodigoUsuario, int pNrSeq)
        {
            DispatcherUsuario dispatcherUsuario = new DispatcherUsuario(_tipoAcessoProduto);
            dispatcherUsuario.ExcluirUsuarioObservacao(pCodigoUsuario, pNrSeq);
        }

        #endregion UsuarioObservacao

        /// <summary>
        /// Replaces {{key}} placeholders, where the key contains no braces, with values from the
        /// dictionary. Unknown keys stay verbatim and values are inserted raw. Example: "Olá
        /// {{usuario}} {{x}}" with usuario=X gives "Olá X {{x}}". Lookups use the dictionary's
        /// default comparer, so keys are case-sensitive.
        /// </summary>
        static string ReplaceVariables(string html, Dictionary<string, string> variables)
        {
            Regex regex = new Regex(@"\{\{([^{}]+)\}\}");

            return regex.Replace(html, match =>
            {
                string key = match.Groups[1].Value;

                if (variables.ContainsKey(key))
                {
                    return variables[key];
                }

                return match.Value;
            });
        }

        /// <summary>
        /// Both the link and the template path must be non-blank before any settings are loaded.
        /// </summary>
        private bool ValidarEntrada(string linkEmail, string templatePath, out string mensagemErro)
        {
            if (string.IsNullOrWhiteSpace(linkEmail))
            {
                mensagemErro = "Link inválido";
                return false;
            }

            if (string.IsNullOrWhiteSpace(templatePath))
            {
                mensagemErro = "Caminho do template de e-mail inválido";
                return false;
            }

            mensagemErro = string.Empty;
            return true;
        }

        /// <summary>
        /// A missing parameter record or empty sender address means e-mail is not configured.
        /// </summary>
        private bool ValidarParametros(ParametrosEmail parametros, out string mensagemErro)
        {
            if (parametros == null || string.IsNullOrEmpty(parametros.EmailRemetente))
            {
                mensagemErro = "Configurações de envio de e-mail não encontradas.";
                return false;
            }

            mensagemErro = string.Empty;
            return true;
        }

        /// <summary>
        /// TipoSeguranca is not copied here; EnviarEmailSenha passes it separately to
        /// EnviarEmailAsync.
        /// </summary>
        private MailSettings MapearParametros(ParametrosEmail parametros)
        {
            return new MailSettings
            {
                SenderEmail = parametros.EmailRemetente,
                UserName = parametros.UsuarioSmtp,
                Password = parametros.SenhaEmail,
                SenderName = parametros.NomeRemetente,
                Server = parametros.ServidorSmtp,
                Port = parametros.PortaSmtp
            };
        }

        /// <summary>
        /// Addresses the message to model.Email with the login as display name, and picks the
        /// subject from Esqueceu. Template keys are conteudoimagem, usuario (the name), login,
        /// cliente (the system name) and url.
        /// </summary>
        private MimeMessage CriarMensagemEmail(DefineSenhaModel model, string link, string templatePath, string imageContent, MailSettings settings)
        {
            var email = new MimeMessage();
            email.From.Add(new MailboxAddress(settings.SenderName, settings.SenderEmail));
            email.To.Add(new MailboxAddress(model.Usuario, model.Email));
            email.Subject = model.Esqueceu ? "Redefinição de senha" : "Definição de senha";

            var html = ObterHtmlComVariaveis(templatePath, new Dictionary<string, string>
            {
               { "conteudoimagem", imageContent},
                 { "usuario", model.Nome},
                  { "login", model.Usuario},
                   { "cliente", SiglaExtensions.GetNomeSistema(Sigla.Cliente)},
                { "url", link}
            });

            var body = new BodyBuilder() { HtmlBody = html };
            email.Body = body.ToMessageBody();
            return email;
        }

        /// <summary>
        /// HtmlAgilityPack only reads the file. Its Text is used unchanged apart from placeholder
        /// replacement.
        /// </summary>
        private string ObterHtmlComVariaveis(string templatePath, Dictionary<string, string> variaveis)
        {
            var doc = new HtmlDocument();
            doc.Load(templatePath);
            return ReplaceVariables(doc.Text, variaveis);
        }

        /// <summary>
        /// A single 15-second token covers connect, authenticate, send and disconnect together, so
        /// a slow connect leaves less time for sending. The int from settings is cast straight to
        /// SecureSocketOptions, so stored values must follow that enum's numbering.
        /// </summary>
        private async Task EnviarEmailAsync(MimeMessage mensagem, MailSettings settings, int tipoSeguranca)
        {
            using (var mailClient = new SmtpClient())
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15)))
            {
                var security = (SecureSocketOptions)tipoSeguranca;
                // Restricts the negotiated SSL/TLS protocol to TLS 1.2.
                mailClient.SslProtocols = SslProtocols.Tls12;

                _logger.Debug("Conectando ao servidor SMTP {Server} na porta {Port} com segurança {Security}", settings.Server, settings.Port, security);
                await mailClient.ConnectAsync(settings.Server, settings.Port, security, cts.Token);

                _logger.Debug("Autenticando atraves do usuario {Usuario} ", settings.UserName);
                await mailClient.AuthenticateAsync(settings.UserName, settings.Password, cts.Token);

                _logger.Debug("Enviando e-mail para {To} com assunto {Subject}", mensagem.To, mensagem.Subject);
                await mailClient.SendAsync(mensagem, cts.Token);

                _logger.Debug("E-mail enviado com sucesso para {To}", mensagem.To);

                // Passing true sends QUIT for an orderly disconnect from the server.
                await mailClient.DisconnectAsync(true, cts.Token);
                _logger.Debug("Desconectado do servidor SMTP {Server}", settings.Server);
            }
        }

        /// <summary>
        /// Builds baseUrl/Account/reset-password?token=... from the user's stored identity data.
        /// The escaped token is masked in the debug log, so the link itself is never logged.
        /// </summary>
        private string GerarUrlRecuperacao(Usuario usuario, string baseUrl)
        {
            var token = GerarTokenEsqueciMinhaSenha(usuario.DataNascimento, usuario.Login, usuario.CPF, usuario.Email);
            var encodedToken = Uri.EscapeDataString(token);

            var urlBuilder = new StringBuilder();
            urlBuilder.Append($"{baseUrl.TrimEnd('/')}/Account/reset-password?");
            urlBuilder.Append($"token={encodedToken}");

            var url = urlBuilder.ToString();

            _logger.Debug("URL de recuperação gerada para o usuário {Usu} : {URL}", usuario.Login, url.Replace(encodedToken, "secret-token"));

            return url;
        }

        /// <summary>
        /// Signs the success message with Token and returns the callback URL with body set to the
        /// escaped signed token and msg set to the UTF-8 message in base64. When signing fails it
        /// returns an error result instead.
        /// </summary>
        private static ForgotPasswordResult MontarResultadoSucesso(string email, string callbackUrl)
        {
            string msg = "E-mail de recuperação enviado com sucesso para " + email;
            var token = new Token.Token("BPOTOKEN", msg, string.Empty);

            if (!token.GerarToken())
                return ForgotPasswordResult.ResultError("Impossível de gerar token");

            var tokenBase64 = token.TokenBase64;
            var msgEncode = Convert.ToBase64String(Encoding.UTF8.GetBytes(msg));

            return ForgotPasswordResult.ResultSucess(callbackUrl + $"?body={Uri.EscapeDataString(tokenBase64)}&msg={msgEncode}");
        }

        /// <summary>
        /// Throws a warning for an empty password or one longer than
        /// ParametrosAcesso.TamanhoMaximoSenha. When the strong-password feature is on,
        /// PasswordService also checks it against the user's current Senha, the product's access
        /// parameters and the login, and all its criticisms are listed one per line.
        /// </summary>
        private void EnsureSenhaValida(SecureString pSenha, Usuario usuario)
        {
            var senhaPlainText = pSenha.ToPlainString();

            if (string.IsNullOrEmpty(senhaPlainText))
            {
                throw new MsgWarningException("Senha não pode ser vazia");
            }

            if (senhaPlainText.Length > ParametrosAcesso.TamanhoMaximoSenha)
            {
                throw new MsgWarningException("Senha maior que o tamanho máximo permitido ({0}).", ParametrosAcesso.TamanhoMaximoSenha);
            }
            if (Funcionalidades.PossuiPoliticaSenhaForte)
            {
                if (!PasswordService.IsValidPassword(pSenha, usuario.Senha.ToSecureString(), _tipoAcessoProduto, BoParametrosAcesso.Create(_tipoAcessoProduto).Consultar(), usuario.Login, out var criticas))
                {
                    throw new MsgWarningException("Senha não atende aos seguintes critérios : {0}", Environment.NewLine + string.Join(Environment.NewLine, criticas));
                }
            }
        }
    }
}

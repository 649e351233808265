/*
 * Reads and writes the central records for users, their products, groups and approval levels by
 * calling stored procedures through AcessoTabelasCentral, passing positional object arrays by ref.
 * Queries turn each returned DataRow into a domain object through the static Preencher helpers,
 * and an empty result gives an empty collection, or null for a single user. ConsultarUsuario
 * builds one user from up to four result tables, hanging groups and origins on the products loaded
 * from the second table. SalvarProduto writes the product row first and then sends its group and
 * origin settings through the two private savers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IXTEREN.Acesso.DML;
using IXTEREN.Util.DAL;

namespace IXTEREN.Acesso.DAL
{   
    /// <summary>
    /// ConsultarUsuario does the most work in memory, joining rows from several tables;
    /// SalvarProduto is the only method that makes more than one procedure call.
    /// </summary>
    internal class DispatcherGestaoAcessoCentral: DispatcherBaseAcessoCentral
    {    
        #region STORED PROCEDURES - CONSTANTES

        /// <summary>
        /// Values are passed to these procedures by position, so each parameter array below must
        /// keep the order its procedure declares.
        /// </summary>
        private const string PROC_USUARIO_LISTA = "IXTEREN_SP_BPOACE_GC_USUARIO_LISTA_V1";
        private const string PROC_USUARIO_CONSULTAR = "IXTEREN_SP_BPOACE_GC_USUARIO_CONSULTAR_V1";
        private const string PROC_USUARIO_SALVAR = "IXTEREN_SP_BPOACE_GC_USUARIO_SALVAR_V1";
        private const string PROC_USUARIO_PRODUTO_SALVAR = "IXTEREN_SP_BPOACE_GC_USUARIO_PRODUTO_SALVAR_V1";
        private const string PROC_USUARIO_PRODUTO_GRUPOS_SALVAR = "IXTEREN_SP_BPOACE_GC_USUARIO_PRODUTO_GRUPOS_SALVAR_V1";
        private const string PROC_USUARIO_PRODUTO_ORIGENS_SALVAR = "IXTEREN_SP_BPOACE_GC_USUARIO_PRODUTO_ORIGENS_SALVAR_V1";
        private const string PROC_GRUPO_LISTA = "IXTEREN_SP_BPOACE_GC_GRUPO_LISTA_V1";
        private const string PROC_ALCADA_LISTA = "IXTEREN_SP_BPOACE_GC_ALCADA_LISTA_V1";


        #endregion
        #region MÉTODOS GESTÃO DE ACESSOS

        public UsuariosAcessoCentral ListarUsuarios(TiposAcesso.TipoProduto produto, string login, string nome, string cpf,
                                                    TiposAcesso.TipoUsuario tipoUsuario, TiposAcesso.TipoSituacao status,
                                                    int startRow, int maxRows)
        {
            // Null text filters become empty strings so the procedure always receives a value, and
            // enums are turned into stored codes by TiposAcesso. startRow and maxRows are passed
            // unchanged, so paging happens inside the procedure.
            var parameters = new object[]
            {
                TiposAcesso.ConverterTipoProduto(produto), login ?? string.Empty, nome ?? string.Empty, cpf ?? string.Empty,
                TiposAcesso.ConverterTipoUsuario(tipoUsuario), TiposAcesso.ConverterTipoSituacao(status),
                startRow, maxRows
            };
            var ds = AcessoTabelasCentral.ObterRegistros(PROC_USUARIO_LISTA, ref parameters);
            var lstUsuarios = new UsuariosAcessoCentral();

            // With no records an empty collection is returned, not null, so callers can iterate
            // without a null check.
            if (!ds.TemRegistros())
                return lstUsuarios;

            // One user is built per row, and a row may also carry one product summary, which
            // PreencherUsuarioLista attaches.
            foreach (DataRow dr in ds.Tables[0].Rows)
                lstUsuarios.Add(PreencherUsuarioLista(dr));

            return lstUsuarios;
        }

        public UsuarioAcessoCentral ConsultarUsuario(int codigoUsuario)
        {
            var parameters = new object[]
            {
                codigoUsuario
            };

            var ds = AcessoTabelasCentral.ObterRegistros(PROC_USUARIO_CONSULTAR, ref parameters);

            // Unlike the list methods, a user that is not found yields null.
            if (!ds.TemRegistros())
                return null;

            // Only the first row of the first table is read as the user.
            var usuario = PreencherUsuario(ds.Tables[0].Rows[0]);

            // The later tables are optional and each is read only if the procedure returned it, so
            // a result with just the user table still loads a user with no products.
            if (ds.Tables.Count > 1)
            {
                foreach (DataRow dr in ds.Tables[1].Rows)
                    usuario.Produtos.Add(PreencherProduto(dr));
            }

            if (ds.Tables.Count > 2)
            {
                foreach (DataRow dr in ds.Tables[2].Rows)
                {
                    // Each group row is attached to the product whose type code equals
                    // UPGTIPOPRODUTO. For example, a row with type 2 and group 15 adds 15 to the
                    // type-2 product, while a row whose type matches no product from table 1 is
                    // skipped.
                    var produto = usuario.Produtos.FirstOrDefault(x => (int)x.TipoProduto == Convert.ToInt32(dr["UPGTIPOPRODUTO"]));
                    if (produto != null)
                        produto.CodigosGrupos.Add(Convert.ToInt32(dr["UPGCODGRP"]));
                }
            }

            if (ds.Tables.Count > 3)
            {
                foreach (DataRow dr in ds.Tables[3].Rows)
                {
                    var produto = usuario.Produtos.FirstOrDefault(x => (int)x.TipoProduto == Convert.ToInt32(dr["UPOTIPOPRODUTO"]));
                    // Origin rows are matched to products the same way, by UPOTIPOPRODUTO. Only
                    // the code and the type come from the row, and the name is left empty.
                    if (produto != null)
                        produto.Origens.Add(new Origem(Convert.ToString(dr["UPOCODORG"]), string.Empty, TiposAcesso.ConverterTipoOrigem(Convert.ToString(dr["UPOTPORG"]))));
                }
            }

            return usuario;
        }

        public int SalvarUsuario(UsuarioAcessoCentral usuario, string senhaCriptografada, UsuarioProdutoAcessoCentral produtoPrincipal, string loginAlteracao)
        {
            // Booleans are sent as "S"/"N" and DateTime.Now stamps the change. produtoPrincipal's
            // members are read directly, so it must not be null. A null password, email or login
            // becomes an empty string.
            var parameters = new object[]
            {
                usuario.CodigoUsuario, usuario.Login, senhaCriptografada ?? string.Empty, usuario.NomeUsuario, usuario.CPF, 
                usuario.DataNascimento, usuario.Email ?? string.Empty, usuario.AutenticaMFA ? "S" : "N", 
                loginAlteracao ?? string.Empty, DateTime.Now,
                TiposAcesso.ConverterTipoUsuario(produtoPrincipal.TipoUsuario),
                TiposAcesso.ConverterPerfilUsuario(produtoPrincipal.PerfilUsuario),
                TiposAcesso.ConverterTipoAcessoUsuario(produtoPrincipal.TipoAcessoUsuario),
                produtoPrincipal.CodigoAlcada,
                produtoPrincipal.ConsultaNaoPerturbeManual ? "S" : "N",
                produtoPrincipal.ConsultaNaoPerturbeBase ? "S" : "N",
                produtoPrincipal.VisualizacaoPropria ? "S" : "N",
                produtoPrincipal.BloqueiaIPAcesso ? "S" : "N",
                produtoPrincipal.AcionaApi ? "S" : "N"
            };

            AcessoTabelasCentral.ExecutarRequisicao(PROC_USUARIO_SALVAR, ref parameters);
            // The first slot started as usuario.CodigoUsuario. Whatever the procedure leaves there
            // after the call is returned as the user's code.
            return Convert.ToInt32(parameters[0]);
        }

        public void SalvarProduto(int codigoUsuario, UsuarioProdutoAcessoCentral produto, string loginAlteracao)
        {
            // Uses the same flag and enum conversions as SalvarUsuario, and adds the product
            // status, the Principal marker and the legacy user code.
            var parameters = new object[]
            {
                codigoUsuario, TiposAcesso.ConverterTipoProduto(produto.TipoProduto),
                TiposAcesso.ConverterTipoUsuario(produto.TipoUsuario),
                TiposAcesso.ConverterPerfilUsuario(produto.PerfilUsuario),
                TiposAcesso.ConverterTipoAcessoUsuario(produto.TipoAcessoUsuario),
                produto.CodigoAlcada,
                produto.ConsultaNaoPerturbeManual ? "S" : "N",
                produto.ConsultaNaoPerturbeBase ? "S" : "N",
                produto.VisualizacaoPropria ? "S" : "N",
                produto.BloqueiaIPAcesso ? "S" : "N",
                produto.AcionaApi ? "S" : "N",
                TiposAcesso.ConverterTipoSituacao(produto.Status),
                produto.Principal,
                produto.CodigoUsuarioLegado,
                loginAlteracao ?? string.Empty, DateTime.Now
            };

            AcessoTabelasCentral.ExecutarRequisicao(PROC_USUARIO_PRODUTO_SALVAR, ref parameters);

            // Groups and origins go in two more procedure calls after the product row. If an
            // earlier call throws, the later ones do not run.
            SalvarGruposProduto(codigoUsuario, produto.TipoProduto, produto.CodigosGrupos);
            SalvarOrigensProduto(codigoUsuario, produto.TipoProduto, produto.Origens);
        }

        public GruposUsuario ListarGrupos(TiposAcesso.TipoProduto produto, string nome, TiposAcesso.TipoSituacao status)
        {
            // A null name becomes an empty string, and the product and status are converted to
            // their stored codes.
            var parameters = new object[] { TiposAcesso.ConverterTipoProduto(produto), nome ?? string.Empty, TiposAcesso.ConverterTipoSituacao(status) };
            var ds = AcessoTabelasCentral.ObterRegistros(PROC_GRUPO_LISTA, ref parameters);
            var lstGrupos = new GruposUsuario();

            if (!ds.TemRegistros())
                return lstGrupos;

            foreach (DataRow dr in ds.Tables[0].Rows)
                lstGrupos.Add(PreencherGrupo(dr));

            return lstGrupos;
        }

        public AlcadasEsteira ListarAlcadas(TiposAcesso.TipoProduto produto, string nome)
        {
            // A null name filter is sent as an empty string.
            var parameters = new object[] { TiposAcesso.ConverterTipoProduto(produto), nome ?? string.Empty };
            var ds = AcessoTabelasCentral.ObterRegistros(PROC_ALCADA_LISTA, ref parameters);
            var lstAlcadas = new AlcadasEsteira();

            if (!ds.TemRegistros())
                return lstAlcadas;

            foreach (DataRow dr in ds.Tables[0].Rows)
                lstAlcadas.Add(PreencherAlcada(dr));

            return lstAlcadas;
        }

        /// <summary>
        /// Sends all of a product's group codes in a single procedure call, as one comma-separated
        /// string.
        /// </summary>
        private void SalvarGruposProduto(int codigoUsuario, TiposAcesso.TipoProduto produto, IEnumerable<int> grupos)
        {
            // A null list counts as empty, codes of zero or below are dropped, and duplicates are
            // removed in first-seen order. For example, {4, 0, 7, 4, -1} becomes "4,7", and an
            // empty list sends an empty string.
            var parameters = new object[]
            {
                codigoUsuario,
                TiposAcesso.ConverterTipoProduto(produto),
                string.Join(",", (grupos ?? Enumerable.Empty<int>()).Where(x => x > 0).Distinct())
            };

            AcessoTabelasCentral.ExecutarRequisicao(PROC_USUARIO_PRODUTO_GRUPOS_SALVAR, ref parameters);
        }

        private void SalvarOrigensProduto(int codigoUsuario, TiposAcesso.TipoProduto produto, IEnumerable<Origem> origens)
        {
            // Only one origin per product is sent: the first one whose code is not blank. Given
            // codes "", "12" and "30", it sends "12" with that origin's type. With no such origin,
            // or a null list, it sends NaoDefinido and an empty code.
            var origem = origens?.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.Codigo));
            var parameters = new object[]
            {
                codigoUsuario,
                TiposAcesso.ConverterTipoProduto(produto),
                origem != null ? TiposAcesso.ConverterTipoOrigem(origem.Tipo) : TiposAcesso.ConverterTipoOrigem(TiposAcesso.TipoOrigem.NaoDefinido),
                origem != null ? origem.Codigo : string.Empty
            };

            AcessoTabelasCentral.ExecutarRequisicao(PROC_USUARIO_PRODUTO_ORIGENS_SALVAR, ref parameters);
        }

        /// <summary>
        /// Builds a list entry. Unlike PreencherUsuario, it does not read the password or MFA
        /// secret columns.
        /// </summary>
        private static UsuarioAcessoCentral PreencherUsuarioLista(DataRow dr)
        {
            var usuario = new UsuarioAcessoCentral
            {
                CodigoUsuario = Convert.ToInt32(dr["USCODUSU"]),
                Login = Convert.ToString(dr["USLOGIN"]),
                NomeUsuario = Convert.ToString(dr["USNOMEUSU"]),
                CPF = Convert.ToString(dr["USCPF"]),
                DataNascimento = Convert.ToDateTime(dr["USDTNASC"]),
                Email = Convert.ToString(dr["USEMAIL"]),
                Ativo = Convert.ToString(dr["USATIVO"]) == "S",
                AutenticaMFA = Convert.ToString(dr["USAUTHMFA"]) == "S"
            };

            // A product type of 0 or less means the row carries no product, so the user is
            // returned with an empty product list.
            if (Convert.ToInt32(dr["UPTIPOPRODUTO"]) > 0)
                usuario.Produtos.Add(PreencherProdutoResumo(dr));

            return usuario;
        }

        /// <summary>
        /// Used by the single-user query, and also loads the stored encrypted password and MFA
        /// secret key. Flag columns count as true only when they equal "S".
        /// </summary>
        private static UsuarioAcessoCentral PreencherUsuario(DataRow dr)
        {
            return new UsuarioAcessoCentral
            {
                CodigoUsuario = Convert.ToInt32(dr["USCODUSU"]),
                Login = Convert.ToString(dr["USLOGIN"]),
                SenhaCriptografada = Convert.ToString(dr["USSENHA"]),
                NomeUsuario = Convert.ToString(dr["USNOMEUSU"]),
                CPF = Convert.ToString(dr["USCPF"]),
                DataNascimento = Convert.ToDateTime(dr["USDTNASC"]),
                Email = Convert.ToString(dr["USEMAIL"]),
                Ativo = Convert.ToString(dr["USATIVO"]) == "S",
                MFASecretKey = Convert.ToString(dr["USAUTHSECRET"]),
                AutenticaMFA = Convert.ToString(dr["USAUTHMFA"]) == "S"
            };
        }

        /// <summary>
        /// Builds the summary from the user-level US columns of the same list row. The S/N option
        /// flags, Principal and the legacy code are not set here.
        /// </summary>
        private static UsuarioProdutoAcessoCentral PreencherProdutoResumo(DataRow dr)
        {
            return new UsuarioProdutoAcessoCentral
            {
                CodigoUsuario = Convert.ToInt32(dr["USCODUSU"]),
                TipoProduto = (TiposAcesso.TipoProduto)Convert.ToInt32(dr["UPTIPOPRODUTO"]),
                TipoUsuario = TiposAcesso.ConverterTipoUsuario(Convert.ToString(dr["USTIPOUSU"])),
                PerfilUsuario = TiposAcesso.ConverterPerfilUsuario(Convert.ToInt32(dr["USPERFIL"])),
                TipoAcessoUsuario = TiposAcesso.ConverterTipoAcessoUsuario(Convert.ToString(dr["USTPACESSO"])),
                CodigoAlcada = Convert.ToInt32(dr["USCODALC"]),
                Status = TiposAcesso.ConverterTipoSituacao(Convert.ToString(dr["USATIVO"]))
            };
        }

        private static UsuarioProdutoAcessoCentral PreencherProduto(DataRow dr)
        {
            // Reads the full product from the UP columns of the second result table. A null legacy
            // user code becomes 0. Principal is read with Convert.ToBoolean, so that column must
            // hold a boolean-convertible value rather than an "S"/"N" flag.
            return new UsuarioProdutoAcessoCentral
            {
                CodigoUsuario = Convert.ToInt32(dr["UPCODUSU"]),
                TipoProduto = (TiposAcesso.TipoProduto)Convert.ToInt32(dr["UPTIPOPRODUTO"]),
                TipoUsuario = TiposAcesso.ConverterTipoUsuario(Convert.ToString(dr["UPTIPOUSU"])),
                PerfilUsuario = TiposAcesso.ConverterPerfilUsuario(Convert.ToInt32(dr["UPPERFIL"])),
                TipoAcessoUsuario = TiposAcesso.ConverterTipoAcessoUsuario(Convert.ToString(dr["UPTPACESSO"])),
                CodigoAlcada = Convert.ToInt32(dr["UPCODALC"]),
                ConsultaNaoPerturbeManual = Convert.ToString(dr["UPCONSNPM"]) == "S",
                ConsultaNaoPerturbeBase = Convert.ToString(dr["UPCONSNPB"]) == "S",
                VisualizacaoPropria = Convert.ToString(dr["UPVISUPROP"]) == "S",
                BloqueiaIPAcesso = Convert.ToString(dr["UPBLOQUEIAIP"]) == "S",
                AcionaApi = Convert.ToString(dr["UPACIONAAPI"]) == "S",
                Status = TiposAcesso.ConverterTipoSituacao(Convert.ToString(dr["UPATIVO"])),
                Principal = Convert.ToBoolean(dr["UPPRINCIPAL"]),
                CodigoUsuarioLegado = dr["UPCODUSULEGADO"] == DBNull.Value ? 0 : Convert.ToInt32(dr["UPCODUSULEGADO"])
            };
        }

        private static GrupoUsuario PreencherGrupo(DataRow dr)
        {
            // A null audit value becomes false, and a null access level falls back to
            // TipoUsuario.Consulta; other levels are cast straight from the stored integer.
            // GUATIVO is read with no presence check, so the result must include that column.
            return new GrupoUsuario
            {
                CodigoGrupo = Convert.ToInt32(dr["GUCODGRP"]),
                NomeGrupo = Convert.ToString(dr["GUNOMEGRP"]),
                TipoAcesso = TiposAcesso.ConverterTipoAcessoUsuario(Convert.ToString(dr["GUTPACESSO"])),
                Auditoria = dr["GUAUDITORIA"] != DBNull.Value && Convert.ToBoolean(dr["GUAUDITORIA"]),
                NivelAcessoUsuario = dr["GUNIVELACESSO"] != DBNull.Value ?
                    (TiposAcesso.TipoUsuario)Convert.ToInt32(dr["GUNIVELACESSO"]) :
                    TiposAcesso.TipoUsuario.Consulta,
                HoraInicio = Convert.ToString(dr["GUHORAACESSOINI"]),
                HoraFim = Convert.ToString(dr["GUHORAACESSOFIM"]),
                CodMatriz = Convert.ToInt32(dr["GUCODMAT"]),
                Status = TiposAcesso.ConverterTipoSituacao(Convert.ToString(dr["GUATIVO"]))
            };
        }

        private static AlcadaEsteira PreencherAlcada(DataRow dr)
        {
            // Fases is split on ';', so "A;B" gives two entries, and an empty value gives one
            // empty entry rather than an empty array.
            return new AlcadaEsteira
            {
                CodigoAlcada = Convert.ToInt32(dr["AECODALC"]),
                Sequencial = Convert.ToInt32(dr["AENRSEQ"]),
                NomeAlcada = Convert.ToString(dr["AENOMEALC"]),
                TipoDeCalculo = TiposAcesso.ConverterTipoCalculoAlcada(Convert.ToString(dr["AETPVLRALC"])),
                ValorAlcada = Convert.ToDouble(dr["AEVLRALC"]),
                Fases = Convert.ToString(dr["AEFASES"]).Split(';'),
                TipoAcessoAlcada = TiposAcesso.ConverterTipoAcessoUsuario(Convert.ToString(dr["AETPACESSO"])),
                DataDeCadastro = Convert.ToDateTime(dr["AEDTCAD"]),
                CodigoUsuarioInclusao = Convert.ToInt32(dr["AEUSUCAD"])
            };
        }
        #endregion
    }
}

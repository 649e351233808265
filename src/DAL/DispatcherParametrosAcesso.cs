/*
 * Reads and writes the single-row access settings (inactivity days, password expiry, first-access
 * expiry, failed-attempt limit, past passwords to check) through two stored procedures. DBNull
 * columns become null nullable properties on read, and null properties become DBNull.Value on
 * write. The operations are exposed only through the explicit IDispatcherParametrosAcesso members,
 * which forward to the private methods.
 */
using System;
using IXTEREN.Acesso.Interfaces;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Padrao.Modelos;
using IXTEREN.Util;
using IXTEREN.Util.DAL;
using Microsoft.Extensions.Options;
using System.Data;

namespace IXTEREN.Acesso.DAL
{
    internal class DispatcherParametrosAcesso : DispatcherBaseJD, IDispatcherParametrosAcesso, IScoped
    {

        private const string PROC_ATUALIZAR_PARAMETROS = "IXTEREN_SP_BPOACE_PARAMETROS_ATUALIZAR_V5";

        private const string PROC_CONSULTAR_PARAMETROS = "IXTEREN_SP_BPOACE_PARAMETROS_CONSULTAR_V4";

        internal DispatcherParametrosAcesso(IXTEREN.Acesso.DML.TiposAcesso.TipoProduto pTipoAcessoProduto)
            : base(pTipoAcessoProduto)
        {
        }

        /// <summary>
        /// Takes the product from app settings and casts BaseAppSettings.Produto to TipoProduto, so
        /// that value must match an enum member.
        /// </summary>
        internal DispatcherParametrosAcesso(IOptions<BaseAppSettings> appSettings) : base((DML.TiposAcesso.TipoProduto)appSettings.Value.Produto)
        {
        }

        private IParametrosAcesso Consultar()
        {
            var resultado = new DML.ParametrosAcesso();

            object[] parametrosFunc = new object[0];
            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_CONSULTAR_PARAMETROS, ref parametrosFunc);

            // With no records, a new ParametrosAcesso with its default values is returned rather
            // than null.
            if (!ds.TemRegistros())
                return resultado;

            var dr = ds.Tables[0].Rows[0];

            if (dr["PAQTDDACUSU"] == System.DBNull.Value)
                resultado.QuantidadeDiasInativacaoUsuario = null;
            else
                resultado.QuantidadeDiasInativacaoUsuario = Convert.ToInt32(dr["PAQTDDACUSU"]);

            if (dr["PADIASEXPIRACAOSENHA"] == System.DBNull.Value)
                resultado.DiasExpiracaoSenha = null;
            else
                resultado.DiasExpiracaoSenha = Convert.ToInt32(dr["PADIASEXPIRACAOSENHA"]);

            // These three columns are read only when the result set has them, so the method also
            // works against a procedure that omits them. When a column is absent, its property
            // keeps its default. PAQTDACEINV has no DBNull check here, unlike
            // PAVALIDAULTIMASNSENHAS.
            if (dr.ExisteCampo("PAEXPIRASENHAPRIMEIROACESSO"))
                resultado.ExpiraSenhaPrimeiroAcesso = dr.FieldToString("PAEXPIRASENHAPRIMEIROACESSO") == "S";

            if (dr.ExisteCampo("PAQTDACEINV"))
                resultado.QuantidadeDeTentativasFalhas = dr.FieldToInt("PAQTDACEINV");

            if (dr.ExisteCampo("PAVALIDAULTIMASNSENHAS"))
                resultado.QuantidadeDeSenhasAnterioresAValidar = dr["PAVALIDAULTIMASNSENHAS"] == System.DBNull.Value ? (int?)null : dr.FieldToInt("PAVALIDAULTIMASNSENHAS");

            return resultado;
        }
        private void Atualizar(IParametrosAcesso pParametros)
        {
            // Starting from DBNull.Value means a null property reaches the procedure as SQL NULL
            // rather than 0.
            object quantidadeDiasInativacaoUsuario = System.DBNull.Value;
            object diasExpiracaoSenha = System.DBNull.Value;
            object quantidadeDeSenhasAnterioresAValidar = System.DBNull.Value;

            if (pParametros.QuantidadeDiasInativacaoUsuario.HasValue)
                quantidadeDiasInativacaoUsuario = pParametros.QuantidadeDiasInativacaoUsuario.Value;

            if (pParametros.DiasExpiracaoSenha.HasValue)
                diasExpiracaoSenha = pParametros.DiasExpiracaoSenha.Value;

            if (pParametros.QuantidadeDeSenhasAnterioresAValidar.HasValue)
                quantidadeDeSenhasAnterioresAValidar = pParametros.QuantidadeDeSenhasAnterioresAValidar.Value;

            var parametrosFuncao = new object[]
                                       {
                                           quantidadeDiasInativacaoUsuario,
                                           diasExpiracaoSenha,
                                           pParametros.ExpiraSenhaPrimeiroAcesso ? "S" : "N",
                                           pParametros.QuantidadeDeTentativasFalhas,
                                           quantidadeDeSenhasAnterioresAValidar
                                        };

            AcessoTabelasJD.ExecutarRequisicao(PROC_ATUALIZAR_PARAMETROS, ref parametrosFuncao);
        }

        #region IDispatcherParametrosAcesso Members

        /// <summary>
        /// Explicit interface implementation: callers can reach Consultar and Atualizar only
        /// through an IDispatcherParametrosAcesso reference.
        /// </summary>
        IParametrosAcesso IDispatcherParametrosAcesso.Consultar()
        {
            return Consultar();
        }

        void IDispatcherParametrosAcesso.Atualizar(IParametrosAcesso parametros)
        {
            Atualizar(parametros);
        }

        #endregion
    }
}

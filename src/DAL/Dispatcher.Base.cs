/*
 * Provides the data-access base that dispatchers share. BaseTabelas wraps an IDALDados and turns
 * its ExecuteCmd and GetDataSet calls into boolean, integer or DataSet results. DispatcherBaseJD
 * picks a system name from the product type and lazily builds one BaseTabelas from it, while
 * DispatcherBaseAcessoCentral always uses SISTEMA_BPO_ACESSO. DispatcherTransacionalJD creates one
 * IDALDados, hands it to other dispatchers and runs BeginTrans, Commit and Rollback on it, so
 * their work can share one transaction. BaseBo only carries an installation code and a
 * transactional dispatcher.
 */
using System;
using System.Data;
using System.Collections.Generic;
using IXTEREN.Dados;
using System.Data.Common;

namespace IXTEREN.Acesso.DAL
{
    /// <summary>
    /// System names that DispatcherBaseJD.NomeUDLSistema chooses per product; SISTEMA_BPO_ACESSO is
    /// the fallback and is also the fixed name used by DispatcherBaseAcessoCentral.
    /// </summary>
    internal class Ambiente
    {
        public const string SISTEMA_BPO_ACESSO_CONSIG = "BPOACECONSIG";
        public const string SISTEMA_BPO_ACESSO_CARTAO = "BPOACECARTAO";
        public const string SISTEMA_BPO_ACESSO_VEICULOS = "BPOACEVEIC";
        public const string SISTEMA_BPO_ACESSO = "BPOACESSO";
    }

    internal class BaseBo
    {
        private string codInstalacao;
        private DispatcherTransacionalJD dspTransacional;

        public string CodigoInstalacao
        {
            get { return codInstalacao; }
            set { codInstalacao = value; }
        }

        public DispatcherTransacionalJD DSPTransacional
        {
            get { return dspTransacional; }
            set { dspTransacional = value; }
        }
    }

    /// <summary>
    /// Every constructor keeps a non-null pDados as given and only otherwise builds a new IDALDados
    /// through FactoryDados, so a shared instance takes priority over the names.
    /// </summary>
    internal class BaseTabelas
    {
        internal IDALDados dados;

        public BaseTabelas(string pNomeUDL)
        {
            this.dados = FactoryDados.CreateDALDados(pNomeUDL);
        }

        public BaseTabelas(IDALDados pDados, string pNomeUDL)
        {
            if (pDados != null)
                this.dados = pDados;
            else
                this.dados = FactoryDados.CreateDALDados(pNomeUDL);
        }

        public BaseTabelas(IDALDados pDados, string pNomeSistema,
            string pTipoDeRecuperacaoUsuarioSenhaBase, string pCodigoBackOffice,
            tpBaseConexao pTpBase)
        {
            if (pDados != null)
                this.dados = pDados;
            else
                this.dados = FactoryDados.CreateDALDados(pNomeSistema, pTipoDeRecuperacaoUsuarioSenhaBase,
                    pCodigoBackOffice, pTpBase);
        }

        public BaseTabelas(IDALDados pDados, string UDL, string pCodInstalacao)
        {
            if (pDados != null)
                this.dados = pDados;
            else
                this.dados = FactoryDados.CreateDALDados(UDL, pCodInstalacao);
        }

        /// <summary>
        /// Returns true only when ExecuteCmd returns 0, so a result of 1 gives false;
        /// VerificarExistenciaDeRegistro and ExcluirRegistro use the same mapping.
        /// </summary>
        public bool GravarRegistro(string pRequisicao, ref object[] pChave)
        {
            if (this.dados.ExecuteCmd(pRequisicao, ref pChave) == 0)
                return true;
            else
                return false;
        }

        public DataSet ObterRegistros(string pRequisicao, ref object[] pChave)
        {
            return this.dados.GetDataSet(pRequisicao, ref pChave);
        }

        public DataSet ObterRegistros(string pRequisicao, string[] pParamName, object[] pValor,
            DbType[] pTipos)
        {
            return this.dados.GetDataSet(pRequisicao, pParamName, pValor, pTipos);
        }

        public int ExecutarRequisicao(string pRequisicao, ref object[] pChave)
        {
            return this.dados.ExecuteCmd(pRequisicao, ref pChave);
        }

        /// <summary>
        /// Names, values, DbTypes and directions are parallel arrays and must line up index by
        /// index; pValor is passed by ref so the data layer can write back into it.
        /// </summary>
        public void ExecutarRequisicao(string pRequisicao, string[] pParamName, ref object[] pValor,
            DbType[] pTipos, ParameterDirection[] pDirection)
        {
            this.dados.ExecuteCmdSemValidacao(pRequisicao, pParamName, ref pValor, pTipos, pDirection);
        }

        public bool VerificarExistenciaDeRegistro(string pRequisicao, ref object[] pChave)
        {
            if (this.dados.ExecuteCmd(pRequisicao, ref pChave) == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// pChave arrives by value, so ExecuteCmd can change its elements, but the caller does not
        /// see a replacement array.
        /// </summary>
        public bool ExcluirRegistro(string pRequisicao, object[] pChave)
        {
            if (this.dados.ExecuteCmd(pRequisicao, ref pChave) == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Unlike GravarRegistro, this hands back ExecuteCmd's raw result.
        /// </summary>
        public int AlterarRegistro(string pRequisicao, ref object[] pChave)
        {
            return this.dados.ExecuteCmd(pRequisicao, ref pChave);
        }
    }

    /// <summary>
    /// Base for product-specific dispatchers: the product given at construction selects the system
    /// name, and table access is created from that name on first use.
    /// </summary>
    internal abstract class DispatcherBaseJD : IDispatcherBase
    {
        private IDALDados fDALDados;
        protected readonly DML.TiposAcesso.TipoProduto _tipoProdutoAcesso;

        private BaseTabelas acessoTabela;

        public IDALDados DALDados
        {
            get
            {
                return fDALDados;
            }
            set
            {
                fDALDados = value;
            }
        }

        /// <summary>
        /// Replaces null with DBNull.Value so the value can go out as a database parameter;
        /// non-null values pass through unchanged.
        /// </summary>
        public static object TratarValoresNulos(object obj)
        {
            if (obj != null)
                return obj;
            else
                return DBNull.Value;
        }

        /// <summary>
        /// Builds a new array element by element, so { 5, null } becomes { 5, DBNull.Value } and
        /// the input array is left unchanged.
        /// </summary>
        public static object[] TratarValoresNulos(object[] objects)
        {
            List<Object> objtmp = new List<Object>();
            foreach (object obj in objects)
            {
                objtmp.Add(TratarValoresNulos(obj));
            }
            return objtmp.ToArray();
        }

        internal string NomeUDLSistema
        {
            get
            {
                // For example, EmprestimoConsignado yields BPOACECONSIG, and any product not
                // tested here falls back to BPOACESSO.
                if (_tipoProdutoAcesso == DML.TiposAcesso.TipoProduto.CartaoConsignado) return Ambiente.SISTEMA_BPO_ACESSO_CARTAO;
                else if (_tipoProdutoAcesso == DML.TiposAcesso.TipoProduto.FinanciamentoVeiculos) return Ambiente.SISTEMA_BPO_ACESSO_VEICULOS;
                else if (_tipoProdutoAcesso == DML.TiposAcesso.TipoProduto.EmprestimoConsignado) return Ambiente.SISTEMA_BPO_ACESSO_CONSIG;

                return Ambiente.SISTEMA_BPO_ACESSO;
            }
        }

        internal BaseTabelas AcessoTabelasJD
        {
            get { return this.RetornaAcesso(NomeUDLSistema); }
        }

        internal DispatcherBaseJD(DML.TiposAcesso.TipoProduto pTipoAcessoProduto)
        {
            _tipoProdutoAcesso = pTipoAcessoProduto;
        }

        /// <summary>
        /// Builds BaseTabelas on the first call and caches it, so later calls ignore pAmbiente.
        /// Whatever DALDados holds at that first call is kept, so AddDispatcher must run before the
        /// first AcessoTabelasJD use for this dispatcher to join a shared connection.
        /// </summary>
        private BaseTabelas RetornaAcesso(string pAmbiente)
        {
            if (acessoTabela == null)
            {
                if (pAmbiente == string.Empty)
                    throw new Padrao.Exceptions.InternalServerErrorException("Tipo de produto não definido! Favor contatar o administrador do sistema!");

                acessoTabela = new BaseTabelas(DALDados, pAmbiente);
            }
            return acessoTabela;
        }
    }

    /// <summary>
    /// Same lazy table access as DispatcherBaseJD, but bound to SISTEMA_BPO_ACESSO whatever the
    /// product.
    /// </summary>
    internal abstract class DispatcherBaseAcessoCentral : IDispatcherBase
    {
        private IDALDados fDALDados;

        private BaseTabelas acessoTabela;

        public IDALDados DALDados
        {
            get
            {
                return fDALDados;
            }
            set
            {
                fDALDados = value;
            }
        }

        internal BaseTabelas AcessoTabelasCentral
        {
            get
            {
                // As in RetornaAcesso, DALDados is read only here, on first use.
                if (acessoTabela == null)
                {
                    acessoTabela = new BaseTabelas(DALDados, Ambiente.SISTEMA_BPO_ACESSO);
                }
                return acessoTabela;
            }
        }

        public static object TratarValoresNulos(object obj)
        {
            return (obj ?? DBNull.Value);
        }

        public static object[] TratarValoresNulos(object[] objects)
        {
            List<Object> objtmp = new List<Object>();
            foreach (object obj in objects)
            {
                objtmp.Add(TratarValoresNulos(obj));
            }
            return objtmp.ToArray();
        }
    }

    /// <summary>
    /// Owns one IDALDados created from the product's system name. For other dispatchers' work to
    /// fall inside BeginTrans and Commit, each must receive it through AddDispatcher before its
    /// first table access.
    /// </summary>
    internal class DispatcherTransacionalJD : DispatcherBaseJD
    {
        public DispatcherTransacionalJD(DML.TiposAcesso.TipoProduto pTipoAcessoProduto) : base(pTipoAcessoProduto)
        {
            DALDados = FactoryDados.CreateDALDados(NomeUDLSistema);
        }

        public void AddDispatcher(IDispatcherBase pDsp)
        {
            // Overwrites pDsp's DALDados, but a dispatcher whose BaseTabelas is already cached
            // keeps its earlier connection.
            pDsp.DALDados = this.DALDados;
        }

        public void BeginTrans()
        {
            this.DALDados.BeginTrans();
        }

        public void Commit()
        {
            this.DALDados.Commit();
        }

        public void Rollback()
        {
            this.DALDados.Rollback();
        }
    }
}

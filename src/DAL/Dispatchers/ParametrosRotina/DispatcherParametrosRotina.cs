using IXTEREN.Acesso.DAL;
using IXTEREN.Acesso.DML;
using IXTEREN.Acesso.DML.Interfaces;
using IXTEREN.Padrao;
using System;
using System.Collections.Generic;
using System.Data;

namespace IXTEREN.Acesso.DAL.Dispatchers.ParametrosRotina
{
    /// <summary>
    /// Dispatcher para operações com parâmetros de rotina
    /// </summary>
    internal class DispatcherParametrosRotina : DispatcherBaseJD
    {
        #region [ Constantes ]

        /// <summary>
        /// Each procedure's version suffix is part of its contract; updating, inclusion and
        /// sequence lookup use different versions.
        /// </summary>
        private const string PROC_PARAMETROS_ROTINA_CONSULTAR = "IXTEREN_SP_BPOACE_PARAMETROS_ROTINA_CONSULTAR_V2";
        private const string PROC_PARAMETROS_ROTINA_ATUALIZAR = "IXTEREN_SP_BPOACE_PARAMETROS_ROTINA_ATUALIZAR_V3";
        private const string PROC_PARAMETROS_ROTINA_CONSULTAR_SEQ = "IXTEREN_SP_BPOACE_PARAMETROS_ROTINA_CONSULTAR_SEQ_V2";
        private const string PROC_PARAMETROS_ROTINA_EXCLUIR = "IXTEREN_SP_BPOACE_PARAMETROS_ROTINA_EXCLUIR_V1";
        private const string PROC_PARAMETROS_ROTINA_INCLUIR = "IXTEREN_SP_BPOACE_PARAMETROS_ROTINA_INCLUIR_V4";

        #endregion

        #region [ Construtor ]

        public DispatcherParametrosRotina(DML.TiposAcesso.TipoProduto pTipoAcessoProduto) : base(pTipoAcessoProduto)
        {
        }

        #endregion

        #region [ Métodos Auxiliares ]

        /// <summary>
        /// Método auxiliar para listar os parâmetros de rotina
        /// </summary>
        /// <param name="parametro">Nome da rotina ou sequência que será consultada</param>
        public List<IParametroRotina> ListarParametrosRotina(object parametro)
        {
            // The runtime type of parametro decides the procedure: a string means lookup by rotina
            // name, anything else means lookup by sequence number.
            object[] chv = new object[] { parametro };
            string procNome;

            // A null argument is not a string, so it goes to the sequence procedure.
            if (parametro is string)
            {
                procNome = PROC_PARAMETROS_ROTINA_CONSULTAR;
            }
            else
            {
                procNome = PROC_PARAMETROS_ROTINA_CONSULTAR_SEQ;
            }

            var dsList = this.AcessoTabelasJD.ObterRegistros(procNome, ref chv);

            List<IParametroRotina> parametrosList = new List<IParametroRotina>();

            // Unlike the JSON listing, a missing table or a null DataSet throws here instead of
            // returning an empty list.
            foreach (DataRow row in dsList.Tables[0].Rows)
            {
                Util.DML.TiposSistema sistema;
                parametrosList.Add(new ParametroRotina
                {
                    NomeRotina = Convert.ToString(row["PRNOMEROT"]),
                    NumeroSequencial = Convert.ToInt32(row["PRNRSEQ"]),
                    NomeParametro = Convert.ToString(row["PRPARAMETRO"]),
                    DescricaoParametro = Convert.ToString(row["PRDSCCAMPO"]),
                    Conteudo = Convert.ToString(row["PRVALOR"]),
                    Sistema = Enum.TryParse(row["PRSISTEMA"]?.ToString(), out sistema) ? sistema : default(Util.DML.TiposSistema)
                });
            }

            return parametrosList;
        }

        /// <summary>
        /// Método auxiliar para listar os parâmetros de rotina pelo nome da rotina
        /// </summary>
        /// <param name="pNomeRotina">Nome da rotina consultada</param>
        public List<IParametroRotina> ListarParametrosRotina(string pNomeRotina)
        {
            // The cast to object is required; without it the call would resolve to this same
            // overload and recurse forever.
            return ListarParametrosRotina((object)pNomeRotina);
        }

        /// <summary>
        /// Método auxiliar para listar os parâmetros de rotina por sequência
        /// </summary>
        /// <param name="pSequence">Sequência dos parâmetros que serão consultados</param>
        public List<IParametroRotina> ListarParametrosRotinaSequence(int pSequence)
        {
            return ListarParametrosRotina(pSequence);
        }

        #endregion

        #region [ Métodos Públicos ]

        /// <summary>
        /// Método para excluir todos os parâmetros de uma determinada rotina
        /// </summary>
        /// <param name="pNomeRotina">Nome da rotina</param>
        public void ExcluirParametrosRotina(string pNomeRotina)
        {
            // Removes every parameter of the rotina in one call; nothing else is kept for that
            // name.
            string[] parametros = new string[]
            {
                "@NOMEROT",
            };

            object[] valores = new object[]
            {
                pNomeRotina,
            };

            DbType[] tpDados = new DbType[]
            {
                DbType.String,
            };

            ParameterDirection[] direction = new ParameterDirection[]
            {
                ParameterDirection.Input
            };

            this.AcessoTabelasJD.ExecutarRequisicao(PROC_PARAMETROS_ROTINA_EXCLUIR, parametros, ref valores, tpDados, direction);
        }

        /// <summary>
        /// Método para incluir um parâmetro em determinada rotina
        /// </summary>
        /// <param name="pNomeRotina">Nome da rotina</param>
        /// <param name="pNumeroSequencial">Número sequencial do parâmetro</param>
        /// <param name="pNomeParametro">Nome do parâmetro</param>
        /// <param name="pDescricaoParametro">Descrição do parâmetro</param>
        /// <param name="pConteudo">Conteúdo do parâmetro</param>
        /// <param name="pSistema">Sistema que utilizará o parâmetro</param>
        public void IncluirParametrosRotina(string pNomeRotina, int pNumeroSequencial, string pNomeParametro, string pDescricaoParametro,
            string pConteudo, Util.DML.TiposSistema pSistema)
        {
            string[] parametros = new string[]
            {
                "@NOMEROT",
                "@NRSEQ",
                "@PARAMETRO",
                "@DSCCAMPO",
                "@VALOR",
                "@SISTEMA"
            };

            object[] valores = new object[]
            {
                pNomeRotina,
                pNumeroSequencial,
                pNomeParametro,
                pDescricaoParametro ,
                pConteudo,
                pSistema.ToString()
            };

            DbType[] tpDados = new DbType[]
            {
                DbType.String,
                DbType.Int32,
                DbType.String,
                DbType.String,
                DbType.String,
                DbType.String
            };

            ParameterDirection[] direction = new ParameterDirection[]
            {
                ParameterDirection.Input,
                ParameterDirection.Input,
                ParameterDirection.Input,
                ParameterDirection.Input,
                ParameterDirection.Input,
                ParameterDirection.Input
            };

            this.AcessoTabelasJD.ExecutarRequisicao(PROC_PARAMETROS_ROTINA_INCLUIR, parametros, ref valores, tpDados, direction);
        }

        /// <summary>
        /// Método para consultar os parâmetros de uma rotina específica
        /// </summary>
        /// <param name="pNomeRotina">Nome da rotina</param>
        public DML.ParametrosRotina ConsultarParametrosRotina(string pNomeRotina)
        {
            var parametrosList = ListarParametrosRotina(pNomeRotina);
            return new DML.ParametrosRotina(parametrosList);
        }

        /// <summary>
        /// Método para atualizar o conteúdo de um determinado parâmetro em uma rotina
        /// </summary>
        /// <param name="pNomeRotina">Nome da rotina</param>
        /// <param name="pNomeParametro">Nome do parâmetro</param>
        /// <param name="pConteudo">Valore que será atualizado</param>
        public void AtualizarParametroRotina(string pNomeRotina, string pNomeParametro, string pConteudo)
        {
            object[] valores = new object[]
            {
                pNomeRotina,
                pNomeParametro,
                pConteudo
            };

            // Uses positional parameters, so the order of valores must match the procedure's
            // parameter order.
            this.AcessoTabelasJD.ExecutarRequisicao(PROC_PARAMETROS_ROTINA_ATUALIZAR, ref valores);
        }

        #endregion
    }
}

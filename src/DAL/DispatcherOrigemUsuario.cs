/*
 * Maps users to their origins and lists users by promoter, through stored procedures on the
 * DispatcherBaseJD connection. The read methods turn result rows into Origem, OrigemUsuario and
 * Usuario objects. Origin codes are passed through Caracter.StrZ with 6, and TiposAcesso converts
 * origin and situation enums to and from their stored forms. The write methods remove all origins
 * of one user, or add a single origin, per call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IXTEREN.Acesso.DML;
using IXTEREN.Util;
using IXTEREN.Util.DAL;

namespace IXTEREN.Acesso.DAL
{
    internal class DispatcherOrigemUsuario : DispatcherBaseJD
    {

        private const string PROC_ORIGEMUSUARIO_CONSULTA_USUARIO = "IXTEREN_SP_BPOACE_ORIGEMUSUARIOCONSULTA_USUARIO_V4";

        private const string PROC_ORIGEMUSUARIO_INCLUIR = "IXTEREN_SP_BPOACE_ORIGEMUSUARIOINCLUIR";

        private const string PROC_ORIGEMUSUARIO_EXCLUIR_USUARIO = "IXTEREN_SP_BPOACE_ORIGEMUSUARIOEXCLUIR_USUARIO";

        private const string PROC_ORIGEMUSUARIO_CONSULTA_TODASORIGENS = "IXTEREN_SP_BPOACE_ORIGEMUSUARIOCONSULTA_TODASORIGENS_V3";

        private const string PROC_USUARIOS_PROMOTORA = "IXTEREN_SP_BPOACE_USUARIOS_PROMOTORA_V5";

        public DispatcherOrigemUsuario(TiposAcesso.TipoProduto pTipoAcessoProduto)
            : base(pTipoAcessoProduto)
        {
        }

        public OrigemUsuario ConsultarOrigens_Usuario(string pLogin)
        {
            OrigemUsuario retorno = null;

            object[] parametrosFunc = { pLogin };

            // Returns null when there is no table or no rows. Otherwise every row is folded into
            // one OrigemUsuario by PreencherDataSetOrigemUsuario.
            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_ORIGEMUSUARIO_CONSULTA_USUARIO, ref parametrosFunc);
            if (ds.Tables.Count > 0)
            {
                if (ds.Tables[0].Rows.Count > 0)
                {
                    retorno = PreencherDataSetOrigemUsuario(ds.Tables[0].Rows);
                }
            }

            return retorno;
        }


        public List<Origem> ConsultarOrigens_Usuario(TiposAcesso.TipoOrigem pTipoOrigemRetorno, string pLogin,TiposAcesso.TipoSituacao pTipoSituacao)
        {
            var listaRetorno = new List<Origem> {};
            
            // The enum arguments are sent in their converted form through TiposAcesso, and
            // positional order must match the procedure.
            object[] parametrosFunc = 
                              {
                                  TiposAcesso.ConverterTipoOrigem(pTipoOrigemRetorno), 
                                  pLogin,
                                  TiposAcesso.ConverterTipoSituacao(pTipoSituacao)
                              };

            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_ORIGEMUSUARIO_CONSULTA_TODASORIGENS, ref parametrosFunc);
            if (ds.Tables.Count > 0)
            {
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // Every Origem gets the requested pTipoOrigemRetorno as its type, not a
                    // per-row value. An empty result gives an empty list, never null.
                    foreach (DataRow drLinha in ds.Tables[0].Rows)
                    {
                        listaRetorno.Add(new Origem(Caracter.StrZ(Convert.ToString(drLinha["CODORG"]), 6), 
                            Convert.ToString(drLinha["DESCORG"]), pTipoOrigemRetorno));
                    }
                }
            }

            return listaRetorno;
        }

        public Usuarios ConsultarUsuariosPromotora(int pCodigoPromotora, TiposAcesso.TipoOrigem pTipoOrigemRetorno)
        {
            var listaRetorno = new Usuarios();

            object[] parametrosFunc =
                              {
                                  pCodigoPromotora,
                                  TiposAcesso.ConverterTipoOrigem(pTipoOrigemRetorno)
                              };

            DataSet ds = AcessoTabelasJD.ObterRegistros(PROC_USUARIOS_PROMOTORA, ref parametrosFunc);
            if (ds.Tables.Count > 0)
            {
                if (ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow drLinha in ds.Tables[0].Rows)
                    {
                        // Ativo is true only when USATIVO is exactly "S"; "s", "N" or an empty
                        // value all give false.
                        listaRetorno.Add(new Usuario
                        {
                            CodigoUsuario = Convert.ToInt32(drLinha["USCODUSU"]),
                            Login = Convert.ToString(drLinha["USLOGIN"]),
                            NomeUsuario = Convert.ToString(drLinha["USNOMEUSU"]),
                            CPF = Convert.ToString(drLinha["USCPF"]),
                            Email = Convert.ToString(drLinha["USEMAIL"]),
                            Ativo = (Convert.ToString(drLinha["USATIVO"]) == "S")
                        });
                    }
                }
            }

            return listaRetorno;
        }

       /// <summary>
       /// The user code and login come from the first row only. Each row, the first included, then
       /// adds one Origem whose type is converted per row from OUTPORG.
       /// </summary>
       private OrigemUsuario PreencherDataSetOrigemUsuario(DataRowCollection pDr)
        {
            var resultado = new OrigemUsuario();
            resultado.CodigoUsuario = Convert.ToInt32(pDr[0]["OUCODUSU"]);
            resultado.LoginUsuario = Convert.ToString(pDr[0]["USLOGIN"]);

            foreach (DataRow dr in pDr)
            {
                resultado.Origens.Add(new Origem(Caracter.StrZ(Convert.ToString(dr["OUCODORG"]), 6), 
                    Convert.ToString(dr["DESCRICAOORG"]),
                    TiposAcesso.ConverterTipoOrigem(Convert.ToString(dr["OUTPORG"]))));
            }

            return resultado;
        }

        public void ExcluirOrigemUsuario(int pCodigoUsuario)
        {
            object[] parametrosFunc = { pCodigoUsuario };
            // Removes all origins of the user in one call; IncluirOrigemUsuario then adds them
            // back one origin per call.
            AcessoTabelasJD.ExecutarRequisicao(PROC_ORIGEMUSUARIO_EXCLUIR_USUARIO, ref parametrosFunc);
        }

        public void IncluirOrigemUsuario(int pCodigoUsuario, TiposAcesso.TipoOrigem pTipoOrigem, string pCodigoOrigem)
        {
            object[] parametrosFunc = 
                              {
                                  pCodigoUsuario, 
                                  TiposAcesso.ConverterTipoOrigem(pTipoOrigem), 
                                  pCodigoOrigem
                              };
            AcessoTabelasJD.ExecutarRequisicao(PROC_ORIGEMUSUARIO_INCLUIR, ref parametrosFunc);
        }

    }
}

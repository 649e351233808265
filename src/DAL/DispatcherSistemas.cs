using IXTEREN.Acesso.DML;
using System;
using System.Data;

namespace IXTEREN.Acesso.DAL
{
	internal class DispatcherSistemas : DispatcherBaseJD
	{
		/// <summary>
		/// Stored Procedure responsável por listar os sistemas disponíveis para o usuário.
		/// Retorna os sistemas liberados para acesso, independentemente das rotinas vinculadas.
		/// </summary>
		private const string PROC_SISTEMAS_DISPONIVEIS = "IXTEREN_SP_BPOACE_SISTEMAS_DISPONIVEIS";

		public DispatcherSistemas(TiposAcesso.TipoProduto pTipoAcessoProduto) : base(pTipoAcessoProduto) { }

		public Sistemas ConsultarSistemasDisponiveis()
		{
			var sistemas = new Sistemas();

			object[] parametros = Array.Empty<object>();
			var registros = AcessoTabelasJD.ObterRegistros(PROC_SISTEMAS_DISPONIVEIS, ref parametros);

			// Assumes the procedure always returns at least one table. An empty table yields an
			// empty list.
			foreach (DataRow dr in registros.Tables[0].Rows)
			{
				sistemas.Add(PreencherDataSetSistema(dr));
			}

			return sistemas;
		}

		private Sistema PreencherDataSetSistema(DataRow dr)
		{
			// These columns are required here, unlike session reads. A missing column or a null
			// SICODSIS throws instead of using a default.
			return new Sistema()
			{
				CodigoSistema = Convert.ToInt32(dr["SICODSIS"]),
				NomeSistema = Convert.ToString(dr["SINOMESIS"]),
				DescricaoSistema = Convert.ToString(dr["SIDESCRICAO"])
			};
		}
	}
}

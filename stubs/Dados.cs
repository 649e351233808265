// Stand-in for the maker's IXTEREN.Dados library (stored-procedure access to the product's database
// server), which can't be had here. It runs the procedures on the MariaDB server that stands in for
// that server, one database per system name; connection settings come from IXTEREN.Stubs.Configuracao
// (IXTEREN_DB_HOST, IXTEREN_DB_PORT, IXTEREN_DB_USER, IXTEREN_DB_PASSWORD).
// Return code: a procedure that declares one OUT parameter more than the caller passes gives its
// return code there; otherwise the code is 0.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;

namespace IXTEREN.Dados
{
    public enum tpBaseConexao
    {
        Principal,
        BackOffice
    }

    public interface IDALDados
    {
        DataSet GetDataSet(string pProcedure, ref object[] pValores);
        DataSet GetDataSet(string pProcedure, string[] pNomes, object[] pValores, DbType[] pTipos);
        int ExecuteCmd(string pProcedure, ref object[] pValores);
        void ExecuteCmdSemValidacao(string pProcedure, string[] pNomes, ref object[] pValores, DbType[] pTipos, ParameterDirection[] pDirecoes);
        void BeginTrans();
        void Commit();
        void Rollback();
    }

    public interface IDadosParaLogin
    {
        string StringConexao();
    }

    /// <summary>What can be joined to a shared IDALDados (and so to its transaction).</summary>
    public interface IDispatcherBase
    {
        IDALDados DALDados { get; set; }
    }

    public static class FactoryDados
    {
        public static IDALDados CreateDALDados(string pNomeSistema)
        {
            return new DALDadosMariaDb(pNomeSistema);
        }

        public static IDALDados CreateDALDados(string pNomeSistema, string pCodInstalacao)
        {
            return new DALDadosMariaDb(pNomeSistema);
        }

        public static IDALDados CreateDALDados(string pNomeSistema, string pTipoDeRecuperacaoUsuarioSenhaBase,
            string pCodigoBackOffice, tpBaseConexao pTpBase)
        {
            return new DALDadosMariaDb(pNomeSistema);
        }
    }

    internal sealed class DALDadosMariaDb : IDALDados, IDadosParaLogin
    {
        private static readonly ConcurrentDictionary<string, MySqlParameter[]> Parametros = new();
        private readonly string _stringConexao;
        private MySqlConnection _conexaoTransacao;
        private MySqlTransaction _transacao;

        public DALDadosMariaDb(string pNomeSistema)
        {
            _stringConexao = new MySqlConnectionStringBuilder
            {
                Server = IXTEREN.Stubs.Configuracao.DbHost,
                Port = uint.Parse(IXTEREN.Stubs.Configuracao.DbPort),
                UserID = IXTEREN.Stubs.Configuracao.DbUser,
                Password = IXTEREN.Stubs.Configuracao.DbPassword,
                Database = pNomeSistema,
                AllowUserVariables = true
            }.ConnectionString;
        }

        public string StringConexao() => _stringConexao;

        public DataSet GetDataSet(string pProcedure, ref object[] pValores)
        {
            var valores = pValores;
            return Executar(pProcedure, cmd => Posicional(cmd, valores), true, out _);
        }

        public DataSet GetDataSet(string pProcedure, string[] pNomes, object[] pValores, DbType[] pTipos)
        {
            return Executar(pProcedure, cmd => PorNome(cmd, pNomes, pValores, pTipos, null), true, out _);
        }

        public int ExecuteCmd(string pProcedure, ref object[] pValores)
        {
            var valores = pValores;
            Executar(pProcedure, cmd => Posicional(cmd, valores), false, out var codigo);
            return codigo;
        }

        public void ExecuteCmdSemValidacao(string pProcedure, string[] pNomes, ref object[] pValores, DbType[] pTipos, ParameterDirection[] pDirecoes)
        {
            var valores = pValores;
            Executar(pProcedure, cmd => PorNome(cmd, pNomes, valores, pTipos, pDirecoes), false, out _);
        }

        public void BeginTrans()
        {
            _conexaoTransacao = new MySqlConnection(_stringConexao);
            _conexaoTransacao.Open();
            _transacao = _conexaoTransacao.BeginTransaction();
        }

        public void Commit()
        {
            _transacao?.Commit();
            Encerrar();
        }

        public void Rollback()
        {
            _transacao?.Rollback();
            Encerrar();
        }

        private void Encerrar()
        {
            _transacao?.Dispose();
            _conexaoTransacao?.Dispose();
            _transacao = null;
            _conexaoTransacao = null;
        }

        /// <summary>Runs the procedure; the binder returns what to do after it ran (write outputs back).</summary>
        private DataSet Executar(string pProcedure, Func<MySqlCommand, Func<int>> binder, bool lerTabelas, out int codigo)
        {
            var conexao = _conexaoTransacao ?? new MySqlConnection(_stringConexao);
            try
            {
                if (conexao.State != ConnectionState.Open)
                    conexao.Open();
                using var cmd = new MySqlCommand(pProcedure, conexao, _transacao) { CommandType = CommandType.StoredProcedure };
                var depois = binder(cmd);
                var ds = new DataSet();
                using (var reader = cmd.ExecuteReader())
                {
                    while (!reader.IsClosed)
                    {
                        if (reader.FieldCount == 0) { if (!reader.NextResult()) break; continue; }
                        var tabela = new DataTable();
                        tabela.Load(reader);
                        if (lerTabelas) ds.Tables.Add(tabela);
                    }
                }
                codigo = depois();
                return ds;
            }
            finally
            {
                if (_conexaoTransacao == null)
                    conexao.Dispose();
            }
        }

        private Func<int> Posicional(MySqlCommand cmd, object[] valores)
        {
            var declarados = Parametros.GetOrAdd(cmd.Connection.Database + "." + cmd.CommandText, _ => Derivar(cmd));
            var total = Math.Min(valores.Length, declarados.Length);
            for (int i = 0; i < declarados.Length; i++)
            {
                var p = new MySqlParameter(declarados[i].ParameterName, declarados[i].MySqlDbType) { Direction = declarados[i].Direction };
                p.Value = i < total ? Valor(valores[i]) : DBNull.Value;
                cmd.Parameters.Add(p);
            }
            var temCodigo = declarados.Length == valores.Length + 1 && declarados[^1].Direction == ParameterDirection.Output;
            return () =>
            {
                for (int i = 0; i < total; i++)
                    if (cmd.Parameters[i].Direction != ParameterDirection.Input)
                        valores[i] = cmd.Parameters[i].Value;
                return temCodigo && cmd.Parameters[^1].Value != DBNull.Value ? Convert.ToInt32(cmd.Parameters[^1].Value) : 0;
            };
        }

        private static Func<int> PorNome(MySqlCommand cmd, string[] nomes, object[] valores, DbType[] tipos, ParameterDirection[] direcoes)
        {
            for (int i = 0; i < nomes.Length; i++)
            {
                var p = new MySqlParameter(nomes[i].TrimStart('@'), Valor(valores[i]));
                if (tipos != null && i < tipos.Length && tipos[i] != DbType.Guid) p.DbType = tipos[i];
                if (direcoes != null && i < direcoes.Length) p.Direction = direcoes[i];
                cmd.Parameters.Add(p);
            }
            return () =>
            {
                for (int i = 0; i < nomes.Length; i++)
                    if (cmd.Parameters[i].Direction != ParameterDirection.Input)
                        valores[i] = cmd.Parameters[i].Value;
                return 0;
            };
        }

        private static MySqlParameter[] Derivar(MySqlCommand cmd)
        {
            using var derivar = new MySqlCommand(cmd.CommandText, cmd.Connection, cmd.Transaction) { CommandType = CommandType.StoredProcedure };
            MySqlCommandBuilder.DeriveParameters(derivar);
            var lista = new List<MySqlParameter>();
            foreach (MySqlParameter p in derivar.Parameters)
                lista.Add(p);
            return lista.ToArray();
        }

        private static object Valor(object valor)
        {
            return valor switch
            {
                null => DBNull.Value,
                Guid g => g.ToString("D"),
                _ => valor
            };
        }
    }
}
